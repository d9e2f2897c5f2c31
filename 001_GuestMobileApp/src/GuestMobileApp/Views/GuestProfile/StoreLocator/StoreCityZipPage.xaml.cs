/*
 * Store locator page whose view model is built on the shared locator view model passed in; each
 * time the page appears it logs the screen to analytics.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.GuestProfile.StoreLocator;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile.StoreLocator
{
    public partial class StoreCityZipPage : ContentPage
    {
        public StoreCityZipPage(SharedStoreLocatorViewModel sharedViewModel)
        {
            InitializeComponent();
            // The view model receives the page itself as well as the shared state.
            BindingContext = new StoreCityZipViewModel(this, sharedViewModel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
