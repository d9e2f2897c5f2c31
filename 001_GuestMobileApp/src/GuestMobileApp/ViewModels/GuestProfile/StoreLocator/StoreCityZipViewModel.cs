/*
 * Runs the city or zip search tab of the store locator. Typed text waits 0.3 s and then asks
 * StoreService for location suggestions. Picking a suggestion loads the stores near its
 * coordinates into the same list, and picking a store saves it through PreferenceManager. After
 * the save the code either closes the modal page or replaces the app's main page. The shared
 * IsBusy and IsClosing flags stop a second save or navigation from starting while one is running.
 * CleanUp must be called to detach the ListView handlers attached in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using System.Threading;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Views;
using GuestMobileApp.Views.GuestProfile;
using GuestMobileApp.Views.GuestProfile.StoreLocator;
using GuestMobileApp.Views.Intro;

namespace GuestMobileApp.ViewModels.GuestProfile.StoreLocator
{
    public class StoreCityZipViewModel : BaseViewModel
    {
        private readonly Page page;
        private readonly SearchBar searchBar;
        private readonly ListView listView;
        private string searchText;
        private string emptyLabel;
        private bool storeIsNull;
        private Store currentStore;
        /// <summary>
        /// Holds either LocationSuggestion items or StoreLocatorCellViewModel items, so
        /// ItemSelected and the scroll helpers type-test what they find.
        /// </summary>
        private List<object> searchResults;
        private SharedStoreLocatorViewModel storeLocatorViewModel;
        /// <summary>
        /// Saved as LastStoreSearchMethod when a store is chosen from this tab.
        /// </summary>
        readonly string searchMethod = "CityZipSearch";
        /// <summary>
        /// Starts true so the empty state shows before any search has run.
        /// </summary>
        private bool hasEmptyResults = true;

        StoreService storeService = Context.Resolve<StoreService>();
        PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        MessageManager messageManager = Context.Resolve<MessageManager>();
        /// <summary>
        /// Replaced on every search, so a new keystroke cancels the delayed lookup still pending
        /// from the previous one.
        /// </summary>
        private CancellationTokenSource cancelSearchUpdate = new CancellationTokenSource();

        public StoreCityZipViewModel(Page page, SharedStoreLocatorViewModel storeLocatorViewModel)
        {
            this.storeLocatorViewModel = storeLocatorViewModel;

            this.page = page;
            this.searchBar = page.FindByName<SearchBar>("SearchBar");
            // searchBar may be null, since ItemSelected checks it, but listView is used on the
            // next line, so the page needs an element named LocationView.
            this.listView = page.FindByName<ListView>("LocationView");
            this.listView.ItemSelected += ItemSelected;
            this.listView.PropertyChanged += SearchResultsPropertyChanged;

            currentStore = preferenceManager.GetStore();
            // Records whether a store existed when the page opened; SetStore uses this to choose
            // between Close and PushMainPage.
            storeIsNull = currentStore == null;

            SearchCommand = new Command(SearchLocation);

            // A Close button is added only when setup is complete and a store is already set;
            // otherwise a selection ends by replacing the main page.
            if (SettingsManager.CompletedInitialSetup.Get() && this.currentStore != null)
            {
                CloseCommand = new Command(async () => { await Close(); }, () => !SharedViewModel.IsClosing);
                var cancel = new ToolbarItem { Text = "Close", IconImageSource = "ic_x", Command = CloseCommand };
                if (Device.RuntimePlatform == Device.iOS) AutomationProperties.SetName(cancel, "Close");
                page.ToolbarItems.Add(cancel);
            }

            LastSearchLocation = SettingsManager.LastStoreSearch.Get();
            if (LastSearchLocation != null)
            {
                // Writes the field and raises the change by hand, so the SearchText setter does
                // not start a suggestion search; stores are loaded straight from the saved
                // suggestion's coordinates.
                searchText = LastSearchLocation.City + ", " + LastSearchLocation.State;
                OnPropertyChanged("SearchText");
                LoadStores(LastSearchLocation).ForgetOrThrow();
            }
        }

        public SharedStoreLocatorViewModel SharedViewModel { get { return storeLocatorViewModel; } }
        public Command SearchCommand { get; private set; }
        public Command CloseCommand { get; private set; }
        public LocationSuggestion LastSearchLocation { get; set;}
        public bool HasEmptyResults { get { return hasEmptyResults; } private set { SetProperty (ref hasEmptyResults, value); } }

        public string EmptyLabel
        {
            get { return emptyLabel; }
            set { SetProperty (ref emptyLabel, value); }
        }

        public Store CurrentStore
        {
            get { return currentStore; }
            private set { SetProperty (ref currentStore, value); }
        }

        public List<object> SearchResults 
        { 
            get { return searchResults; } 
            set 
            { 
                // HasEmptyResults is recomputed only when the reference changes: null or an empty
                // list gives true, and a list of 3 gives false.
                if (SetProperty (ref searchResults, value))
                    HasEmptyResults = (searchResults == null) || (searchResults.Count == 0);
            } 
        }
        public string SearchText
        {
            get { return searchText; }
            // Setting the same text again makes SetProperty return false, so no new search starts.
            set { if (SetProperty (ref searchText, value)) SearchLocation (); }
        }

        void SearchLocation ()
        {
            // Swaps in a new token source and cancels the old one in one step. Because
            // TryLoadLocations continues only OnlyOnRanToCompletion, a cancelled delay never
            // reaches LoadLocations.
            Interlocked.Exchange(ref cancelSearchUpdate, new CancellationTokenSource ()).Cancel();
            if (!string.IsNullOrWhiteSpace (searchText))
            {
                TryLoadLocations ();
            }
            else
            {
                // Blank or whitespace text clears both the list and the message instead of
                // searching.
                SearchResults = null;
                EmptyLabel = null;
            }
        }

        void ItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = e.SelectedItem;

            if (selectedItem is StoreLocatorCellViewModel store)
            {
                // A store cell is saved on a pool thread; SetStore's own busy check stops repeat
                // taps.
                Task.Run(async () => { await SetStore(store.Store); });

            } 
            else if (selectedItem is GuestMobileApp.Model.LocationSuggestion suggestion)
            {
                // The suggestion is kept so SetStore can later save it as LastStoreSearch.
                LastSearchLocation = suggestion;
                LoadStores(this.LastSearchLocation).ForgetOrThrow();
            }

            if (searchBar != null)
            {
                // Dismisses the keyboard after any selection.
                searchBar.Unfocus();
            }
        }

        private void SearchResultsPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "ItemsSource")
            {
                // Scrolls only when the new ItemsSource is non-null, with no animation and no
                // delay.
                if (listView.ItemsSource != null)
                {
                    ScrollToBestPosition (false, 0);
                }
            }
        }
		         
        private async Task SetStore (Store value)
        {
            // IsBusy is cleared only by the error callback below; on success the page navigates
            // away instead.
            if (SharedViewModel.IsBusy || SharedViewModel.IsClosing) return;
            SharedViewModel.IsBusy = true;

            // On success the code saves the search method and suggestion. If setup is done, it
            // sends a store update and then closes the modal when a store existed before, or shows
            // the main page when none did. If setup is not done, it shows notification setup. On
            // failure it reloads the stored store, clears IsBusy and runs default error handling.
            await preferenceManager.SetStore(value, 
                async obj => 
                {
					await SettingsManager.LastStoreSearchMethod.Set(searchMethod);
					await SettingsManager.LastStoreSearch.Set(LastSearchLocation);

                    if (SettingsManager.CompletedInitialSetup.Get())
                    {
					    messageManager.SendStoreUpdate(this, value.StoreNumber);
					    if (!storeIsNull) await Close();
					    else PushMainPage();
                    }
					else PushNotificationSetupPage();
				},
				response => 
                {
                    currentStore = preferenceManager.GetStore();
                    OnPropertyChanged("CurrentStore");
                    SharedViewModel.IsBusy = false; response.DefaultErrorHandling();
                });
        }

        private void PushNotificationSetupPage() 
        {
			App.ReloadGenderAvailability().ForgetOrThrow();
			PushPage(new MvvmNavigationPage(new SetupNotificationsPage()));
        }

        private void PushMainPage() { PushPage(new MainTabbedPage()); }

        private void PushPage(Page nextPage)
        {
            // IsClosing guards the swap and is reset afterwards, because replacing MainPage
            // completes synchronously here.
            if (SharedViewModel.IsClosing) return;
            SharedViewModel.IsClosing = true;

            // The tabbed locator page is cleaned up before it stops being the main page.
            if (Application.Current.MainPage is Views.GuestProfile.StoreLocator.StoreLocatorTabbedPage) (Application.Current.MainPage as Views.GuestProfile.StoreLocator.StoreLocatorTabbedPage).CleanUp();
            Application.Current.MainPage = nextPage;
            SharedViewModel.IsClosing = false;
        }

        public async Task LoadStores(LocationSuggestion selectedItem)
        {
            // Passes the store overload of Populate; selectedItem and its GeoLocation must be
            // non-null.
            await storeService.FindByLocation(selectedItem.GeoLocation.Lat, selectedItem.GeoLocation.Lon, Populate);
        }

        public void TryLoadLocations()
        {
            // Debounces typing. For example, "Spr" followed by "Spri" within 0.3 s cancels the
            // first delay, so only "Spri" is searched. The continuation runs on the caller's
            // synchronization context, so this must be called from the UI thread.
            Task.Delay(TimeSpan.FromSeconds(0.3), cancelSearchUpdate.Token).ContinueWith(
                obj => {return LoadLocations();}, 
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        public async Task LoadLocations()
        {
            // The text may have been cleared while the delay ran, so it is checked again.
            if (string.IsNullOrWhiteSpace(searchText)) return;
            await storeService.SuggestLocations(searchText, Populate, Validate);
        }

        public void Validate(ServiceResponse<Resources<LocationSuggestion>> response)
        {
            SearchResults = null;
            // Joins the validation messages with one message per line, so the reason a search
            // failed is shown in place of results.
            this.EmptyLabel = String.Join("\n", response.ValidationErrors.Errors.Select(x => x.GetMessage ()));
        }

        public void Populate(ServiceResponse<Resources<LocationSuggestion>> response)
        {
            // A missing Data or Content gives null results, which also produces the "No cities
            // matched" message.
            SearchResults = response.Data?.Content?.ToList ()?.Cast<object>().ToList();
            EmptyLabel = (SearchResults == null) || (SearchResults.Count() == 0) ?
                "No cities matched your search." : "";
        }

        public void Populate(ServiceResponse<Resources<Store>> response)
        {
            // A cell is marked selected when its StoreNumber equals the current store's; a null
            // Content leaves SearchResults null and the label blank.
            SearchResults = response.Data?.Content?.Select (store => new StoreLocatorCellViewModel () { Store = store, IsSelected = CurrentStore != null && store.StoreNumber == CurrentStore.StoreNumber }).ToList ().Cast<object> ().ToList ();
            EmptyLabel = "";
        }

        public async Task Close()
        {
            // IsClosing is set and never reset here, so later saves and navigation stay blocked
            // after the modal closes.
            if (!SharedViewModel.IsClosing)
            {
                SharedViewModel.IsClosing = true;
                await page?.Navigation?.PopModalAsync();
            }
        }
        
        private void ScrollToBestPosition (bool animated, int millisecondDelay)
        {
            // The type of the first item decides the scroll: store cells scroll to the selected
            // store, and suggestions scroll to the top.
            var matchingItem = SearchResults.FirstOrDefault() as StoreLocatorCellViewModel;
            if (matchingItem != null)
            {
                ScrollToSelectedStore (animated, millisecondDelay).ForgetOrThrow();
                return;
            }
            listView.ScrollTo (SearchResults.FirstOrDefault(), ScrollToPosition.Start, false);
        }

        private async Task ScrollToSelectedStore(bool animated, int millisecondDelay)
        {
            // Callers in this file pass 0, so the results are read right away.
            await Task.Delay(millisecondDelay);
            var firstStore = SearchResults.FirstOrDefault() as StoreLocatorCellViewModel;

            if (currentStore == null || firstStore == null) return;
            // Cast assumes every item is a store cell. A matching StoreNumber is made visible;
            // otherwise the list is scrolled to its first store.
            var selectedStore = searchResults.Cast<StoreLocatorCellViewModel>().ToList().Find(scvm => scvm.Store.StoreNumber == currentStore.StoreNumber);
            if (selectedStore != null) listView.ScrollTo(selectedStore, ScrollToPosition.MakeVisible, animated);
            else listView.ScrollTo((object)firstStore, ScrollToPosition.Start, false);
        }

        public override void CleanUp()
        {
			// Removes the two handlers attached in the constructor, which otherwise keep this view
			// model reachable from the ListView.
			this.listView.ItemSelected -= ItemSelected;
            this.listView.PropertyChanged -= SearchResultsPropertyChanged;
        }
    }
}
