/*
 * Lists the stores nearest the device's location in the store locator. UpdateLocation checks
 * whether location services are on. It then uses the current fix, or waits for the next one, and
 * asks StoreService for nearby stores, which Populate turns into selectable cells. Choosing a
 * store saves it and navigates through the same IsBusy and IsClosing flags as the city search. The
 * lookup runs again on refresh, on location authorization messages and, on Android, on app resume;
 * CleanUp removes these subscriptions and the ListView handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Views;
using GuestMobileApp.Views.Intro;



namespace GuestMobileApp.ViewModels.GuestProfile.StoreLocator
{
    public class StoreLocationViewModel : BaseViewModel
    {
        private readonly Page page;
		private readonly ListView listView;
        private string emptyLabel;
        private bool storeIsNull;
        private bool isRefreshing;
        private Store currentStore;
        private List<StoreLocatorCellViewModel> searchResults;
        private ILocationManager locationManager;
        private SharedStoreLocatorViewModel storeLocatorViewModel;
        /// <summary>
        /// Saved as LastStoreSearchMethod whenever this tab looks up stores or saves a choice.
        /// </summary>
        readonly string searchMethod = "LocationSearch";
        private bool hasEmptyResults = true;
        /// <summary>
        /// Starts true so the disabled-services state appears only after UpdateLocation finds
        /// services off and the user has already been prompted.
        /// </summary>
        private bool locationServicesEnabled = true;

        StoreService storeService = Context.Resolve<StoreService>();
        PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        MessageManager messageManager = Context.Resolve<MessageManager>();

        public StoreLocationViewModel(Page page, SharedStoreLocatorViewModel storeLocatorViewModel)
        {
            this.storeLocatorViewModel = storeLocatorViewModel;

			this.page = page;
			this.listView = page.FindByName<ListView>("LocationView");
			this.listView.ItemSelected += ItemSelected;
            this.listView.PropertyChanged += SearchResultsPropertyChanged;

            currentStore = preferenceManager.GetStore();
            storeIsNull = currentStore == null;

            PushLocationSettingsPageCommand = new Command(PushLocationSettinsPage);
            // RefreshCommand reports it cannot execute while IsRefreshing is true.
            RefreshCommand = new Command(UpdateLocation, () => !IsRefreshing);

            // A Close button is added only when setup is complete and a store already exists;
            // otherwise a selection ends by replacing the main page.
            if (SettingsManager.CompletedInitialSetup.Get() && this.currentStore != null)
            {
                CloseCommand = new Command(async () => { await Close(); }, () => !SharedViewModel.IsClosing);
                var cancel = new ToolbarItem { Text = "Close", IconImageSource = "ic_x", Command = CloseCommand };
                if (Device.RuntimePlatform == Device.iOS) AutomationProperties.SetName(cancel, "Close");
                page.ToolbarItems.Add(cancel);
            }

            // A change in location authorization triggers a new lookup.
            messageManager.Subscribe<LocationAuthorizationStatus>(this, MessageManager.UpdatedLocationAuthorization, (sender, status) => UpdateLocation());
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android, returning to the app also triggers a lookup, so changes made in the
                // phone settings are picked up.
                MessagingCenter.Subscribe<object>(this, MessageManager.OnResume, (sender) => UpdateLocation());
            }
        }

        public SharedStoreLocatorViewModel SharedViewModel { get { return storeLocatorViewModel; } }
        public Command PushLocationSettingsPageCommand { get; private set; }
        public Command CloseCommand { get; private set; }
        public Command RefreshCommand { get; private set; }
        public bool HasEmptyResults { get { return hasEmptyResults; } private set { SetProperty (ref hasEmptyResults, value); } }
        public bool LocationServicesEnabled { get { return locationServicesEnabled; } set { SetProperty(ref locationServicesEnabled, value); } }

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

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty (ref isRefreshing, value); }
        }

        public List<StoreLocatorCellViewModel> SearchResults 
        { 
            get { return searchResults; } 
            set 
            { 
                if (SetProperty (ref searchResults, value))
                    HasEmptyResults = (searchResults == null) || (searchResults.Count == 0);
            } 
        }

        private ILocationManager LocationManager 
        {
			get 
            { 
				// Resolved on first access and reused after that.
				if (locationManager == null)
				{
					locationManager = Context.Resolve<ILocationManager> ();
					return locationManager;
				}

				return locationManager;
			}
        }

        void ItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = e.SelectedItem;

            if (selectedItem is StoreLocatorCellViewModel store)
            {
                // Runs the save off the UI thread; SetStore ignores the tap if a save or close is
                // in progress.
                Task.Run(async () => { await SetStore(store.Store); });
            }
        }

        private void SearchResultsPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "ItemsSource")
            {
                if (listView.ItemsSource != null)
                {
                    // A pull-to-refresh scrolls with animation after 600 ms, and other updates
                    // scroll at once. Clearing IsRefreshing afterwards ends the refresh state.
                    ScrollToBestPosition (IsRefreshing, IsRefreshing ? 600 : 0);
                    IsRefreshing = false;
                }
            }
        }
		         
        private async Task SetStore (Store value)
        {
            // IsBusy is cleared only by the error callback; a successful save navigates away.
            if (SharedViewModel.IsBusy || SharedViewModel.IsClosing) return;
            SharedViewModel.IsBusy = true;

            // Saves only the search method, not a last search location. The rest of the flow
            // matches the city search: close, main page or notification setup on success, and
            // reload plus default error handling on failure.
            await preferenceManager.SetStore(value, 
                async obj => 
                {
					await SettingsManager.LastStoreSearchMethod.SetAsync(searchMethod);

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
            // IsClosing blocks a second swap and is reset afterwards, because replacing MainPage
            // completes synchronously.
            if (SharedViewModel.IsClosing) return;
            SharedViewModel.IsClosing = true;

            if (Application.Current.MainPage is Views.GuestProfile.StoreLocator.StoreLocatorTabbedPage) (Application.Current.MainPage as Views.GuestProfile.StoreLocator.StoreLocatorTabbedPage).CleanUp();
            Application.Current.MainPage = nextPage;
            SharedViewModel.IsClosing = false;
        }

        public void PushLocationSettinsPage()
        {
            LocationManager.OpenPhoneLocationSettings();
        }

        public async Task LoadStores(GeoLocation geoLocation)
        {
            // The error callback clears IsRefreshing so the refresh state ends even when the
            // lookup fails.
            await storeService.FindByLocation(geoLocation.Lat, geoLocation.Lon, Populate, response => {IsRefreshing = false;});
        }

        public void UpdateLocation()
        {
            if (LocationManager.IsLocationServicesEnabled())
            {
                // Services are on, so the method is recorded and any disabled-services state is
                // cleared before the lookup.
                SettingsManager.LastStoreSearchMethod.Set(searchMethod);
                LocationServicesEnabled = true;
                try
                {
                    var location = LocationManager.GetLocation();
                    // With no current fix, a callback is registered so the stores load when the
                    // next location update arrives.
                    if (location == null)
                    {
                        LocationManager.NextLocationUpdate = (geoLocation) =>
                        {
							LoadStores(geoLocation).ForgetOrThrow();
                        };
                    }
                    else
                    {
                        LoadStores(location).ForgetOrThrow();
                    }
                }
                catch (LocationServiceNotEnabledException)
                {
                    //this can happen after changing permissions but before the location manager has fired ItemsChanged
                }
            }
            else if(SettingsManager.PromptedForLocationServices.Get())
            {
                // Services are off after the user was already prompted, so the list is emptied and
                // LocationServicesEnabled turns false. If the user was never prompted, nothing
                // changes.
                SearchResults = new List<StoreLocatorCellViewModel>();
                LocationServicesEnabled = false;
            }
        }

        public void Populate(ServiceResponse<Resources<Store>> response)
        {
            // A cell is marked selected when its StoreNumber equals the current store's.
            SearchResults = response.Data?.Content?.Select (store => new StoreLocatorCellViewModel () { Store = store, IsSelected = CurrentStore != null && store.StoreNumber == CurrentStore.StoreNumber }).ToList ();
            EmptyLabel = "";
        }

        public async Task Close()
        {
            if (!SharedViewModel.IsClosing)
            {
                SharedViewModel.IsClosing = true;
                await page?.Navigation?.PopModalAsync();
            }
        }

        
        private void ScrollToBestPosition (bool animated, int millisecondDelay)
        {
            // A non-empty list scrolls to the selected store; an empty list reaches the ScrollTo
            // below with a null item.
            var matchingStore = SearchResults.FirstOrDefault();
            if (matchingStore != null)
            {
                ScrollToSelectedStore (animated, millisecondDelay).ForgetOrThrow();
                return;
            }
            listView.ScrollTo ((object)matchingStore, ScrollToPosition.Start, false);
        }

        private async Task ScrollToSelectedStore(bool animated, int millisecondDelay)
        {
            // Waits 600 ms after a refresh and 0 otherwise, then reads the list as it is at that
            // moment.
            await Task.Delay(millisecondDelay);
            var firstStore = SearchResults.FirstOrDefault();

            if (currentStore == null || firstStore == null) return;
            // A matching StoreNumber is made visible; otherwise the list is scrolled to its first
            // store.
            var selectedStore = searchResults.Find(scvm => scvm.Store.StoreNumber == currentStore.StoreNumber);
            if (selectedStore != null) listView.ScrollTo(selectedStore, ScrollToPosition.MakeVisible, animated);
            else listView.ScrollTo((object)firstStore, ScrollToPosition.Start, false);
        }

        public override void CleanUp()
        {
			// Undoes the handlers and subscriptions made in the constructor, including the Android
			// resume subscription.
			this.listView.ItemSelected -= ItemSelected;
            this.listView.PropertyChanged -= SearchResultsPropertyChanged;
            messageManager.Unsubscribe<SharedStoreLocatorViewModel, LocationAuthorizationStatus>(this, MessageManager.UpdatedLocationAuthorization);
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Unsubscribe<object>(this, MessageManager.OnResume);
            }
        }
    }
}
