/*
 * Keeps the guest's favorites for the current store in step with the server and with app-wide
 * messages. The constructor starts a fetch and subscribes to favorite create and delete messages,
 * which edit the list in place. It also subscribes to store-change, login and logout messages,
 * which drop the list and fetch it again. Each fetch first swaps in a new CancellationTokenSource
 * and cancels the old one, so a response from a superseded fetch is discarded instead of
 * overwriting newer data. IsReloading stops a second fetch from starting while one is running.
 */
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels.Favorites;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Device = Xamarin.Forms.Device;
using GuestMobileApp.LocalSettings;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
    public class StoreFavoritesViewModel : BaseViewModel
    {
        readonly FavoriteService favoriteService = Context.Resolve<FavoriteService>();
        readonly MessageManager messageManager = Context.Resolve<MessageManager>();
        readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        ObservableCollection<Favorite> favorites;
        bool isReloading;
        /// <summary>
        /// This source is replaced on every fetch. Each fetch checks the instance it captured, so
        /// only the latest fetch can publish its results.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public CancellationTokenSource CancellationTokenSource => cancellationTokenSource;

        public ObservableCollection<Favorite> Favorites
        {
            get { return favorites; }
            set { SetProperty(ref favorites, value); }
        }

        public bool IsReloading
        {
            get { return isReloading; }
            private set { SetProperty(ref isReloading, value); }
        }

        /// <summary>
        /// Loading starts before the subscriptions are registered. Create and delete messages that
        /// arrive while the list is still null are ignored.
        /// </summary>
        public StoreFavoritesViewModel()
        {
            ReloadFavorites().ForgetOrThrow();

            messageManager.Subscribe<Favorite>(this, MessageManager.CreatedFavorite, AddFavorite);
            messageManager.Subscribe<Favorite>(this, MessageManager.DeletedFavorite, RemoveFavorite);
            messageManager.Subscribe<FavoriteViewModel>(this, MessageManager.DeletedFavorite, RemoveFavoriteByFavoriteViewModel);
            messageManager.Subscribe<object, Dictionary<string, object>>(this, MessageManager.StoreUpdate, (sender, args) =>
            {
                // IsReloading is forced false so the guard in ReloadFavorites does not skip this
                // reload while an earlier fetch is pending. That reload then cancels the pending
                // fetch. The login and logout handlers below follow the same steps.
                Favorites = null;
                IsReloading = false;
                ReloadFavorites().ForgetOrThrow();
            });
            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.LoginNotification, (sender, args) =>
            {
                Favorites = null;
                IsReloading = false;
                ReloadFavorites().ForgetOrThrow();
            });
            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.LogoutNotification, (sender, args) =>
            {
                Favorites = null;
                IsReloading = false;
                ReloadFavorites().ForgetOrThrow();
            });
        }

        private void AddFavorite(object sender, Favorite favorite)
        {
            if (Favorites == null)
            {
                AnalyticsConnect.LogError(Event.Error_UnexpectedNull, "Favorites is null", $"{nameof(AddFavorite)}");
                return;
            }

            if (favorite == null)
            {
                AnalyticsConnect.LogError(Event.Error_UnexpectedNull, "favorite is null", $"{nameof(AddFavorite)}");
                return;
            }

            if (!(sender is StoreFavoritesViewModel))
            {
                // else this viewmodel created a favorite and we should defer to the view changes list for updates
                Favorites.Add(favorite);
            }            
        }

        private void RemoveFavorite(object sender, Favorite favorite)
        {
            if (Favorites == null)
            {
                return;
            }

          
            // Check for null favorite from existing calls elsewhere in code base
            if (favorite == null)
            {
                AnalyticsConnect.LogError(Event.Error_UnexpectedNull, "favorite is null", $"{nameof(RemoveFavorite)}");
                return;
            }

            // FirstOrDefault gives null when no Id matches, and removing null from the collection
            // then leaves it unchanged.
            Favorites.Remove(Favorites.FirstOrDefault(fav => fav.Id == favorite.Id));
        }

        private void RemoveFavoriteByFavoriteViewModel(object sender, FavoriteViewModel favoriteViewModel)
        {
            if (Favorites == null)
            {
                AnalyticsConnect.LogError(Event.Error_UnexpectedNull, "Favorites is null", $"{nameof(RemoveFavoriteByFavoriteViewModel)}");
                return;
            }

            if (favoriteViewModel == null)
            {
                AnalyticsConnect.LogError(Event.Error_UnexpectedNull, "favoriteViewModel is null", $"{nameof(RemoveFavoriteByFavoriteViewModel)}");
                return;
            }

            if (favoriteViewModel.Favorite == null)
            {
                AnalyticsConnect.LogError(Event.Error_UnexpectedNull, "favoriteViewModel.Favorite is null", $"{nameof(RemoveFavoriteByFavoriteViewModel)}");
                return;
            }

            // Matching by Id removes the stored entry even when the view model holds a different
            // Favorite instance.
            Favorites.Remove(Favorites.FirstOrDefault(fav => fav.Id == favoriteViewModel.Favorite.Id));
        }

        async Task ReloadFavorites()
        {
            if (!IsReloading)
            {
                IsReloading = true;
                NotifyFavoritesViewChanged();
                // This is read after NotifyFavoritesViewChanged, so the callback checks this
                // fetch's own fresh source. A later notify cancels that source and the response is
                // dropped.
                var cancellationTokenSource = CancellationTokenSource;
                await favoriteService.FindFavorites(await preferenceManager.GetGuestAsync(), preferenceManager.GetStore().StoreNumber, response =>
                {
                    if (cancellationTokenSource.IsCancellationRequested) { return; }
                    Favorites = new ObservableCollection<Favorite>(response.Data.Content);
                });
                // A cancelled fetch returns with IsReloading still true. The message handlers
                // reset it before they reload.
                if (cancellationTokenSource.IsCancellationRequested) { return; }
                IsReloading = false;
            }
        }

        /// <summary>
        /// Notify the FavoritesViewModel that our view has navigated away or that we are fetching new favorites
        /// by sending a cancellation token.
        /// </summary>
        public void NotifyFavoritesViewChanged()
        {
            // Interlocked.Exchange installs the new source and returns the old one in a single
            // atomic step. Two concurrent callers therefore each cancel a different old source.
            CancellationTokenSource oldCancellationTokenSource = Interlocked.Exchange(ref cancellationTokenSource, new CancellationTokenSource());
            oldCancellationTokenSource.Cancel();
        }

        /// <summary>
		///  Refreshes favorites as a user request
		/// </summary>
		public async Task RefreshFavorites()
        {
            if (!IsReloading)
            {
                // Unlike ReloadFavorites, this cancels the previous source before setting
                // IsReloading. Either way, the source captured below is the fresh one.
                NotifyFavoritesViewChanged();
                IsReloading = true;
                var cancellationTokenSource = CancellationTokenSource;
                await favoriteService.FindFavorites(await preferenceManager.GetGuestAsync(), preferenceManager.GetStore().StoreNumber, response =>
                {
                    if (cancellationTokenSource.IsCancellationRequested) { return; }
                    Favorites = new ObservableCollection<Favorite>(response.Data.Content);
                }, response =>
                {
                    // Default error handling runs when there is no list to show yet or the server
                    // answers Forbidden. Other failures during a refresh leave the current list in
                    // place.
                    if (Favorites == null || (response != null && (response.StatusCode == System.Net.HttpStatusCode.Forbidden)))
                    {
                        response.DefaultErrorHandling();
                    }
                });
                if (cancellationTokenSource.IsCancellationRequested) { return; }
                IsReloading = false;
            }
        }
    }
}
