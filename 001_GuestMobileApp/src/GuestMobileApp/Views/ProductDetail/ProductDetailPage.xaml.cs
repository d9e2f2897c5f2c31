/*
 * Shows a product's details in a modal page whose view model loads the product by id and SKU. The
 * static entry point logs an analytics event, then either reuses a detail page sitting just below
 * the top of the navigation stack or pushes a new one wrapped in a navigation page. Carousel
 * position changes copy the current image's accessibility name and the view model's help text onto
 * the carousel. From the third change onward they also queue a screen-reader announcement. Each
 * appearance logs a screen view.
 */
using System;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Essentials;

using GuestMobileApp.ViewModels;
using GuestMobileApp.ViewModels.ProductDetail;
using GuestMobileApp.Configuration;

using GuestMobileApp.Manager;
using System.Collections.ObjectModel;
using GuestMobileApp.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GuestMobileApp.Views.ProductDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailPage : ContentPage
    {
        private readonly IAccessibility a11y = Context.Resolve<IAccessibility>();
        /// <summary>
        /// Counts every carousel position change for the page's lifetime and is never reset.
        /// </summary>
        private int count = 0;

        private ProductDetailPage(string productId, string sku, EventSource eventSource)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The view model receives this page along with the product id, SKU and event source.
            BindingContext = new ProductDetailViewModel(productId, sku, this, eventSource);

            ProductCarousel.PositionSelected += OnPositionSelected;
        }

        public static async Task PushProductDetailView(INavigation currentNavigation, string productId, string sku, EventSource eventSource)
        {
            Dictionary<string, Object> parameters = new Dictionary<string, Object>();
            parameters.Add("productId", productId);
            parameters.Add("sku", sku);
            AnalyticsConnect.LogEvent(Event.ProductDetailView, productId, parameters);

            // Reuse applies only inside a modal flow whose second-to-top page is a detail page.
            // For example, with a navigation stack of [ProductDetailPage, OtherPage], index 0 is
            // the detail page, so that page is reused. The ?? -1 fallbacks make a null stack fail
            // the count checks.
            if ((currentNavigation?.ModalStack?.Count ?? -1) > 0 && (currentNavigation?.NavigationStack?.Count ?? -1) > 1 && currentNavigation?.NavigationStack[currentNavigation.NavigationStack.Count - 2].GetType() == typeof(ProductDetailPage))
            {
                // The product is set before popping, so the revealed page shows the new product.
                await (currentNavigation?.NavigationStack[currentNavigation.NavigationStack.Count - 2].BindingContext as ProductDetailViewModel).SetProduct(productId, sku);
                await currentNavigation?.PopAsync();
            }
            else
            {
                await currentNavigation?.PushModalAsync(new MvvmNavigationPage(new ProductDetailPage(productId, sku, eventSource)));
            }
        }

        /// <summary>
        /// Detaches the carousel handler and lets the departing page's view model release its
        /// resources through CleanUp.
        /// </summary>
        private void HandlePop(object sender, NavigationEventArgs e)
        {
            var disappearing = e?.Page;
            ProductCarousel.PositionSelected -= OnPositionSelected;
            if (disappearing != null)
            {
                if (disappearing.BindingContext is BaseViewModel viewModel)
                {
                    viewModel.CleanUp();
                }
            }
        }

        public void OnPositionSelected(object sender, PositionSelectedEventArgs e)
        {
            count = count + 1;
            // The new carousel position is used directly as an index into the view model's image
            // list.
            int productImageIndex = e.NewValue;
            ProductDetailViewModel viewModel = this.BindingContext as ProductDetailViewModel;
            ObservableCollection<ProductDetailImage> productImages = viewModel?.ProductImages;
            if (productImages != null && productImages.Count > 0)
            {

                // On iOS, the first announcement will be cut off, unless VoiceOver is on, so we will try to change the pacing of the announcements
                bool presentAsFocusableToScreenReader = DeviceInfo.Platform == DevicePlatform.iOS;
                // Waits 100 ms before the announcement on iOS and 0 ms on other platforms.
                int delayAnnounceByTime = DeviceInfo.Platform == DevicePlatform.iOS ? 100 : 0;

                ProductCarousel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, presentAsFocusableToScreenReader);
                ProductCarousel.SetValue(AutomationProperties.NameProperty, productImages[productImageIndex].AccessibilityName);
                ProductCarousel.SetValue(AutomationProperties.HelpTextProperty, viewModel.ImageHelpText);
                // The first two position events update the properties only. Announcements start on
                // the third, so count values 1 and 2 stay silent.
                if (count > 2)
                {
                    // The continuation runs off the UI thread, so the announcement is marshalled
                    // back to the main thread.
                    Task.Delay(delayAnnounceByTime).ContinueWith((obj) =>
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           // Fixed Bug 1215_2_11: Voice Over does not announce Images carousel photo description on swiping left / right
                           string imageAccessibilityName = productImages[productImageIndex].AccessibilityName;
                           // Reads the image name and help text again when the announcement runs,
                           // after the delay, rather than when the event fired.
                           string productImageHelpText = viewModel.ImageHelpText;
                           a11y.Announce(imageAccessibilityName + ". " + productImageHelpText);
                       });
                   });
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Records a screen view each time the page appears, including when it reappears after
            // a pop.
            AnalyticsConnect.LogAppScreen(this, null);
        }
    }
}
