/*
 * Backs the favorites screen: a view model with a paged list that loads itself, plus the flow that
 * turns a favorite into a reservation. FavoritesViewModel owns a VirtualizingObservableCollection
 * fed by FavoritesProvider, which first reads the total count, then fetches pages of favorites and
 * fills in their products and stores. The view model resets that collection on login, logout and
 * favorite created/deleted messages, and only sets NeedsRefresh when its page is not the current
 * one. The provider reports count changes back through CountChanged, and a change flagged
 * NeedsReset makes the view model call Refresh. Reserving moves through login, contact details,
 * SKU choice and the notifications re-prompt before CompleteReservation creates the reservation
 * and deletes the favorite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AlphaChiTech.Virtualization;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.Views.GuestProfile;
using GuestMobileApp.Views.ProductDetail;
using GuestMobileApp.Views.Reservations;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GuestMobileApp.ViewModels.Favorites
{
    /// <summary>
    /// Every exit path of the reservation flow must clear both IsBusy and the item's
    /// IsBusyReserving, or the list stays locked against further reservations.
    /// </summary>
    public class FavoritesViewModel : BaseViewModel
    {
        /// <summary>
        /// Used for alerts, navigation pushes and the App.IsCurrentPage check that decides between
        /// an immediate refresh and a deferred one.
        /// </summary>
        readonly Page Page;
        private bool isBusy;
        private bool isRefreshing;
        private bool isEmpty;
        private double cellWidth;

        /// <summary>
        /// Shared with FavoritesProvider, which divides the item offset by this value to get the
        /// server page index, so the collection page size and the request page size stay in step.
        /// </summary>
        public static int _pageSize = 20;

        private readonly FavoriteService favoriteService = Configuration.Context.Resolve<FavoriteService>();
        private readonly ReservationService reservationService = Configuration.Context.Resolve<ReservationService>();
        private readonly ProductService productService = Configuration.Context.Resolve<ProductService>();
        private readonly MessageManager messageManager = Configuration.Context.Resolve<MessageManager>();
        private readonly PreferenceManager preferenceManager = Configuration.Context.Resolve<PreferenceManager>();
        private readonly IPopupUtil popupUtil = Configuration.Context.Resolve<IPopupUtil>();

        public FavoritesViewModel(Page page)
        {
            Page = page;
            // The command is only executable while IsBusy is false, so a refresh cannot start
            // while a reservation or navigation is in progress.
            RefreshCommand = new Command(ExecuteRefreshCommand, () => !IsBusy);
            var favoritesProvider = new FavoritesProvider(this);
            // Hooked before the collection is built so the count fetched on the first load already
            // updates IsEmpty.
            favoritesProvider.CountChanged += CountChanged;
            // The collection asks the provider for pages of _pageSize items and shows placeholders
            // from GetPlaceHolder until each page arrives.
            Favorites = new VirtualizingObservableCollection<FavoriteViewModel>(favoritesProvider, null, null, _pageSize, 100, -1, -1);


            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.LoginNotification, (sender, args) =>
            {
                Refresh();
            });

            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.LogoutNotification, (sender, args) =>
            {
                Refresh();
            });

            // Refreshing a page that is not on screen is deferred: NeedsRefresh records the change
            // so it can be applied when the page is shown again.
            messageManager.Subscribe<Favorite>(this, MessageManager.CreatedFavorite, (sender, favorite) =>
            {
                if (App.IsCurrentPage(Page))
                {
                    Refresh();
                }
                else
                {
                    NeedsRefresh = true;
                }
            });

            messageManager.Subscribe<Favorite>(this, MessageManager.DeletedFavorite, (sender, favorite) =>
            {
                if (App.IsCurrentPage(Page))
                {
                    Refresh();
                }
                else
                {
                    NeedsRefresh = true;
                }
            });

            // This overload carries the item view model itself, so it is removed from the list in
            // place without a full reset. IsEmpty is then recomputed from the remaining count,
            // with NeedsReset left unset so no reload is triggered.
            messageManager.Subscribe<FavoriteViewModel>(this, MessageManager.DeletedFavorite, (sender, favorite) =>
            {
                if (Favorites?.Contains(favorite) ?? false)
                {
                    favorite.CleanUp();
                    Favorites?.Remove(favorite);
                }
                CountChanged(this, new CountChangedEventArgs() { Count = Favorites.Count });
            });

        }

        /// <summary>
        /// Passes Sku10 when the favorite has one and otherwise falls back to Sku6. IsBusy stays
        /// set while the detail page is pushed.
        /// </summary>
        public async Task SelectedFavorite(Favorite favorite)
        {
            IsBusy = true;

            if (favorite != null)
            {
                await ProductDetailPage.PushProductDetailView(Page.Navigation, favorite.ProductId, favorite.Sku10 ?? favorite.Sku6, new EventSource("FavoritesPage"));
            }

            IsBusy = false;
        }


        public VirtualizingObservableCollection<FavoriteViewModel> Favorites { get; private set; }
        public Command RefreshCommand { get; set; }

        public bool IsBusy
        {
            get { return this.isBusy; }
            set { SetProperty(ref this.isBusy, value); }
        }

        public bool IsRefreshing
        {
            get { return this.isRefreshing; }
            set { SetProperty(ref this.isRefreshing, value); }
        }

        public bool IsEmpty
        {
            get { return this.isEmpty; }
            set { SetProperty(ref this.isEmpty, value); }
        }

        /// <summary>
        /// A count of 0 shows the empty state. A count of -1, which GetItemsAt sends together with
        /// NeedsReset, leaves IsEmpty false and forces a reload.
        /// </summary>
        private void CountChanged(object sender, CountChangedEventArgs args)
        {
            IsEmpty = args.Count == 0;

            if(args.NeedsReset)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Set only by the favorite created/deleted handlers while the page is hidden, and cleared
        /// by every Refresh.
        /// </summary>
        public bool NeedsRefresh { get; private set; } = false;

        public double CellWidth
        {
            get { return this.cellWidth; }
            set { SetProperty(ref this.cellWidth, value); }
        }

        /// <summary>
        /// ResetAsync is not awaited, so IsBusy is cleared before the reload finishes. The
        /// collection then asks the provider for the count and pages again.
        /// </summary>
        public void Refresh()
        {
            Favorites.ResetAsync();
            NeedsRefresh = false;
            IsBusy = false;
        }

        /// <summary>
        /// IsRefreshing is raised and lowered around the work so the pull-to-refresh indicator
        /// always ends up off, including when a busy page rejects the refresh.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            IsRefreshing = true;
            if (IsBusy)
            {
                IsRefreshing = false;
                return;
            }
            IsBusy = true;
            Refresh();
            // The one-shot timer (returning false stops it) clears IsBusy again on a later
            // main-thread pass, after the synchronous refresh work has returned.
            Device.StartTimer(TimeSpan.FromSeconds(0), () =>
            {
                IsBusy = false;
                return false;
            });
            IsRefreshing = false;
        }

        /// <summary>
        /// Returns immediately while this item or the page is already busy, or when the favorite or
        /// its product has not loaded. That covers failed placeholders, which have neither.
        /// </summary>
        public async Task ReserveFavorite(FavoriteViewModel favoriteViewModel)
        {
            if (favoriteViewModel?.Favorite == null || favoriteViewModel?.Product == null || favoriteViewModel.IsBusyReserving || IsBusy)
                return;

            IsBusy = true;
            favoriteViewModel.IsBusyReserving = true;
            var guest = await preferenceManager.GetGuestAsync();

            if (!guest.IsLoggedIn())
            {
                // After the login page is pushed the flags are cleared and nothing continues the
                // reservation, so the guest has to tap reserve again after logging in.
                if(await Page?.DisplayAlert("Place Reservations", "Ready to place a reservation? Log in to get started", "Log In", "Cancel"))
                {
                    await LoginPage.PushLoginPage(Page?.Navigation, null, null, null, Configuration.Event.Account_LoggedInToPlaceReservation);
                    favoriteViewModel.IsBusyReserving = false;
                    IsBusy = false;
                }
                else
                {
                    favoriteViewModel.IsBusyReserving = false;
                    IsBusy = false;
                    return;
                }
            }
            else
            {
                /* CONTACT DETAIL POP UP */
                if(! guest.Customer.HasContactDetails)
                {
                    // Guests without contact details are sent to the popup instead, and the
                    // reservation stops here.
                    popupUtil.PresentFullscreen("Contact Details Pop Up", typeof(ContactDetailPopup));
                    favoriteViewModel.IsBusyReserving = false;
                    IsBusy = false;
                    return;
                }

                // A favorite without Sku10 gets one in one of two ways. If the product has no size
                // and no dimension, the option matching the favorite's color gives it directly,
                // and that value is written back onto the favorite. Otherwise the options picker
                // opens and continues through DidSelectSku10.
                if (favoriteViewModel.Favorite.Sku10 == null)
                {
                    if (favoriteViewModel.Product != null && !favoriteViewModel.Product.HasSize && !favoriteViewModel.Product.HasDimension)
                    {
                        favoriteViewModel.Favorite.Sku10 = favoriteViewModel.Product.Options.FilterByColorCode(favoriteViewModel.ColorCode).Sku10;
                    }
                    else
                    {
                        await OpenProductOptions(favoriteViewModel);
                        favoriteViewModel.IsBusyReserving = false;
                        IsBusy = false;
                        return;
                    }
                }

                /* NOTIFICATIONS REPROMPT POP UP */
                if(NotificationsRepromptPopup(favoriteViewModel))
                {
                    // The popup already cleared the busy flags. The reservation completes later,
                    // from the handler that NotificationsRepromptPopup subscribed.
                    return;
                }

                // No sku10 is passed here, so CompleteReservation falls back to the favorite's own
                // Sku10.
                await CompleteReservation(favoriteViewModel);
            }
        }

        /// <summary>
        /// Reloads the product first so the picker sees current options, replacing
        /// favoriteViewModel.Product with the response data. The modal is pushed through
        /// BeginInvokeOnMainThread, so this task can finish before the picker appears.
        /// </summary>
        async Task OpenProductOptions(FavoriteViewModel favoriteViewModel)
        {
            await productService.GetProduct(favoriteViewModel.Favorite.ProductId, response =>
            {
                favoriteViewModel.Product = response.Data;
            });

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Page.Navigation.PushModalAsync(new ProductOptionsPage(favoriteViewModel.Product, (sku10) => DidSelectSku10(favoriteViewModel, sku10), favoriteViewModel.ColorCode, favoriteViewModel.Favorite.Store));
            });
        }

        /// <summary>
        /// The SKU chosen in the picker is passed through the re-prompt check as well, so a
        /// completion deferred until after the popup still reserves that SKU.
        /// </summary>
        async Task DidSelectSku10(FavoriteViewModel favoriteViewModel, string sku10)
        {
            /* NOTIFICATIONS REPROMPT POP UP */
            if (NotificationsRepromptPopup(favoriteViewModel, sku10))
            {
                return;
            }

            await CompleteReservation(favoriteViewModel, sku10);
        }

        /// <summary>
        /// Shows the popup only when the guest has neither been prompted on product detail nor
        /// registered for remote notifications. The handler unsubscribes itself on first delivery,
        /// so one popup completion finishes exactly one reservation. It returns true when the popup
        /// was shown, which tells the caller to stop.
        /// </summary>
        bool NotificationsRepromptPopup(FavoriteViewModel favoriteViewModel, string sku10 = null)
        {
            if (!SettingsManager.PromptedForNotificationsDetailsOnProductDetail.Get() && !SettingsManager.RegisteredForRemoteNotifications.Get())
            {
                MessagingCenter.Subscribe<object>(this, MessageManager.CompletedNotificationsRepromptPopup, async (sender) =>{
                    MessagingCenter.Unsubscribe<object>(this, MessageManager.CompletedNotificationsRepromptPopup);

                    await CompleteReservation(favoriteViewModel, sku10);
                });

                popupUtil.PresentFullscreen("Notification Re-prompt Pop Up", typeof(NotificationsRepromptPopup));

                favoriteViewModel.IsBusyReserving = false;
                IsBusy = false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the busy flags again because it can be entered from the picker or popup callbacks
        /// after earlier steps cleared them. The finally block clears them even when a step throws.
        /// </summary>
        async Task CompleteReservation(FavoriteViewModel favoriteViewModel, string sku10 = null)
        {
            try
            {
                IsBusy = true;
                favoriteViewModel.IsBusyReserving = true;

                var guest = await preferenceManager.GetGuestAsync();
                var storeNumber = favoriteViewModel.Favorite.Store;
                var productId = favoriteViewModel.Favorite.ProductId;
                // An explicit sku10 from the picker wins over the favorite's stored Sku10.
                var createReservationResponse = await reservationService.CreateReservation(guest, storeNumber, productId, sku10 ?? favoriteViewModel.Favorite.Sku10)
                    .ValidationFailureAsync(async (response) =>
                    {
                        await HandleFailedReservationValidation(favoriteViewModel, response);
                    }).ExecuteAsync();

                if (createReservationResponse.IsFailure)
                {
                    /* ERROR HANDLING HAS OCCURED ALREADY */
                    return;
                }

                // The reserved favorite is deleted and the deletion is awaited before navigating.
                // Success, or a 404 meaning it is already gone, sends the FavoriteViewModel
                // DeletedFavorite message, which removes the row in place. Other failures show the
                // default error, but the reservation still counts as placed.
                await favoriteService.DeleteFavorite(guest, favoriteViewModel.Favorite)
                .SuccessOnMain((success) =>
                 {
                     messageManager.SendDeletedFavorite(favoriteViewModel);
                 }).FailureOnMain((failure) =>
                 {
                     if (failure.StatusCode != HttpStatusCode.NotFound)
                     {
                         failure.DefaultErrorHandling();
                     }
                     else
                     {
                         messageManager.SendDeletedFavorite(favoriteViewModel);
                     }
                 }).ExecuteAsync();

                /* SUCCESSFUL RESERVATION */
                var reservation = createReservationResponse.Data;
                // Other screens are told to reload reservations, and the created reservation is
                // announced by product ID before the analytics event is tracked.
                messageManager.SendReservationRefresh(this);
                messageManager.SendCreatedReservation(favoriteViewModel.Favorite.ProductId);
                ReservationEvent(reservation, favoriteViewModel);

                /* WE PLACED A RESERVATION ON THIS PAGE, SO MAKE RESERVATIONS REMEMBER TO GO TO THE ACTIVE TAB INSTEAD OF WHERE IT LEFT OFF */
                ReservationsPage.PlacedReservation = true;

                // Switches to the reservations screen for the new reservation's status.
                await App.GoToReservations(reservation.Status);
            }
            finally
            {
                favoriteViewModel.IsBusyReserving = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Logs the validation text to analytics when there is any, then reopens the options picker
        /// so another SKU can be chosen. When the only error is on property "sku10", the guest is
        /// offered a call to the store. A single sku10 error gives the alert, while two errors of
        /// any kind, or one on another property, fall to default error handling.
        /// </summary>
        async Task HandleFailedReservationValidation(FavoriteViewModel favoriteViewModel, ServiceResponse<Reservation> response)
        {
            if (response.ValidationErrors.Errors.Count > 0 && !string.IsNullOrEmpty(response.ValidationErrors.ToString()))
            {
                AnalyticsConnect.LogEvent(Configuration.Event.Reservation_ViewedFailedValidationPopup, response.ValidationErrors.ToString());
            }

            await OpenProductOptions(favoriteViewModel);

            if (response.ValidationErrors.Errors.Count == 1 &&  response.ValidationErrors.Errors.First().Property == "sku10")
            {
                var didTapCallToAskAboutSpecialOrder = await Page.DisplayAlert("Unable to Place Reservation", "Selected item is currently unavailable at " + favoriteViewModel.Store?.MallName, "Call to ask about Special Orders", "Cancel");

                if (didTapCallToAskAboutSpecialOrder)
                {
                    // The favorite's own store phone is preferred, and the guest's preferred store
                    // phone is the fallback. When neither has a non-blank number, nothing is
                    // dialed.
                    var storePhone = favoriteViewModel?.Store?.Phone ?? preferenceManager.GetStore()?.Phone;

                    if (!string.IsNullOrWhiteSpace(storePhone))
                    {
                        // The tel URI hands the number to the device dialer.
                        Device.OpenUri(new Uri("tel://" + storePhone));
                    }
                }
            }
            else
            {
                await response.DefaultErrorHandling();
            }
        }

        public void ReservationEvent(Reservation reservation, FavoriteViewModel favoriteViewModel)
        {
            // The event is attributed to the favorites screen with the product loaded for this
            // item, which may be null if the product lookup failed.
            AnalyticsConnect.TrackAppReservation(reservation, favoriteViewModel.Product, new EventSource("FavoritesPage"));
        }

        /// <summary>
        /// Removes the five messageManager subscriptions that the constructor adds, one per message
        /// type and name pair.
        /// </summary>
        public override void CleanUp()
        {
            messageManager.Unsubscribe<Favorite>(this, MessageManager.CreatedFavorite);
            messageManager.Unsubscribe<Favorite>(this, MessageManager.DeletedFavorite);
            messageManager.Unsubscribe<FavoriteViewModel>(this, MessageManager.DeletedFavorite);
            messageManager.Unsubscribe<Dictionary<string, object>>(this, MessageManager.LoginNotification);
            messageManager.Unsubscribe<Dictionary<string, object>>(this, MessageManager.LogoutNotification);
        }
    }

    /// <summary>
    /// Only the async paging members do real work. The synchronous GetItemsAt returns nothing and
    /// requests a reset instead.
    /// </summary>
    public class FavoritesProvider : IPagedSourceProviderAsync<FavoriteViewModel>
    {
        private readonly FavoritesViewModel favoritesViewModel;
        /// <summary>
        /// Holds the total from the last GetCountAsync. FindFavorites compares each page's total
        /// against it to detect that the list changed on the server.
        /// </summary>
        private int count = 0;
        private readonly FavoriteService favoriteService = Configuration.Context.Resolve<FavoriteService>();
        private readonly ProductService productService = Configuration.Context.Resolve<ProductService>();
        private readonly StoreService storeService = Configuration.Context.Resolve<StoreService>();
        private readonly PreferenceManager preferenceManager = Configuration.Context.Resolve<PreferenceManager>();

        /// <summary>
        /// Caches stores by store number for the life of the provider, so later pages only request
        /// stores not already seen.
        /// </summary>
        private Dictionary<int, Store> stores = new Dictionary<int, Store>();

        public FavoritesProvider(FavoritesViewModel favoritesViewModel) : base()
        {
            this.favoritesViewModel = favoritesViewModel;
        }

        /// <summary>
        /// The setter reports the new value without a reset, so it updates IsEmpty but does not
        /// trigger a reload.
        /// </summary>
        public int Count
        {
            set
            {
                count = value;
                OnCountChanged(value, false);
            }
            get
            {
                return this.count;
            }
        }

        public event OnCountChanged CountChanged;

        /// <summary>
        /// Requests page 0 with size 1 only to read TotalElements from the metadata. Task.WhenAny
        /// waits without rethrowing, so a faulted request is caught by the IsFaulted check rather
        /// than thrown.
        /// </summary>
        public Task<int> GetCountAsync()
        {
            return Task.Run(async () =>
            {
                var guest = await preferenceManager.GetGuestAsync();
                var findPage = favoriteService.FindFavorites(guest, 0, 1);
                await Task.WhenAny(findPage);

                if (findPage.IsFaulted || findPage.Result.IsFailure)
                {
                    /* FAVORITES ENDPOINT FAILED, RETURN 0 -> SHOWS ENTIRE LIST IS EMPTY */
                    Count = 0;
                    return 0;
                }

                var page = findPage.Result.Data;

                // The server total is narrowed to int and becomes the reference value for later
                // page checks.
                Count = (int)page.Metadata.TotalElements;
                return count;

            });
        }

        protected void OnCountChanged(int count, bool needsReset = false)
        {
            CountChanged?.Invoke(this, new CountChangedEventArgs() { Count = count, NeedsReset=needsReset});
        }

        /// <summary>
        /// Rather than loading synchronously, this returns an empty packet and signals count -1
        /// with NeedsReset, which makes the view model reset the collection.
        /// </summary>
        public PagedSourceItemsPacket<FavoriteViewModel> GetItemsAt(int pageoffset, int count, bool usePlaceholder)
        {
            OnCountChanged(-1, true);
            return new PagedSourceItemsPacket<FavoriteViewModel>() { Items = new List<FavoriteViewModel>() };
        }

        /// <summary>
        /// The page index is pageoffset / _pageSize, so offset 40 with a page size of 20 requests
        /// page 2. The size argument is used only to build the failure list. A failed request
        /// yields size placeholders marked FailedToLoad, so the grid keeps its shape.
        /// </summary>
        private async Task<List<FavoriteViewModel>> FindFavorites(int pageoffset, int size, bool usePlaceholder)
        {
            var guest = await preferenceManager.GetGuestAsync();
            var findPage = favoriteService.FindFavorites(guest, pageoffset / FavoritesViewModel._pageSize, FavoritesViewModel._pageSize, success: (obj) => { });
            await Task.WhenAny(findPage);

            if (findPage.IsFaulted || findPage.Result.IsFailure)
            {
                var list = new List<FavoriteViewModel>();
                for (var i = 0; i < size; i++)
                {
                    list.Add(new FavoriteViewModel(favoritesViewModel) { FailedToLoad = true });
                }
                return list;
            }

            var page = findPage.Result.Data;

            // If favorites were added or removed since the count was read, the page offsets no
            // longer line up. The page is dropped and a reset with the new total is requested.
            if (page.Metadata.TotalElements != Count)
            {
                OnCountChanged((int)page.Metadata.TotalElements, true);
                return new List<FavoriteViewModel>();
            }

            // Each favorite gets its own item view model. Product and Store are filled in
            // afterwards by GetItemsAtAsync.
            return page.Content.Select(f => new FavoriteViewModel(favoritesViewModel, f)).ToList();
        }

        /// <summary>
        /// Collects the distinct store numbers not yet cached and fetches them in one request. If
        /// that request fails, the method returns before assigning anything, even stores already in
        /// the cache. Favorites whose store is still unknown keep an unset Store.
        /// </summary>
        private async Task AssignStores(List<FavoriteViewModel> favorites)
        {
            var storeNumbers = favorites.Select(f => f.Favorite.Store)
                .Distinct().Where(storeNumber => !stores.ContainsKey(storeNumber)).ToList();

            if (storeNumbers.Count > 0)
            {
                var findStores = storeService.FindAllByStore(storeNumbers);
                await Task.WhenAny(findStores);

                if (findStores.IsFaulted || findStores.Result.IsFailure)
                {
                    return;
                }

                foreach (var store in findStores.Result.Data.Content)
                {
                    stores[store.StoreNumber] = store;
                }
            }

            foreach (var favorite in favorites)
            {
                if (stores.ContainsKey(favorite.Favorite.Store))
                {
                    favorite.Store = stores[favorite.Favorite.Store];
                }
            }
        }

        /// <summary>
        /// Fetches every product on the page in one request and matches results by ID. A favorite
        /// with no matching product gets a null Product, which later stops ReserveFavorite. On a
        /// failed request Products are left as they were.
        /// </summary>
        async Task AssignProducts(List<FavoriteViewModel> favorites)
        {
            var ids = favorites.Select(favorite => favorite.Favorite.ProductId).ToList();
            var findProducts = productService.GetProducts(ids);
            await Task.WhenAny(findProducts);

            if(findProducts.IsFaulted || findProducts.Result.IsFailure)
            {
                return;
            }

            var products = findProducts.Result.Data.Content;

            foreach (var favorite in favorites)
            {
                var product = products.FirstOrDefault(p => p.Id == favorite.Favorite.ProductId);
                favorite.Product = product;
            }
        }

        /// <summary>
        /// Enrichment runs only when the first item is a real favorite. That check is enough,
        /// because a failed load returns only placeholders and a count mismatch returns an empty
        /// list. Products are loaded before stores, one after the other.
        /// </summary>
        public async Task<PagedSourceItemsPacket<FavoriteViewModel>> GetItemsAtAsync(int pageoffset, int count, bool usePlaceholder)
        {
            var favorites = await FindFavorites(pageoffset, count, usePlaceholder);
            if (favorites.FirstOrDefault() != null && !favorites.FirstOrDefault().FailedToLoad)
            {
                await AssignProducts(favorites);
                await AssignStores(favorites);
            }

            return new PagedSourceItemsPacket<FavoriteViewModel>() { Items = favorites };
        }

        /// <summary>
        /// Every pending slot gets an empty item view model, whatever its index or page.
        /// </summary>
        public FavoriteViewModel GetPlaceHolder(int index, int page, int offset)
        {
            return new FavoriteViewModel(favoritesViewModel);
        }

        /// <summary>
        /// Returns -1 for any item, and IndexOfAsync just wraps this on a background task.
        /// </summary>
        public int IndexOf(FavoriteViewModel item)
        {
            return -1;
        }
        public Task<int> IndexOfAsync(FavoriteViewModel item)
        {
            return Task.Run(() =>  IndexOf(item));
        }

        
        public void OnReset(int count)
        {

        }
    }
}
