using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.ViewModels.ProductDetail;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductDetail
{
    /// <summary>
    /// This page is what to display when the user wants to view the description or 
    /// product info.
    /// </summary>
    public partial class ProductInfoPage : ContentPage
    {
        public ProductInfoPage(Product product)
        {
            InitializeComponent();
            // The view model gets this page's Navigation, so its navigation actions run against
            // the stack this page is on.
            BindingContext = new ProductInfoViewModel(product, Navigation);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just first creation.
            AnalyticsConnect.LogAppScreen(this, null);
        }
    }
}
