/*
 * Provides a product carousel for one Promotion, building on AbstractCarouselViewModel by
 * supplying its product search, analytics event source and show-more navigation. Refresh does
 * nothing until Promotion has been set. The originalSource given at construction is passed to the
 * product browse page and to the analytics event parameters under "original_source".
 */
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Util;
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Components;
using System.Threading.Tasks;
using GuestMobileApp.Model;
using GuestMobileApp.Manager;
using GuestMobileApp.ViewModels.ProductBrowse;
using GuestMobileApp.Views.ProductBrowse;
using Xamarin.Forms;
using System.Collections.Generic;

namespace GuestMobileApp.ViewModels.Promotions
{
    public class PromotionCarouselViewModel: AbstractCarouselViewModel
    {
        public Promotion Promotion { get; set; }
        /// <summary>
        /// Label of where the user came from, forwarded unchanged to browse navigation and
        /// analytics.
        /// </summary>
        private readonly string originalSource;

        public PromotionCarouselViewModel(INavigation navigation, string originalSource) : base(navigation)
        {
            this.originalSource = originalSource;
        }

        public override async Task Refresh()
        {
            // Promotion is assigned after construction, so a refresh before then is skipped
            // instead of searching without a promotion.
            if(Promotion == null)
            {
                return;
            }

            await base.Refresh();
        }
 
        protected override ProductSearch CreateProductSearch()
        {
            // The carousel search is limited to the current store and PageSize, while the
            // show-more search below sets neither.
            return new ProductSearch { Gender = CurrentGender, Size = PageSize, Store = preferenceManager.GetStore().StoreNumber, Promotion = Promotion };
        }

        protected override async Task OnTappedShowMore()
        {
            INavigation navigation = NavigationUtil.MainPageNavigation();
            // Reuses a ProductBrowsePage already on the main navigation stack when its binding
            // context is a ProductBrowseViewModel; otherwise a new page is pushed on this view
            // model's own navigation.
            if (NavigationUtil.Find(navigation, out ProductBrowsePage productBrowsePage)
                && productBrowsePage.BindingContext is ProductBrowseViewModel productBrowseViewModel)
            {
                productBrowseViewModel.SearchNotice.OriginalSource = originalSource;
                await NavigationUtil.NavigateTo(navigation, productBrowsePage, false);
                // The new search is assigned after navigating, and the product refresh message is
                // sent after that, so the browse page loads with this promotion and gender.
                productBrowseViewModel.ProductSearchViewModel.ProductSearch = new ProductSearch() { Gender = CurrentGender, Promotion = Promotion };
                Context.Resolve<MessageManager>().SendProductRefresh(this, true);
            }
            else
            {
                await Navigation.PushAsync(new ProductBrowsePage(CurrentGender, Promotion, originalSource));
            }
        }

        protected override EventSource CreateEventSource()
        {
            return new EventSource(GetType().Name, new ProductSearch() { Gender = CurrentGender, Store = preferenceManager.GetStore().StoreNumber, Promotion = Promotion }, new Dictionary<string, object>() { ["original_source"] = originalSource });
        }

        protected override void LogTappedShowMore()
        {
            // ShortName is preferred as the event label, with Title used when it is null.
            AnalyticsConnect.LogEvent(Configuration.Event.Promotion_TappedShopAllOnPromotion, Promotion?.ShortName ?? Promotion?.Title, Promotion?.ReportingParams);
        }
    }
}
