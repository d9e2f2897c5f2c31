/*
 * Drives a favorite toggle button for one product, keeping IsFavorite in step with the favorites
 * list on the store favorites view model and calling the favorite service to add or remove it.
 * Init subscribes to the store view model's PropertyChanging and PropertyChanged events and to the
 * Favorites collection, so the handler moves from the old collection to the new one when Favorites
 * is replaced. ToggleFavorite sets IsFavorite before the service call and reverts it on failure.
 * While that request is in flight, collection updates do not overwrite the shown state. CleanUp
 * detaches every handler Init attached.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using GuestMobileApp.Manager;
using GuestMobileApp.Api;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Linq;
using System.Threading;
using GuestMobileApp.ViewModels.ProductBrowse;
using GuestMobileApp.Configuration;

namespace GuestMobileApp.ViewModels.Favorites
{
    public class FavoriteButtonViewModel : BaseViewModel
    {
        /// <summary>
        /// Source of the Favorites collection that ExistsInStoreFavorites searches and whose
        /// replacement and item changes this button follows.
        /// </summary>
        protected readonly ProductBrowse.StoreFavoritesViewModel storeFavoritesViewModel = Context.Resolve<StoreFavoritesViewModel>();
        protected readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        protected readonly FavoriteService favoriteService = Context.Resolve<FavoriteService>();
        /// <summary>
        /// Backing field for IsFavorite; writing it directly skips the change notifications the
        /// property setter raises.
        /// </summary>
        public bool isFavorite;
        private bool isBusyFavoriting;
        private bool isFavoriteButtonVisible;
        private string productId;
        private string productName;
        private string sku6;
        private string sku10;

        public enum Style
        {
            Small,
            Large
        }

        /// <summary>
        /// productId stays null until SetFavoriteOptions is called, so until then
        /// ExistsInStoreFavorites matches only favorites whose ProductId is null.
        /// </summary>
        public FavoriteButtonViewModel(Style style = Style.Small)
        {
            Init(style);
        }

        public FavoriteButtonViewModel(ProductSummary productSummary, Style style = Style.Small)
        {
            // Runs before Init, so the IsFavorite computed here is computed again in Init; sku10
            // is left null, and a null productSummary throws here.
            SetFavoriteOptions(productSummary.Id, productSummary.Name, productSummary.Sku6, null);
            Init(style);
        }

        private void Init(Style style)
        {
            // The command has no can-execute check; overlapping taps are dropped by the
            // IsBusyFavoriting guard in ToggleFavorite.
            ToggleFavoriteCommand = new Command(async () => await ToggleFavorite());
            IsFavoriteButtonVisible = storeFavoritesViewModel.Favorites != null;
            IsFavorite = ExistsInStoreFavorites;

            // Any style other than Small or Large leaves both image names null.
            switch (style)
            {
                case Style.Small:
                    unfavoritedImage = "favorite_light_small";
                    favoritedImage = "favorite_solid_small";
                    break;

                case Style.Large:
                    unfavoritedImage = "favorite_light_large";
                    favoritedImage = "favorite_solid_large";
                    break;
            }

            // PropertyChanging detaches from the outgoing Favorites collection and PropertyChanged
            // attaches to the incoming one, so this instance is subscribed to only the current
            // collection.
            storeFavoritesViewModel.PropertyChanging += OnStorePropertyChanging;
            storeFavoritesViewModel.PropertyChanged += OnStorePropertyChanged;

            if (storeFavoritesViewModel.Favorites != null)
            {
                storeFavoritesViewModel.Favorites.CollectionChanged += OnFavoritesChanged;
            }
        }

        /// <summary>
        /// Can be called again later to rebind the button to another product; IsFavorite is
        /// recomputed against the current Favorites.
        /// </summary>
        public void SetFavoriteOptions(string productId, string productName, string sku6, string sku10)
        {
            this.productId = productId;
            ProductName = productName;
            this.sku6 = sku6;
            this.sku10 = sku10;
            IsFavorite = ExistsInStoreFavorites;
        }


        public Command ToggleFavoriteCommand { get; set; }
        private string favoritedImage;
        private string unfavoritedImage;

        public string FavoriteImage => IsFavorite ? favoritedImage : unfavoritedImage;

        public string FavoriteButtonAccessibilityText => $"{FavoriteCurrentStatus}, {ProductName}";

        public string FavoriteButtonHelpText => IsFavorite ? "Remove from favorites" : "Add to favorites";

        public string FavoriteCurrentStatus => IsFavorite ? "Favorited" : "Not Favorited";

        // When true this allows the top level control to hide iflavorites do not exist
        public bool IsFavoriteButtonVisible
        {
            get => isFavoriteButtonVisible;
            set => SetProperty(ref isFavoriteButtonVisible, value);
        }

        public bool IsBusyFavoriting
        {
            get => isBusyFavoriting;
            set
            {
                if (SetProperty(ref isBusyFavoriting, value))
                {
                    OnPropertyChanged(nameof(FavoriteImage));
                }
            }
        }

        public bool IsFavorite
        {
            get => isFavorite;
            set
            {
                if (SetProperty(ref isFavorite, value))
                {
                    OnPropertyChanged(nameof(FavoriteImage));
                    OnPropertyChanged(nameof(FavoriteButtonAccessibilityText));
                    OnPropertyChanged(nameof(FavoriteButtonHelpText));
                    OnPropertyChanged("ImageAccessibility");
                    OnPropertyChanged("FullAccessibility");
                }
            }
        }

        public string ProductName
        {
            get => productName;
            set
            {
                if (SetProperty(ref productName, value))
                {
                    OnPropertyChanged(nameof(FavoriteButtonAccessibilityText));
                }
            }
        }

        /// <summary>
        /// Skipped while a toggle is in flight, so a collection change arriving mid-request cannot
        /// overwrite the value set before the service call.
        /// </summary>
        private void UpdateButton()
        {
            if (!IsBusyFavoriting)
            {
                IsFavorite = ExistsInStoreFavorites;
            }
        }

        private bool ExistsInStoreFavorites
        {
            get
            {
                var favorites = storeFavoritesViewModel.Favorites;
                if(favorites == null)
                {
                    return false;
                }
                // Matches on ProductId only; sku6 and sku10 play no part in the check.
                return favorites.Any(favorite => favorite.ProductId == productId);
            }
        }


        private void OnFavoritesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateButton();
        }

        /// <summary>
        /// Runs while Favorites still refers to the outgoing collection, which is the last point at
        /// which the handler can be removed from it.
        /// </summary>
        private void OnStorePropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(storeFavoritesViewModel.Favorites))
            {
                if (storeFavoritesViewModel.Favorites != null)
                {
                    storeFavoritesViewModel.Favorites.CollectionChanged -= OnFavoritesChanged;
                }
            }
        }
        /// <summary>
        /// After replacement, recomputes visibility and state from the new collection and
        /// subscribes to it; a null new collection hides the button and reads as not favorited.
        /// </summary>
        private void OnStorePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(storeFavoritesViewModel.Favorites))
            {
                IsFavoriteButtonVisible = storeFavoritesViewModel.Favorites != null;
                UpdateButton();
                if (storeFavoritesViewModel.Favorites != null)
                {
                    storeFavoritesViewModel.Favorites.CollectionChanged += OnFavoritesChanged;
                }
            }
        }

        /// <summary>
        /// Without this call, the store view model and its collection keep references to this
        /// instance through the three handlers.
        /// </summary>
        public override void CleanUp()
        {
            storeFavoritesViewModel.PropertyChanging -= OnStorePropertyChanging;
            storeFavoritesViewModel.PropertyChanged -= OnStorePropertyChanged;

            if (storeFavoritesViewModel.Favorites != null)
            {
                storeFavoritesViewModel.Favorites.CollectionChanged -= OnFavoritesChanged;
            }
        }

        private async Task ToggleFavorite()
        {
            // The token source is captured before any await, so every later cancellation check
            // tests this same instance even if the store view model's property changes during the
            // request.
            var cancellationTokenSource = storeFavoritesViewModel.CancellationTokenSource;

            // Second taps during a request return here and do nothing.
            if (IsBusyFavoriting) { return; }

            IsBusyFavoriting = true;

            Guest guest = await preferenceManager.GetGuestAsync();
            if (!IsFavorite)
            {
                // Set before the request so the image changes at once; reset to false below if the
                // create call fails.
                IsFavorite = true;
                var favorite = new Favorite(preferenceManager.GetStore().StoreNumber, productId, sku6, sku10);
                ServiceResponse<Favorite> response = await favoriteService.CreateFavoriteAsync(guest, favorite);
                // On cancellation this returns with IsBusyFavoriting still true and without
                // rolling back IsFavorite.
                if (cancellationTokenSource.IsCancellationRequested) { return; }
                if (response.IsFailure)
                {
                    IsFavorite = false;
                }
            }
            else
            {
                IsFavorite = false;
                // If the product is not in the local Favorites, no delete call is made and
                // IsFavorite stays false.
                var favorite = storeFavoritesViewModel.Favorites?.FirstOrDefault(fav => fav.ProductId == productId);
                if (favorite != null)
                {
                    var response = await favoriteService.DeleteFavoriteAsync(guest, favorite);
                    if (cancellationTokenSource.IsCancellationRequested) { return; }
                    if (response.IsFailure)
                    {
                        // A NotFound failure counts as already removed, so the button stays
                        // unfavorited; any other failure status restores IsFavorite to true.
                        if (response.StatusCode != HttpStatusCode.NotFound)
                        {
                            IsFavorite = true;
                        }
                    }
                }
            }
 
            if (cancellationTokenSource.IsCancellationRequested) { return; }

            // Only reached when no cancellation was seen, which lets UpdateButton follow
            // collection changes again.
            IsBusyFavoriting = false;
        }
    }
}
