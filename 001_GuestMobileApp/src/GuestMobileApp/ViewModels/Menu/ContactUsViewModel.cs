/*
 * Backs a contact screen. It prefills the guest's name and email from stored preferences, shows
 * the selected store's open or closed state and phone, dials guest services or the store, and
 * sends a contact message through GuestService. The constructor loads the cached store and starts
 * a status fetch, then wires commands whose availability depends on IsBusy, so the dial and send
 * actions disable each other while one runs. A StoreUpdate message repeats the store load, and
 * CleanUp must be called to drop that subscription. Sending a message switches the view to a
 * thank-you state, HideThankYouCommand switches back, and each switch moves screen-reader focus to
 * a named element of ContentPage.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using GuestMobileApp.Manager;
using GuestMobileApp.Configuration;
using GuestMobileApp.Api;
using GuestMobileApp.Util;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using Xamarin.Essentials;

namespace GuestMobileApp.ViewModels.Menu
{
    public class ContactUsViewModel : BaseViewModel
    {
        /// <summary>
        /// Cached guest loaded by the constructor's background task; SendContactUsMessage passes it
        /// as it is, so it stays null until that task finishes.
        /// </summary>
        private Guest guest;

        private bool isBusy;

        private string firstName;

        private string lastName;

        private string email;

        private string message;

        private Store store;

        private bool storeClosed;

        private bool storeOpen;

        private string guestServicesNumber;

        private bool isThankYouVisible;

        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        private readonly StoreService storeService = Context.Resolve<StoreService>();

        private readonly GuestService guestService = Context.Resolve<GuestService>();

        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

        private readonly IAccessibility accessibility = Context.Resolve<IAccessibility>();

        /// <summary>
        /// Must be set by the page before the thank-you state changes, because ShowThankYou and
        /// HideThankYou look up named views in it.
        /// </summary>
        public Xamarin.Forms.ContentPage ContentPage { get; set; }

        public Command CallGuestServicesCommand { get; set; }
        public Command CallStoreCommand { get; set; }
        public Command SendContactUsMessageCommand { get; set; }
        public Command HideThankYouCommand { get; set; }

        public ContactUsViewModel()
        {
            SetStore();
            // The displayed number is the formatted form of the configured value, while
            // CallGuestServices dials the raw configured value.
            GuestServicesNumber = FormatPhoneUtil.FormatPhone(Context.Resolve<IConfiguration>().GuestServicesNumber);

            CallGuestServicesCommand = new Command(async () => await CallGuestServices(), () => !IsBusy);
            CallStoreCommand = new Command(async () => await CallStore(), () => !IsBusy);
            HideThankYouCommand = new Command(HideThankYou);

            SendContactUsMessageCommand = new Command(SendContactUsMessage, () => !IsBusy);

            MessagingCenter.Subscribe<object, System.Collections.Generic.Dictionary<string, object>>(this, MessageManager.StoreUpdate, (obj, dict) =>
            {
                SetStore();
            });

            // The prefill runs in a background task so construction does not wait on the
            // preference read. The fields stay empty until it completes, and a guest with no
            // Customer leaves them null.
            Task.Run(async () =>
            {
                guest = await preferenceManager.GetGuestAsync();
                FirstName = guest.Customer?.FirstName;
                LastName = guest.Customer?.LastName;
                Email = guest.Customer?.EmailAddress;
            });
        }

        public bool IsBusy
        {
            get { return isBusy; }
            // Unlike the other setters, this one raises the change and re-evaluates all three
            // command predicates on every assignment, even when the value is unchanged.
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
                SendContactUsMessageCommand.ChangeCanExecute();
                CallGuestServicesCommand.ChangeCanExecute();
                CallStoreCommand.ChangeCanExecute();
            }
        }

        public bool IsThankYouVisible
        {
            get { return isThankYouVisible; }
            set
            {
                SetProperty(ref isThankYouVisible, value);
            }
        }

        public string FirstName
        {
            get { return firstName; }
            set
            {
                firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get { return lastName; }
            set
            {
                lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                OnPropertyChanged("Email");
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        public Store Store
        {
            get { return store; }
            set {
                // StorePhoneNumber is computed from Store, so a change of store also announces
                // that property.
                if(SetProperty(ref store, value))
                {
                    OnPropertyChanged("StorePhoneNumber");
                }
            }
        }

        public bool StoreClosed
        {
            get { return storeClosed; }
            set
            {
                SetProperty(ref storeClosed, value);
            }
        }

        public bool StoreOpen
        {
            get { return storeOpen; }
            set
            {
                SetProperty(ref storeOpen, value);
            }
        }

        public string StorePhoneNumber => Util.FormatPhoneUtil.FormatPhone(Store.Phone);

        public string GuestServicesNumber
        {
            get { return guestServicesNumber; }
            set
            {
                SetProperty(ref guestServicesNumber, value);
            }
        }

        public async Task CallGuestServices()
        {
            IsBusy = true;

            try
            {
                PhoneDialer.Open(Context.Resolve<IConfiguration>().GuestServicesNumber);
            }
            catch(Exception)
            {
                // Do not crash if device is not able to open phone dialer
            }
       
            // Keeps the call commands disabled for 100 ms after the dialer opens, so a quick
            // second tap in that window does nothing.
            await Task.Delay(100);

            IsBusy = false;
        }

        public async Task CallStore()
        {
            IsBusy = true;

            try
            {
                PhoneDialer.Open(Store.Phone);
            }
            catch (Exception)
            {
                // Do not crash if device is not able to open phone dialer
            }
           
            await Task.Delay(100);

            IsBusy = false;
        }

        public async Task FetchStoreStatus()
        {
            ServiceResponse<Store> storeDetails = await storeService.Find(Store.StoreNumber);
            // Starts from the cached store's status and replaces it with the fetched one only when
            // the service returned data. For example, a cached Closed with a fetched Open ends
            // with StoreOpen true and StoreClosed false. Any status other than Open or Closed
            // leaves both flags as they were.
            string status = preferenceManager.GetStore().Status.ToString();

            if (storeDetails.Data != null)
            {
                status = storeDetails.Data?.Status.ToString();
            }

            if (status.Equals("Open"))
            {
                StoreOpen = true;
                StoreClosed = false;
            }
            else if (status.Equals("Closed"))
            {
                StoreClosed = true;
                StoreOpen = false;
            }
        }

        public void SendContactUsMessage()
        {
            IsBusy = true;

            // The call is not awaited. The first callback shows the thank-you state, the two null
            // slots supply no handler, and the last callback clears IsBusy, which re-enables the
            // commands.
            guestService.ContactUs(
                guest,
                FirstName,
                LastName,
                Email,
                Message,
                response => ShowThankYou(),
                null,
                null,
                response => IsBusy = false
            ).ForgetOrThrow();
        }

        private void ShowThankYou()
        {
            IsThankYouVisible = true;

            // Only the message is emptied so the next message starts blank; the name and email
            // fields keep their values.
            Message = "";
            accessibility.ScreenChanged(ContentPage.FindByName<View>("thankYouLabel"));
        }

        private void HideThankYou()
        {
            IsThankYouVisible = false;

            accessibility.ScreenChanged(ContentPage.FindByName<View>("contactFormInstructions"));
        }

        /// <summary>
        /// Called by the constructor and the StoreUpdate handler. The status fetch is not awaited,
        /// so StoreOpen and StoreClosed update later than Store.
        /// </summary>
        private void SetStore()
        {
            Store = preferenceManager.GetStore();

            FetchStoreStatus().ForgetOrThrow();
        }

        public override void CleanUp()
        {
            MessagingCenter.Unsubscribe<object, System.Collections.Generic.Dictionary<string, object>>(this, MessageManager.StoreUpdate);
        }
    }
}
