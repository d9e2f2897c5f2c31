/*
 * Shows a promotion's detail in a modal page. Its web view is bound to the view model's
 * PromotionDetail.Url, and the carousel is marked expanded or collapsed by its share of the page
 * height. The static PushModal entry points first look for a detail page already on the main
 * navigation stack. If one exists, they return to it and either leave it as it is, when it already
 * shows the requested promotion, or give it a new view model. Otherwise they push a new page
 * wrapped in an MvvmNavigationPage.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Manager;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels.Promotions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Promotions
{
    public partial class PromotionDetailPage
    {
        /// <summary>
        /// Holds the last orientation handled by OnSizeAllocated. It starts at the enum default,
        /// which is neither Landscape nor Portrait, so the first size allocation always evaluates
        /// the carousel.
        /// </summary>
        private DisplayOrientation orientation { get; set; }

        /// <summary>
        /// The carousel counts as expanded when carousel height divided by page height is at most
        /// this value. For example, 200/900 ≈ 0.22 gives expanded, while 400/900 ≈ 0.44 gives
        /// collapsed.
        /// </summary>
        private readonly double ratioForCollapsing = 0.333;

        #region Constructor

        private PromotionDetailPage(string alias, string originalSource)
        {
            InitializeComponent();
            BindingContext = new PromotionDetailViewModel(alias, Navigation, originalSource);
            // This handler removes itself on its first run, so it only evaluates the carousel
            // once, after the first layout.
            CarouselView.SizeChanged += CarouselView_SizeChanged;
        }

        private PromotionDetailPage(long promotionId, string originalSource, Gender? gender = null)
        {
            InitializeComponent();
            BindingContext = new PromotionDetailViewModel(promotionId, Navigation, originalSource, gender);
            CarouselView.SizeChanged += CarouselView_SizeChanged;
        }

        #endregion

        #region Static Helper Methods

        public static async Task PushModal(string alias, string originalSource) =>
            await PushModal(pd => pd.Promotion?.Path?.Alias == alias, page =>
            {
                page.BindingContext = new PromotionDetailViewModel(alias, page.Navigation, originalSource);
            }, nav => nav.PushModalAsync(new MvvmNavigationPage(new PromotionDetailPage(alias, originalSource))));

        public static async Task PushModal(long promotionId, string originalSource, Gender? gender = null) =>
            await PushModal(pd => pd.Promotion?.Id == promotionId, page =>
                {
                    page.BindingContext = new PromotionDetailViewModel(promotionId, page.Navigation, originalSource,
                        gender);
                }, nav =>
                    nav.PushModalAsync(new MvvmNavigationPage(
                        new PromotionDetailPage(promotionId, originalSource, gender))));

        /// <summary>
        /// isAlreadyShowing tests the current detail, reuse rebinds the existing page, and
        /// pushModal creates a new one.
        /// </summary>
        private static async Task PushModal(Func<PromotionDetail, bool> isAlreadyShowing, Action<Page> reuse,
            Func<INavigation, Task> pushModal)
        {
            var nav = NavigationUtil.MainPageNavigation();

            if (NavigationUtil.Find(nav, out PromotionDetailPage modal))
                if (modal.BindingContext is PromotionDetailViewModel detailViewModel)
                {
                    // Returns to the existing modal before the check, so it ends up visible in
                    // both cases.
                    await NavigationUtil.NavigateTo(nav, modal, false);

                    if (isAlreadyShowing(detailViewModel.PromotionDetail))
                        return;

                    // The new view model is bound first, and only then is the old view model,
                    // still held in detailViewModel, cleaned up.
                    reuse(modal);
                    detailViewModel.CleanUp();
                    return;
                }

            await pushModal(nav);
        }

        #endregion

        #region Private Methods

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Navigation to the bound URL itself is left alone so the page can load. Any other
            // absolute http(s) link is opened outside the app, while links with other schemes load
            // in the web view.
            if (e.Url != (webView.Source as UrlWebViewSource)?.Url)
                if (e.Url.StartsWith("http") && Uri.IsWellFormedUriString(e.Url, UriKind.Absolute))
                {
                    try
                    {
                        Device.OpenUri(new Uri(e.Url));
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("Error opening url from promotion detail page", ex);
                    }

                    // In-view navigation is cancelled even when opening the link failed and was
                    // only logged.
                    e.Cancel = true;
                }
        }

        #endregion

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Blanks the web view before rebinding so the previous promotion's content doesn't
            // stay on screen. If there is no matching view model, the view stays blank.
            webView.Source = "about:blank";

            if (!(BindingContext is PromotionDetailViewModel vm))
                return;

            // Finally, the binding
            var binding = new Binding {Source = vm, Path = "PromotionDetail.Url"};
            webView.SetBinding(WebView.SourceProperty, binding);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A square size counts as landscape. The carousel is re-evaluated only when the
            // orientation actually changes.
            if (width >= height && orientation != DisplayOrientation.Landscape)
            {
                orientation = DisplayOrientation.Landscape;
                ExpandOrCollapseCarousel(height);
            }
            else if (height > width && orientation != DisplayOrientation.Portrait)
            {
                orientation = DisplayOrientation.Portrait;
                ExpandOrCollapseCarousel(height);
            }
        }

        private void CarouselView_SizeChanged(object sender, EventArgs e)
        {
            CarouselView.SizeChanged -= CarouselView_SizeChanged;
            ExpandOrCollapseCarousel(Height);
        }
        #endregion

        #region Protected Methods

        protected void ExpandOrCollapseCarousel(double viewHeight)
        {
            if (BindingContext is PromotionDetailViewModel viewModel)
            {
                var currentHeight = CarouselView.Height;
                var ratio = currentHeight / viewHeight;
                // Carousel height 250 in a page 1000 high gives a ratio of 0.25, which is not
                // above 0.333, so CarouselExpanded is true.
                viewModel.CarouselExpanded = !(ratio > ratioForCollapsing);
            }
        }

        #endregion
    }
}
