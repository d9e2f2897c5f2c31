/*
 * Loads one page of store products into a horizontally browsed list of product cells and turns
 * taps into navigation. Subclasses supply the search, the analytics event source and the show-more
 * behaviour. Refresh fetches favorites and products together, then appends a null cell that acts
 * as a "show more" tile. ProductTapped routes a tap either to the product detail page or, for that
 * null tile, through TappedShowMore and ShowMore into the subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.ViewModels.ProductBrowse;
using GuestMobileApp.Views.ProductDetail;
using Xamarin.Essentials;

namespace GuestMobileApp.ViewModels.Components
{
    public abstract class AbstractCarouselViewModel : AbstractGenderedViewModel
    {
        protected AbstractCarouselViewModel(Xamarin.Forms.INavigation navigation) : base()
        {
            Navigation = navigation;
            productCells = new List<ProductCellViewModel>();
            // The command is enabled only while IsBusy is false; taps are awaited through
            // ProductTapped.
            productTappedCommand = new Xamarin.Forms.Command<ProductCellViewModel>(
                async (ProductCellViewModel obj) => await ProductTapped(obj), (obj) => !IsBusy);
            // Starts on the stored home gender, which the notification setup screen saves when
            // onboarding finishes.
            CurrentGender = SettingsManager.HomeGender.Get();
        }

        protected List<ProductCellViewModel> productCells;
        public List<ProductCellViewModel> ProductCells
        {
            get => productCells;
            set => SetProperty(ref productCells, value);
        }

        protected Xamarin.Forms.Command<ProductCellViewModel> productTappedCommand;
        public Xamarin.Forms.Command<ProductCellViewModel> ProductTappedCommand
        {
            get => productTappedCommand;
            set => SetProperty(ref productTappedCommand, value);
        }

        protected Xamarin.Forms.INavigation Navigation { get; set; }

        /// <summary>
        /// Resolved from the container on every read, not cached.
        /// </summary>
        protected StoreFavoritesViewModel StoreFavoritesViewModel
        {
            get
            {
                return Configuration.Context.Resolve<StoreFavoritesViewModel>();
            }
        }

        public override async Task Refresh()
        {
            IsBusy = true;
            ProductCells = new List<ProductCellViewModel>();

            // Favorites and the first page (index 0) are requested concurrently, and both are
            // awaited before any cell is built.
            var favoritesTask = (StoreFavoritesViewModel.RefreshFavorites());
            var search = CreateProductSearch();
            var refreshTask =  productService.GetPagedStoreProducts(search, 0, null, null, null);

            await Task.WhenAll(favoritesTask, refreshTask);

            // If CurrentGender changed while the requests ran, the stale result is dropped and the
            // list stays empty.
            if (search.Gender == CurrentGender && refreshTask.Result.IsSuccess)
            {
                var result = refreshTask.Result.Data?.Content?.Select(ps => new ProductCellViewModel(ps)).ToList();
                if (result != null)
                {
                    if (result.Count() > 0)
                    {
                        // The trailing null is the show-more tile; for example, 10 products give
                        // 11 cells. An empty result gets no tile, and missing Data or Content
                        // leaves the cleared list.
                        result.Add(null);
                    }
                    ProductCells = new List<ProductCellViewModel>(result);
                }
            }
            IsBusy = false;
        }

        protected GuestMobileApp.Manager.PreferenceManager preferenceManager = Configuration.Context.Resolve<GuestMobileApp.Manager.PreferenceManager>(); 
        protected GuestMobileApp.Api.ProductService productService = Configuration.Context.Resolve<GuestMobileApp.Api.ProductService>();

        protected abstract ProductSearch CreateProductSearch();
        protected abstract EventSource CreateEventSource();
        protected int PageSize { get; set; } = 10;

        public async Task ProductTapped(ProductCellViewModel productCell)
        {
            IsBusy = true;
            // A cell with an Id opens its detail page. A null cell is the show-more tile. A
            // non-null cell without an Id does nothing.
            if (productCell?.ProductSummary?.Id != null)
            {
                await ProductDetailPage.PushProductDetailView(Navigation, productCell.ProductSummary.Id, productCell.ProductSummary.Sku6, CreateEventSource());
            }
            else if (productCell == null)
            {
                await TappedShowMore();
            }
            IsBusy = false;
        }


        protected abstract Task OnTappedShowMore();

        public async Task ShowMore()
        {
            IsBusy = true;
            await OnTappedShowMore();
            IsBusy = false;
        }

        protected abstract void LogTappedShowMore();

        private async Task TappedShowMore()
        {
            LogTappedShowMore();
            await ShowMore();
        }
    }
}
