/*
 * Drives the profile screen. It shows the guest's name, phone, email line, home store and size
 * preferences, and pushes the pages for store info, store locator, login, contact details,
 * notifications and size selection. Refresh is the central path: it reloads loyalty and sizes
 * together, reads the cached guest, fetches the server customer when logged in, writes changed
 * contact fields back to the cache, and then updates the labels on the main thread. Login, logout
 * and loyalty messages, the SizesClosed event and the constructor all feed into that path or part
 * of it, and CleanUp must be called to detach them. IsBusy gates the navigation commands and makes
 * Refresh return early.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using System;
using GuestMobileApp.ViewModels.ProductBrowse;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Api;
using GuestMobileApp.Views.Stores;
using GuestMobileApp.Model;
using GuestMobileApp.ViewModels.GuestProfile;
using GuestMobileApp.Views.GuestProfile;
using GuestMobileApp.Views.GuestProfile.StoreLocator;
using GuestMobileApp.Views.Home;
using GuestMobileApp.Net;
using System.Linq;

namespace GuestMobileApp.ViewModels.Profile
{
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from the page passed to the constructor and used for every push.
        /// </summary>
        private INavigation Navigation;

        public Command StoreInfoCommand { get; private set; }
        public Command SelectStoreCommand { get; private set; }
        public Command ViewLoginCommand { get; private set; }
        public Command ViewContactDetailCommand { get; private set; }
        public Command RefreshCommand { get; private set; }
        public Command LogoutCommand { get; private set; }
        public Command NotificationsCommand { get; private set; }

        private PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        private LoginService loginService = Context.Resolve<LoginService>();

        private bool isLoggedin;
        private bool isPullingToRefresh;
        private bool isBusy;
        private List<MySizeViewModel> mySizes;
        public LoyaltyViewModel Loyalty { get; private set; }

        /// <summary>
        /// Holds the size filters. MySizes is rebuilt from its Filters, and this view model listens
        /// to its SizesClosed event.
        /// </summary>
        private readonly SizeFiltersViewModel SizeNavigationViewModel = Context.Resolve<SizeFiltersViewModel>();

        private Page page;

        public ProfileViewModel(Page page)
        {
            this.page = page;
            Navigation = page.Navigation;

            StoreInfoCommand = new Command(async () => await PushStoreInfoPage(),() => !IsBusy);
            SelectStoreCommand = new Command(async () => await PushStoreLocator(),() => !IsBusy);
            ViewLoginCommand = new Command(async () => await PushLoginScreen(), () => !IsBusy);
            ViewContactDetailCommand = new Command(async () => await PushContactDetails(),() => !IsBusy);
            RefreshCommand = new Command(async () => await PullToRefresh());
            LogoutCommand = new Command(async () => await Logout(),() => !IsBusy);
            NotificationsCommand = new Command(async () => await ViewNotificationPage(), () => !IsBusy);

            Loyalty = new LoyaltyViewModel(page);

            // Shows the cached store's mall name right away, before the first Refresh finishes.
            GuestStore = preferenceManager.GetStore().MallName;

            // After a login the loyalty panel is hidden before the full refresh runs.
            MessagingCenter.Subscribe<object,Dictionary<string,object>> (this, MessageManager.LoginNotification, async (sender, args)=>
                {  
                    await RefreshOnLogin();
                });

            MessagingCenter.Subscribe<object,Dictionary<string,object>> (this, MessageManager.LogoutNotification, async (sender, args)=>
                {
                    // refresh only if the Logout notification is from someother view model. This condition is used to avoid multiple calls for refresh.
                    if(sender == this)
                    {
                        return;
                    }
                    await Refresh();
                });

            // The loyalty payload is not used; only the phone is re-read from the cached guest.
            MessagingCenter.Subscribe<object,LoyaltyResponse> (this, MessageManager.RefreshLoyalty, async (sender, loyalty)=> {
                await RefreshGuestPhone();
            });

            SizeNavigationViewModel.SizesClosed += OnSizesClosed;

            // The initial load starts without being awaited, so the constructor returns before any
            // data arrives.
            Refresh().ForgetOrThrow();
        }

        public override void CleanUp()
        {
            base.CleanUp();

            // Removes each subscription made in the constructor. Without CleanUp this instance
            // stays registered with MessagingCenter and the size view model.
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.LoginNotification);
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.LogoutNotification);
            MessagingCenter.Unsubscribe<object, LoyaltyResponse>(this, MessageManager.RefreshLoyalty);

            SizeNavigationViewModel.SizesClosed -= OnSizesClosed;
        }

        private async Task RefreshGuestPhone()
        {
            var guest = await preferenceManager.GetGuestAsync();
            GuestPhone = guest.Customer?.Phone;
        }

        private async Task PushStoreInfoPage()
        {
            // IsBusy brackets the push, so every gated command stays disabled until navigation
            // completes. The other push methods follow the same pattern.
            IsBusy = true;

            await Navigation.PushModalAsync(new MvvmNavigationPage(new StoreInfoPage(null)));

            IsBusy = false;
        }

        private async Task OpenOptionsView(PreferenceTypeViewModel selectedFilter)
        {
            SizeNavigationViewModel.SelectedProductFilter = selectedFilter;
            // Selections are refreshed without being awaited, so the size page may open before
            // they finish loading.
            SizeNavigationViewModel.RefreshSelections().ForgetOrThrow();

            // The size page is pushed only when no modal is already shown. IsBusy is cleared in
            // both cases.
            if (App.GetModalCount() < 1)
            {
                await Navigation?.PushModalAsync(new MvvmNavigationPage(new SizeSelectionPage(SizeNavigationViewModel, "Save")));
            }
            IsBusy = false;
        }

        private async Task PushLoginScreen()
        {
            IsBusy = true;

            await LoginPage.PushLoginPage(Navigation);

            IsBusy = false;
        }

        private async Task PushStoreLocator()
        {
            IsBusy = true;

            await Navigation.PushModalAsync(new StoreLocatorTabbedPage());

            IsBusy = false;
        }

        private async Task PushContactDetails()
        {
            IsBusy = true;

            if(Device.RuntimePlatform.Equals("Android"))
            {
                // Required for correctly assigning the correct value to the back button on Android
                AutomationProperties.SetName(page, "Back");
            }

            await Navigation.PushAsync(new ContactDetailPage());

            IsBusy = false;
        }

        public bool IsLoggedIn
        {
            get { return isLoggedin; }
            set
            {
                SetProperty(ref isLoggedin, value);
            }
        }

        public bool IsPullingToRefresh
        {
            get { return isPullingToRefresh; }
            set
            {
                SetProperty(ref isPullingToRefresh, value);
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Only a real change refreshes the commands. RefreshCommand was built without a
                // predicate, so it stays executable, and PullToRefresh handles the busy case
                // itself.
                if(SetProperty(ref isBusy, value))
                {
                    StoreInfoCommand.ChangeCanExecute();
                    SelectStoreCommand.ChangeCanExecute();
                    ViewLoginCommand.ChangeCanExecute();
                    ViewContactDetailCommand.ChangeCanExecute();
                    RefreshCommand.ChangeCanExecute();
                    LogoutCommand.ChangeCanExecute();
                    NotificationsCommand.ChangeCanExecute();
                }
            }
        }

        public List<MySizeViewModel> MySizes
        {
            get { return mySizes; }
            set
            {
                SetProperty(ref mySizes, value);
            }
        }

        private string guestName;
        public string GuestName
        {
            get { return guestName; }
            set
            {
                SetProperty(ref guestName, value);
            }
        }

        private string guestPhone;
        public string GuestPhone
        {
            get { return guestPhone; }
            set
            {
                SetProperty(ref guestPhone, value);
            }
        }

        string guestEmail;
        public string GuestEmail
        {
            get { return guestEmail; }
            set
            {
                SetProperty(ref guestEmail, value);
            }
        }

        string guestStore;
        public string GuestStore
        {
            get { return guestStore; }
            set
            {
                SetProperty(ref guestStore, value);
            }
        }

        public async Task PullToRefresh()
        {
            // The indicator is raised first and lowered after either branch, so it covers either a
            // full refresh or, when busy, the short wait.
            IsPullingToRefresh = true;
            if (IsBusy)
            {
                // Guarantee that the pull to refresh indicator only shows for 200 milliseconds.
                await Task.Delay(200);
            }
            else
            {
                await Refresh();
            }

            IsPullingToRefresh = false;
        }

        private async Task RefreshOnLogin()
        {
            Loyalty.IsVisible = false;

            await Refresh();
        }

        public async Task Refresh()
        {
            // A busy view model skips the refresh entirely, including the one Logout runs, which
            // is why Logout clears IsBusy first.
            if(IsBusy) { return; }
            try
            {
                // IsBusy is changed on the main thread because its setter raises property and
                // command updates bound to the UI. The finally block clears it even when a step
                // throws.
                Device.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = true;
                    }
                );

                // Loyalty and sizes reload concurrently, and both must finish before the guest is
                // read.
                await Task.WhenAll(Loyalty.RefreshLoyalty(), RefreshSizes());
                var guest = await preferenceManager.GetGuestAsync();

                IsLoggedIn = guest.IsLoggedIn();

                // Only a logged-in guest fetches the server customer. A failed response keeps the
                // cached details, and the labels are still refreshed below from the cached guest;
                // on success CheckForUpdatedContactDetails refreshes them as well.
                if(guest.IsLoggedIn())
                {
                    var response = await loginService.GetCustomer(guest);

                    if (response.IsSuccess)
                    {
                        await CheckForUpdatedContactDetails(guest, response.Data);
                    }
                }

                RefreshLabels(guest);
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;
                    }
                );
            }
        }

        private void OnSizesClosed(object sender, EventArgs e)
        {
            ConfigureMySizes();
        }

        public async Task RefreshSizes()
        {
            await SizeNavigationViewModel.RefreshSelections();
            ConfigureMySizes();
        }

        private void ConfigureMySizes()
        {
            // A null Filters list sets MySizes to null, not to an empty list.
            if(SizeNavigationViewModel.Filters == null)
            {
                MySizes = null;
                return;
            }

            // Each filter becomes one MySizeViewModel, which is given the navigation and this view
            // model.
            MySizes = SizeNavigationViewModel.Filters.Select(p => new MySizeViewModel(Navigation, this, p)).ToList();
        }

        public async Task CheckForUpdatedContactDetails(Guest guest, Customer customer)
        {
            // The account phone number is stored in cached customer, while Loyalty Birth Date is stored in cached guest
            // This method checks for updated account info and updates guest as necessary
            if (customer != null && guest.Customer != null)
            {
                // Only first name, last name and phone are compared. For example, a cached phone
                // that differs from the server's causes all three fields to be copied and the
                // guest to be saved, while equal values skip the write. The labels are refreshed
                // either way, even when either side is null.
                if (guest.Customer.FirstName != customer.FirstName || guest.Customer.LastName != customer.LastName
                    || guest.Customer.Phone != customer.Phone)
                {
                    guest.Customer.FirstName = customer.FirstName;
                    guest.Customer.LastName = customer.LastName;
                    guest.Customer.Phone = customer.Phone;
                    
                    await preferenceManager.SetGuestAsync(guest);
                }
            }
            RefreshLabels(guest);
        }

        public void RefreshLabels(Guest guest)
        {
            // Runs on the main thread because it sets bound properties. Here a guest counts as
            // logged in when Customer is not null, and that choice drives the name, phone and
            // email strings.
            Device.BeginInvokeOnMainThread(() =>
                {
                    // If Logged In            
                    if (guest.Customer != null)
                    {
                        GuestName = guest.Customer.FirstName + " " + guest.Customer.LastName;
                        GuestPhone = guest.Customer.Phone;
                        GuestEmail = "Logged in as " + guest.Customer.EmailAddress;

                    }
                    // If Not Logged In
                    else
                    {
                        GuestName = "";
                        GuestPhone = "";
                        GuestEmail = "Log in with your shop.example account.";
                    }

                    // The store name and the size list are refreshed on every label update,
                    // whether or not the guest is logged in.
                    GuestStore = preferenceManager.GetStore().MallName;
                    ConfigureMySizes();
                }
            );
        }

        private async Task ViewNotificationPage()
        {
            IsBusy = true;

            await Navigation.PushAsync(new NotificationsPage());

            IsBusy = false;
        }

        private async Task Logout()
        {
            IsBusy = true;

            // This instance is handed to Logout, and the LogoutNotification handler ignores
            // messages whose sender is this instance, so this method does its own refresh. IsBusy
            // is cleared first because Refresh returns at once while busy.
            await preferenceManager.Logout(this);

            IsBusy = false;

            await Refresh();
        }
    }
}
