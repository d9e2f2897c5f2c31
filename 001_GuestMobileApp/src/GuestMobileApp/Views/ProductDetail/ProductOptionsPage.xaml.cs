/*
 * Shows a product's option choices through a ProductOptionsViewModel that receives the page's
 * Navigation and a callback taking the chosen SKU string. Each constructor presets a different
 * starting selection, and every appearance is logged as a screen view.
 */
using System;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.ViewModels.ProductDetail;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductDetail
{
    public partial class ProductOptionsPage : ContentPage
    {
        public ProductOptionsPage(Product product, Action<string> didSelectSku10,
                                  ProductDetailViewModel productDetailsViewModel)
        {
            InitializeComponent();

            // Starts from the detail view model's current color, size and dimension, with no
            // store.
            BindingContext = new ProductOptionsViewModel(product, didSelectSku10, Navigation,
                                                         productDetailsViewModel.ColorCode,
                                                         productDetailsViewModel.Size, productDetailsViewModel.Dimension, null);
        }

        public ProductOptionsPage(Product product, Action<string> didSelectSku10, string colorCode, int? store = null)
        {
            InitializeComponent();
            // Only the color and the optional store are preset; size and dimension start null.
            BindingContext = new ProductOptionsViewModel(product, didSelectSku10, Navigation, colorCode, null, null, store);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this, null);
        }
    }
}
