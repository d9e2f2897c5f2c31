/*
 * Backs one favorited item in a favorites list by holding a Favorite plus its Product and Store
 * and deriving the display text, image URI, price labels and color data from them. It has no busy
 * flag of its own: IsBusy reads and writes the parent FavoritesViewModel. The parent's
 * PropertyChanged events re-check all four commands' can-execute and copy the parent's CellWidth
 * into the image size. Reserve, select and refresh are handed to the parent, while delete calls
 * the favorite service directly and broadcasts the deletion. CleanUp detaches this item from the
 * parent's event when the item is discarded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using Xamarin.Forms;
using GuestMobileApp.Views.GuestProfile;
using GuestMobileApp.Enumerations;
using GuestMobileApp.Manager;

namespace GuestMobileApp.ViewModels.Favorites
{
    public class FavoriteViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved during field initialization, so these services exist even when the
        /// parameterless constructor is used.
        /// </summary>
        private readonly FavoriteService favoriteService = Context.Resolve<FavoriteService>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();

        private double imageWidthRequest;
        public double ImageWidthRequest
        {
            get { return imageWidthRequest; }
            set
            {
                // SetProperty returns true only when the width actually changed, so the derived
                // height is re-announced only then.
                if (SetProperty(ref imageWidthRequest, value))
                {
                    OnPropertyChanged(nameof(ImageHeightRequest));
                }
            }
        }

        public double ImageHeightRequest
        {
            // The height is computed, not stored. For example, a width of 150 gives 150 times
            // productHeightToWidthAspect, so the image keeps the product's proportions as cells
            // resize.
            get { return ImageWidthRequest * ImageService.productHeightToWidthAspect; }
        }

        private Favorite favorite;
        private Product product;
        private Store store;
        private bool isBusyReserving = false;
        private bool failedToLoad;
        private FavoritesViewModel parentViewModel;

        /// <summary>
        /// Init is not run here, so the commands and the parent link stay unset.
        /// </summary>
        public FavoriteViewModel() { }

        public FavoriteViewModel(FavoritesViewModel favoritesViewModel)
        {
            Init(favoritesViewModel);
        }

        public FavoriteViewModel(FavoritesViewModel favoritesViewModel, Favorite favorite)
        {
            // Assigned through the property so that the price label notifications fire.
            Favorite = favorite;
            Init(favoritesViewModel);
        }

        /// <summary>
        /// Every command's can-execute reads the parent's shared IsBusy, so while any item in the
        /// list is busy, none of them can run.
        /// </summary>
        private void Init(FavoritesViewModel parent)
        {
            parentViewModel = parent;

            DeleteFavoriteCommand = new Command(async () =>
                await DeleteFavorite(),
                () => !IsBusy);

            ReserveFavoriteCommand = new Command(async () =>
                await ReserveFavorite(),
                () => !IsBusy);

            SelectFavoriteCommand = new Command(async () =>
                await SelectedFavorite(),
               () => !IsBusy);

            RefreshCommand = new Command(
                () => Refresh(),
                () => !IsBusy);

            // This subscription ties the item to the parent's lifetime until CleanUp removes it.
            parent.PropertyChanged += OnParentViewModelPropertyChanged;
            // Copies the starting width; later changes arrive through
            // OnParentViewModelPropertyChanged.
            ImageWidthRequest = parent.CellWidth;
        }

        public override void CleanUp()
        {
            if (this.parentViewModel != null)
            {
                this.parentViewModel.PropertyChanged -= OnParentViewModelPropertyChanged;
            }
        }

        private void OnParentViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsBusy here proxies the parent, so a busy change raised by the parent is the signal
            // to re-query all four commands.
            if (e.PropertyName == nameof(IsBusy))
            {
                DeleteFavoriteCommand.ChangeCanExecute();
                ReserveFavoriteCommand.ChangeCanExecute();
                SelectFavoriteCommand.ChangeCanExecute();
                RefreshCommand.ChangeCanExecute();
            }
            else if (e.PropertyName == nameof(FavoritesViewModel.CellWidth))
            {
                ImageWidthRequest = this.parentViewModel.CellWidth;
            }
        }

        public Command DeleteFavoriteCommand { get; private set; }
        public Command ReserveFavoriteCommand { get; private set; }
        public Command SelectFavoriteCommand { get; private set; }
        public Command RefreshCommand { get; private set; }

        private async Task ReserveFavorite()
        {
            await parentViewModel.ReserveFavorite(this);
        }

        private void Refresh()
        {
            parentViewModel.Refresh();
        }

        private async Task SelectedFavorite()
        {
            await parentViewModel.SelectedFavorite(this.favorite);
        }

        /// <summary>
        /// Deletes through the service and announces the result. A missing favorite makes this a
        /// no-op.
        /// </summary>
        private async Task DeleteFavorite()
        {
            if (favorite == null)
            {
                return;
            }

            // The guest is loaded before IsBusy is set, so the commands stay enabled during this
            // lookup.
            var guest = await preferenceManager.GetGuestAsync();

            IsBusy = true;
            // The success and failure handlers run on the main thread. IsBusy is cleared only
            // after ExecuteAsync completes.
            await favoriteService.DeleteFavorite(guest, favorite)
                .SuccessOnMain(response =>
                {
                    messageManager.SendDeletedFavorite(this, null);
                    AnalyticsConnect.LogEvent(Event.Favorite_DeletedFavorite);
                })
                .FailureOnMain(response =>
                {
                    // A 404 counts as already deleted: the same deletion message goes out so
                    // listeners drop the item, but no analytics event is logged.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // If it's already deleted, tell everyone
                        messageManager.SendDeletedFavorite(this, null);
                        return;
                    }
                    // All other failure statuses use the shared default error handling.
                    response.DefaultErrorHandling();
                })
                .ExecuteAsync();
            IsBusy = false;
        }

        // Properties

        public bool HasSpecialOffer
        {
            // If Product or PromotionRelations is null, the lifted comparison is false, and a
            // Length of 0 is also false.
            get { return Product?.PromotionRelations?.Length > 0; }
        }

        public bool IsBusy
        {
            // There is no backing field; change notifications for busy state come from the parent.
            get { return parentViewModel.IsBusy; }
            set { parentViewModel.IsBusy = value; }
        }

        public bool FailedToLoad
        {
            get { return failedToLoad; }
            set
            {
                failedToLoad = value;
                OnPropertyChanged(nameof(FailedToLoad));
            }
        }

        public Favorite Favorite
        {
            get { return favorite; }
            set
            {
                // The price labels depend on the favorite's SKUs, so they are re-announced on
                // every assignment, even when the value is unchanged.
                SetProperty(ref favorite, value);
                OnPropertyChanged(nameof(OriginalPriceLabel));
                OnPropertyChanged(nameof(SalePriceLabel));
            }
        }

        public Product Product
        {
            get { return product; }
            set
            {
                // Every label that reads Product is re-announced, including the image and the
                // color data.
                SetProperty(ref product, value);
                OnPropertyChanged(nameof(OriginalPriceLabel));
                OnPropertyChanged(nameof(SalePriceLabel));
                OnPropertyChanged(nameof(HasSpecialOffer));
                OnPropertyChanged(nameof(ReserveHelpText));
                OnPropertyChanged(nameof(ImageSource));
                OnPropertyChanged(nameof(DetailsLabel));
                OnPropertyChanged(nameof(ColorCode));
            }
        }

        public Store Store
        {
            get { return store; }
            set
            {
                SetProperty(ref store, value);
                OnPropertyChanged(nameof(MallName));
                OnPropertyChanged(nameof(OriginalPriceLabel));
                OnPropertyChanged(nameof(SalePriceLabel));
                OnPropertyChanged(nameof(ReserveHelpText));
            }
        }

        public string ReserveHelpText
        {
            // Concatenation treats null as empty, so with no store this yields "Tap to reserve
            // Shirt at " for a product named Shirt.
            get { return "Tap to reserve " + Product?.Name + " at " + Store?.MallName; }
        }

        public string MallName
        {
            get { return Store == null ? null : $"At {Store.MallName}"; }
        }

        public string DetailsLabel
        {
            get
            {
                if (Favorite == null) return null;
                if (Product == null) return null;

                // Sku10 takes precedence: when it is set, the details come from the matching Sku10
                // entry. Otherwise the first Sku6 entry's color description is used.
                if(Favorite?.Sku10 != null)
                {
                    var sku10 = Product.GetSku10(Favorite.Sku10);
                    return sku10?.Details;
                }
                var sku6s = Product.GetSku6s(Favorite.Sku6);
                if (sku6s == null) return null;

                return sku6s.FirstOrDefault()?.ColorDescription;
            }
        }

        public string ColorCode
        {
            get
            {
                if (Favorite == null) return null;
                if (Product == null) return null;

                var sku6s = Product.GetSku6s(Favorite.Sku6);
                return sku6s?.FirstOrDefault()?.ColorCode;
            }
        }

        public string ImageSource
        {
            get
            {
                if (Favorite == null || Product == null) return null;

                // Looks up the FRONT view for the favorite's Sku6 color. Without such a view there
                // is no image, and a found view is turned into a URI at size 350.
                var viewPath = Product.GetColorViewPathBySku6(Favorite.Sku6)?.GetViewPath("FRONT");
                if (viewPath == null) return null;

                var imageService = Context.Resolve<ImageService>();
                return imageService.ImageUri(viewPath, 350);
            }
        }

        public string OriginalPriceLabel
        {
            get
            {
                // Returns an empty string rather than null when any input is missing, so the label
                // renders blank.
                if (Store == null || Product == null || Favorite == null) return "";
                // Prices by Sku10 when present, otherwise by Sku6, at this store's number. The
                // sale label below uses the same rule.
                var sku = Favorite.Sku10 ?? Favorite.Sku6;
                return Product.GetOriginalPriceLabelBySku(Store.StoreNumber, sku);
            }
        }

        public string SalePriceLabel
        {
            get
            {
                if (Store == null || Product == null || Favorite == null) return "";
                var sku = Favorite.Sku10 ?? Favorite.Sku6;
                return Product.GetPriceLabelBySku(Store.StoreNumber, sku);
            }
        }

        public bool IsBusyReserving
        {
            get { return isBusyReserving; }
            set { SetProperty(ref isBusyReserving, value); }
        }
    }
}
