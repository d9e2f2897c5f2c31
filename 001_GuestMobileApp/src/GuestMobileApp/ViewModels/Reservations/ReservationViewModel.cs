/*
 * Loads the signed-in guest's reservations, filters them by status and groups them by store.
 * ReservationViewModel asks the service for the statuses that the active StatusFilter maps to
 * through the StatusInfo extensions. It wraps each store's results in a StoreReservationsModel,
 * which is itself the list of ReservationCellModel rows, then fetches and attaches the matching
 * products before publishing the groups. A reload starts on construction, on the refresh command,
 * on a filter change and on the RefreshReservations message. The message subscriptions stay active
 * until CleanUp is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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


namespace GuestMobileApp.ViewModels.Reservations
{
	public class ReservationViewModel : BaseViewModel
	{
		private ReservationService reservationService = Context.Resolve<ReservationService>();
	    private ProductService productService = Context.Resolve<ProductService>();
		private PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

		public Page Page { get; set; }

		private bool isEmpty;
		public bool IsEmpty
		{
			get { return isEmpty; }
			set { SetProperty(ref isEmpty, value);}
		}

		private bool isLoggedIn;
		public bool IsLoggedIn
		{
			get { return isLoggedIn; }
			set { SetProperty(ref isLoggedIn, value);}
		}

		private bool isRefreshing;
		public bool IsRefreshing
		{
			get { return isRefreshing; }
			set { SetProperty(ref isRefreshing, value); }
		}

		private List<Product> products = new List<Product>();

		private bool isBusy;
		public bool IsBusy
		{
			get { return isBusy; }
			set
			{			   
				// Only a real change re-queries the three commands. They must already exist at
				// that point, which holds because LoadReservations, started in the constructor
				// before they are created, never sets IsBusy.
				if (SetProperty(ref isBusy, value))
				{
					ViewProductCommand.ChangeCanExecute();
                    LoginCommand.ChangeCanExecute();
                    FilterSelectedCommand.ChangeCanExecute();
				}
			}
		}

		public Command RefreshCommand { get; private set; }
        public Command LoginCommand { get; private set; }
        public Command<Model.Reservation> ViewProductCommand { get; }
        public Command FilterSelectedCommand { get; private set; }
        
        /// <summary>
        /// Holds one entry per StatusFilter value, in the order Enum.GetValues returns them.
        /// </summary>
        public List<StatusFilter> StatusFilters { get; set; } =
            Enum.GetValues(typeof(StatusFilter)).Cast<StatusFilter>().ToList();

        
		private List<StoreReservationsModel> storeReservations = new List<StoreReservationsModel>();
		public List<StoreReservationsModel> StoreReservations
		{
			get { return storeReservations; }
			set { SetProperty(ref storeReservations, value); }
		}
        
        private StatusFilter activeFilter = StatusFilter.Recent;
        public StatusFilter ActiveFilter
        {
            get { return activeFilter; }
            set
            {
                // Setting the same filter again does nothing; a real change starts a reload
                // without awaiting it.
                if (SetProperty(ref activeFilter, value))
                {
                    LoadReservations().ForgetOrThrow();
                }
            }
        }

        public void UpdateStatusFilterAndRefresh(string status)
        {
            StatusFilter statusFilter;
            
            // Maps a status string to a filter with case-sensitive comparison, mirroring
            // StatusInfo.Statuses. "EXPIRED" gives Cancelled and "COMPLETED" gives Completed.
            // Anything else, such as "CONFIRMED" or "completed", gives Recent. A null status
            // throws.
            if (status.Equals("UNAVAILABLE") || status.Equals("CANCELED_BY_GUEST") || status.Equals("CANCELED_BY_STORE") || status.Equals("EXPIRED"))
            {
                statusFilter = StatusFilter.Cancelled;
            }
            else if(status.Equals("COMPLETED"))
            {
                statusFilter = StatusFilter.Completed;
            }
            else
            {
                statusFilter = StatusFilter.Recent;
            }
            
            // Writes the backing field directly so the setter does not start its own reload; the
            // explicit call below then reloads exactly once, even when the filter is unchanged.
            SetProperty(ref activeFilter, statusFilter, nameof(ActiveFilter));
            
            LoadReservations().ForgetOrThrow();
        }
        
        public ReservationViewModel(Page page)
		{
			Page = page;

			RefreshCommand = new Command(() =>
			{
				LoadReservations().ForgetOrThrow();
			});

            LoadReservations().ForgetOrThrow();

            MessagingCenter.Subscribe<object,Dictionary<string,object>>(this,MessageManager.RefreshReservations,(sender,args)=>
            {
                LoadReservations().ForgetOrThrow();
            });
            
            // This message only shows the one-time popup; it starts no reload.
            MessagingCenter.Subscribe<object,Dictionary<string,object>>(this,MessageManager.CreatedReservation,(sender,args)=>
            {
                ViewFirstReservationPopup();
            });
            
            ViewProductCommand = new Command<Model.Reservation>(ViewProduct, (r) => !IsBusy);
            LoginCommand = new Command(async () => await PushLoginScreen(), () => !IsBusy);
            FilterSelectedCommand = new Command(async () => await OpenFilterSelection(), () => !IsBusy);
        }

        private async Task OpenFilterSelection()
        {
            // Offers every filter by its enum name and parses the chosen name back into the enum;
            // a null or "Cancel" result leaves the filter as it is.
            var selection = await Page.DisplayActionSheet
            (
                null,
                "Cancel",
                null,
                Enum.GetValues(typeof(StatusFilter)).Cast<StatusFilter>().Select(s => s.ToString()).ToArray()
            );
            
            if(selection != null && !selection.Equals("Cancel"))
            {
                ActiveFilter = (StatusFilter) Enum.Parse(typeof(StatusFilter), selection);
            }
        }

		public async Task LoadReservations()
		{
			// Both IsRefreshing updates are sent to the main thread; this matters most for the
			// final one, which runs after the awaits.
			Device.BeginInvokeOnMainThread(() => { IsRefreshing = true; });
		
			IsEmpty = false;

			var guest = await preferenceManager.GetGuestAsync();
			
			// With no stored guest nothing is fetched, the current groups stay as they are, and
			// only the refreshing indicator is reset below.
			if(guest != null)
			{
				IsLoggedIn = guest.IsLoggedIn();

			    if (IsLoggedIn)
			    {
			
                    var response = await reservationService.FindStoreReservations(guest, 
						ActiveFilter.Statuses(),
						ActiveFilter.IncludeRecent());
                    
			        // A failed response leaves the previously shown groups in place.
			        if (response.IsSuccess)
			        {
			            await Populate(response);
                    }
			    }
			    else
			    {
                    // A guest who is not logged in gets an empty group list, and the method waits
                    // 100 ms before the indicator is cleared.
                    StoreReservations = new List<StoreReservationsModel>();
                    await Task.Delay(100);
			    }
			}

            Device.BeginInvokeOnMainThread(() =>
			{
                IsRefreshing = false;
                Page.ForceLayout();
			});
		}

		private async Task Populate(ServiceResponse<Resources<StoreReservations>> response)
		{
			if (response.Data != null)
			{         
			    // With no results, a single group for the preferred store with no rows is
			    // published and IsEmpty is set.
			    if (response.Data.Content.Count == 0)
			    {
			        StoreReservations = new List<StoreReservationsModel>
			        {
			            new StoreReservationsModel(preferenceManager.GetStore(), null, Page)
			        };
			        IsEmpty = true;
			    }
			    else
			    {
			        IsEmpty = response.Data.Content == null ||
			                  response.Data.Content.Count == 0;

			        var storeReservations = response.Data.Content.Select(sr =>
			            new StoreReservationsModel(sr.Store,
			                sr.Reservations.Select(r => new ReservationCellModel(ActiveFilter.IncludeRecent())
			                {
			                    Page = Page,
			                    Reservation = r
			                }).ToList(),
			                Page)
			        ).ToList();

                    // Closed-store labels are computed only under the Recent filter; under other
                    // filters DisplayStoreClosedLabel stays false.
                    if (ActiveFilter == StatusFilter.Recent)
                    {
                        foreach (var storeReservationsModel in storeReservations)
                        {
                            storeReservationsModel.UpdateDisplayStoreClosedLabel();
                        }
                    }

			        // Products are attached before StoreReservations is assigned, so its change
			        // notification publishes rows that already carry their products.
			        await LoadProducts(storeReservations);

			        StoreReservations = storeReservations;
			    }
			}
		}

		public async Task LoadProducts(List<StoreReservationsModel> reservations)
		{
		
			// Ids are collected from every row across all groups, duplicates included, and sent in
			// one request.
			var productIds = reservations.SelectMany(sr => sr.Select(cell => cell.Reservation.ProductId)).ToList();

			var response = await productService.GetProducts(productIds);
            
			// If the call fails or has no content, the products field keeps its earlier value
			// (initially empty), so the lookups below use the last successful result.
			if (response.IsSuccessStatusCode)
			{
				if (response.Data != null && response.Data.Content != null)
				{
					products = response.Data.Content;
				}
			}
            
			// Find returns null when a row's product is not in the list, and that row's Product is
			// then left null.
			foreach (var r in reservations.SelectMany(sr => sr))
			{
				// Lookup Product
				r.Product = products.Find(p => p.Id == r.Reservation.ProductId);
			}
                     
		}
        
		private async void ViewProduct(Model.Reservation reservation)
		{
			IsBusy = true;

			if (reservation != null)
			{
			    // The short SKU is the first six characters of Sku10, so "1234567890" gives
			    // "123456"; Substring throws if Sku10 is shorter than six characters.
			    var productSummary = new ProductSummary() {Id = reservation.ProductId, Sku6 = reservation.Sku10.Substring(0,6) };

                // The event source records the active filter under the "status" key.
                await ProductDetailPage.PushProductDetailView(Page?.Navigation, productSummary.Id, productSummary.Sku6, 
					new Model.EventSource("ReservationsPage", null, new Dictionary<string, object>
					{
						{"status", ActiveFilter},
					}));
			}

			IsBusy = false;
		}

		private async Task PushLoginScreen()
		{
			IsBusy = true;

            await LoginPage.PushLoginPage(Page.Navigation);

			IsBusy = false;
		}
        
        private void ViewFirstReservationPopup()
        {
            // The flag is saved before the popup is presented, so the popup appears at most once
            // while the setting stays true.
            if (!SettingsManager.ViewedFirstReservationMessage.Get())
            {
                SettingsManager.ViewedFirstReservationMessage.Set(true);
                popupUtil.PresentFullscreen("First Reservation Pop Up", typeof(FirstReservationPopupPage));
            }
        }
        
        /// <summary>
        /// Until this runs, MessagingCenter keeps delivering both messages to this instance.
        /// </summary>
        public override void CleanUp()
        {
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.RefreshReservations);
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.CreatedReservation);
        }
	}

    public static class StatusInfo
    {
        /// <summary>
        /// Returns the status codes sent to the reservation query for a filter; any unmatched
        /// filter gets an empty list.
        /// </summary>
        public static List<String> Statuses(this StatusFilter statusFilter)
        {
            switch (statusFilter)
            {
                case StatusFilter.Recent:
                    return new List<string>{ "CREATED", "CONFIRMED"};
                case StatusFilter.Completed:
                    return new List<string>{ "COMPLETED"};
                case StatusFilter.Cancelled:
                    return new List<string>{ "CANCELED_BY_GUEST", "CANCELED_BY_STORE", "UNAVAILABLE", "EXPIRED"};
                default:
                    return new List<string>();
            
            }
        }

        public static bool IncludeRecent(this StatusFilter statusFilter)
        {
            return statusFilter == StatusFilter.Recent;
        }
    }

	/// <summary>
	/// A store group that is itself the list of its reservation rows and also carries the Store and
	/// the store-level display flags.
	/// </summary>
	public class StoreReservationsModel : List<ReservationCellModel>
	{
		private readonly Page Page;

		public Store Store { get; set; }

		/// <summary>
		/// Returns the group itself; the setter appends rather than replaces, and it ignores null.
		/// </summary>
		private List<ReservationCellModel> Reservations
		{
			get { return this;}
			set
			{
				if(value != null)
					AddRange(value);
			}
		}
		
		private bool isBusy;
		public bool IsBusy
		{
			get { return isBusy; }
			set
			{
				isBusy = value;
				ViewStoreInfo.ChangeCanExecute();
			}
		}

		public Command ViewStoreInfo { get; private set; }

		public bool DisplayStoreClosedLabel { get; private set; }

		public bool DisplayInfoImage { get; private set; }

		public StoreReservationsModel(Store store, List<ReservationCellModel> reservations = null, Page page = null)
		{
			Page = page;
			Store = store;
			Reservations = reservations;

			// Store must not be null. The info image is shown only for Open; Closed and any other
			// status leave it false.
			if(Store.Status.Equals(StoreStatus.Closed))
			{
				DisplayInfoImage = false;
			}
			else if(Store.Status.Equals(StoreStatus.Open))
			{
				DisplayInfoImage = true;
			}

            // The command receives the store as its parameter and navigates only when
            // DisplayInfoImage is true.
            ViewStoreInfo= new Command<Store>( 
			     async obj =>
		    {
			    if (DisplayInfoImage)
			    {
				    await PushStoreInfoPage(obj);
			    }
		    }, args => !IsBusy);

            if (reservations == null || reservations.Count() == 0)
			{
				DisplayStoreClosedLabel = false;
			}
		}

        public void UpdateDisplayStoreClosedLabel()
        {
            // Reservations is the group itself and is never null, so only the empty check matters;
            // a non-empty group shows the label when the store is not open.
            if (Reservations == null || !Reservations.Any())
            {
                DisplayStoreClosedLabel = false;
            }
            else
            {
                DisplayStoreClosedLabel = !Store.IsOpen;
            }
        }
        
		public async Task PushStoreInfoPage(Store store)
		{
			// IsBusy disables ViewStoreInfo while the modal store info page is being pushed.
			IsBusy = true;	
            await Page?.Navigation.PushModalAsync(new MvvmNavigationPage(new Views.Stores.StoreInfoPage(store)));
			IsBusy = false;
		}
	}
}
