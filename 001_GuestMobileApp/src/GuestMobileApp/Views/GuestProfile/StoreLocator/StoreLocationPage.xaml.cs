/*
 * Store locator page that keeps its view model in a field, so that each time the page appears it
 * can log the screen and ask the view model to update the location.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.GuestProfile.StoreLocator;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile.StoreLocator
{
    public partial class StoreLocationPage : ContentPage
    {
        private readonly StoreLocationViewModel viewModel;

        public StoreLocationPage(SharedStoreLocatorViewModel sharedViewModel)
        {
            InitializeComponent();
            BindingContext = viewModel = new StoreLocationViewModel(this, sharedViewModel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
            // This runs on every appearance, not only the first, and after the base call and the
            // analytics log.
            viewModel.UpdateLocation();
        }
    }
}
