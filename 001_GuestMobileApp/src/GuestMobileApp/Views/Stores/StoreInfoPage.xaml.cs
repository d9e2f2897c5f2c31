/*
 * Xamarin.Forms page that binds its XAML to a StoreInfoViewModel built from the given store and
 * the page itself, and logs an analytics screen view on every appearance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GuestMobileApp.ViewModels.Stores;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;

namespace GuestMobileApp.Views.Stores
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreInfoPage : ContentPage
    {
        public StoreInfoPage(Store store = null) : base()
        {
            InitializeComponent();
            // The store defaults to null when none is passed, and that null goes straight to the
            // view model.
            this.BindingContext = new StoreInfoViewModel(store, this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Track Event
            AnalyticsConnect.LogAppScreen(this, null);
        }
    }
}
