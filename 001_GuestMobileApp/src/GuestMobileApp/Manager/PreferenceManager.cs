/*
 * Keeps the device's guest session. The guest object lives in secure storage under "guest" and the
 * chosen store in ordinary storage under "store", and API calls through GuestService, LoginService
 * and CustomerService keep that local copy in step with the server. CreateGuest makes a guest with
 * a locally generated secret token, Login replaces the stored guest with the server's logged-in
 * one, and Logout clears its customer. Store and contact changes are patched on the server first
 * and written locally only in the success callback. Guest reads and writes catch and log every
 * exception, so failures surface as null or as nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Api.Exceptions;
using GuestMobileApp.Configuration;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels;
using GuestMobileApp.ViewModels.ProductBrowse;
using Microsoft.AppCenter;
using Xamarin.Forms;

namespace GuestMobileApp.Manager
{
    public class PreferenceManager
    {
        private readonly GuestService guestService;
        private readonly CustomerService customerService;
        private readonly GuestPreferenceManager guestPreferenceManager;
        private readonly CustomerPreferenceManager customerPreferenceManager;
        private readonly IEncryptionUtil encryptionUtil;
        private readonly IStorageManager storageManager;
        private readonly LoginService loginService;
        private readonly IDateUtil dateUtil;

        public PreferenceManager(GuestService guestService, GuestPreferenceManager guestPreferenceManager, CustomerPreferenceManager customerPreferenceManager, IEncryptionUtil encryptionUtil,
            IStorageManager storageManager, LoginService loginService, CustomerService customerService,
            IDateUtil dateUtil)
        {
            this.guestService = guestService;
            this.guestPreferenceManager = guestPreferenceManager;
            this.customerPreferenceManager = customerPreferenceManager;
            this.encryptionUtil = encryptionUtil;
            this.storageManager = storageManager;
            this.loginService = loginService;
            this.customerService = customerService;
            this.dateUtil = dateUtil;
        }

        /// <summary>
        /// Any storage exception is logged and turned into null, so callers cannot tell a failed
        /// read from a null result.
        /// </summary>
        [Obsolete("GetGuest is obsolete. It can cause lag when running on the main thread on Android devices. Use GetGuestAsync instead.")]
        public Guest GetGuest()
        {
            try
            {
                return storageManager.SecureObject<Guest>("guest");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("PreferenceManager.GetGuest", ex);
            }

            return null;
        }

        /// <summary>
        /// Same null-on-error rule as GetGuest; Login relies on a null result to reject sign-in
        /// before any network call.
        /// </summary>
        public async Task<Guest> GetGuestAsync()
        {
            try
            {
                return await storageManager.SecureObjectAsync<Guest>("guest");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("PreferenceManager.GetGuest", ex);
            }

            return null;
        }

        [Obsolete("SetGuest is obsolete. Use SetGuestAsync instead.")]
        public void SetGuest(Guest guest)
        {
            try
            {
                storageManager.SetSecureObject(guest, "guest");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("PreferenceManager.SetGuest", ex);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so the caller's await completes even when nothing was
        /// saved.
        /// </summary>
        public async Task SetGuestAsync(Guest guest)
        {
            try
            {
                await storageManager.SetSecureObjectAsync(guest, "guest");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("PreferenceManager.SetGuest", ex);
            }
        }

        public async Task<ServiceResponse<Guest>> CreateGuest(Action<ServiceResponse<Guest>> success = null, Action<ServiceResponse<Guest>> failure = null)
        {
            // The token is made here and sent to the server, then copied onto the returned guest
            // before it is saved.
            string secretToken = encryptionUtil.SecureRandomString(20);
            return await guestService.CreateGuest(secretToken, delegate (ServiceResponse<Guest> response)
            {
                Guest guest = response.Data;
                guest.SecretToken = secretToken;

                // Wait blocks the callback until the guest is saved, so preferences are stored and
                // success is called only afterwards.
                Task.Run(() => SetGuestAsync(guest)).Wait();
                guestPreferenceManager.SetPreferencesLocally(guest.Preferences);
                guestPreferenceManager.SetEnabledPreferenceLocally(guest.EnabledPreferences);

                // App Center reports from here on are tagged with the new guest's id.
                AppCenter.SetUserId(response.Data.Id);

                success?.Invoke(response);
            }, failure);
        }

        /// <summary>
        /// Only the "guest" entry is removed; the "store" entry and anything else stay.
        /// </summary>
        public void DeleteGuest()
        {
            try
            {
                storageManager.RemoveSecureObject("guest");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("PreferenceManager.DeleteGuest", ex);
            }
        }

        public async Task<Guest> Login(string username, string password, Event? loginEvent = null)
        {
            Guest oldGuest = await GetGuestAsync();

            if (oldGuest == null)
            {
                throw new LoginFailedException("No guest could be found.");
            }

            try
            {
                ServiceResponse<Guest> response = await loginService.Login(
                    guest: oldGuest,
                    username: username,
                    password: password
                ).Failure((r) =>
                {
                    // Inside the failure handler, 403 and 404 are taken as wrong credentials and
                    // raise LoginFailedException; no response at all or any other status goes to
                    // the default error handling.
                    HttpStatusCode? status = r.OriginalResponse?.StatusCode;
                    if (status == null)
                    {
                        r.DefaultErrorHandling();
                    }
                    else if (status.Equals(HttpStatusCode.Forbidden) || status.Equals(HttpStatusCode.NotFound))
                    {
                        throw new LoginFailedException("Invalid login. Please try again.");
                    }
                    else
                    {
                        r.DefaultErrorHandling();
                    }
                }).ExecuteAsync();

                // Validation errors raise an empty message; any other failure raises the
                // connectivity message.
                if (response.HasValidationErrors)
                {
                    throw new LoginFailedException("");
                }
                else if (response.IsFailure)
                {
                    throw new LoginFailedException("Unable to log in at this time. Check your Internet connection or try again later.");
                }

                Guest newGuest = response.Data;
                newGuest.SecretToken = oldGuest.SecretToken; //Hack until the API is updated to return the Secret Token in the guest Object

                Customer customer = newGuest.Customer;
                if (customer != null)
                {
                    customer.Password = password; //Hack until the API is updated to return the customer password

                    // Customer preferences are stored before the shared SizeFiltersViewModel
                    // singleton is told to update its selected filters.
                    if (customer.preferences != null)
                    {
                        customerPreferenceManager.SetPreferencesLocally(customer.preferences);
                        Context.Resolve<SizeFiltersViewModel>().UpdateSelectedFilters();
                    }
                }

                // The new guest is saved before the login notification goes out; the notification
                // also carries it under "guest".
                await SetGuestAsync(newGuest);

                Context.Resolve<MessageManager>().SendLoginNotification(this, new Dictionary<string, object>() { { "guest", newGuest } });
                AnalyticsConnect.LogEvent(Event.Account_LoggedIn);

                if (loginEvent != null)
                {
                    AnalyticsConnect.LogEvent((Event)loginEvent);
                }

                return newGuest;
            }
            catch (LoginFailedException ex)
            {
                throw ex;
            }
        }

        public async Task<ServiceResponse<Byte[]>> Logout(object sender = null)
        {
            Guest guest = await GetGuestAsync();

            // Immediately log the user out on the API
            ServiceResponse<Byte[]> response = await loginService.Logout(guest).ExecuteAsync();

            // When the API logout fails nothing local changes, so the device stays logged in and
            // the failed response is returned.
            if (response.IsFailure)
            {
                return response;
            }

            // Only the customer is cleared: the guest and its secret token stay, so the device
            // keeps the same guest.
            guest.Customer = null;
            await SetGuestAsync(guest);

            // My Sizes is switched off and local size preferences deleted before listeners hear of
            // the logout.
            await SettingsManager.MySizesEnabled.Set(false);

            Context.Resolve<SizeFiltersViewModel>().DeleteLocalPreferences();
            Context.Resolve<MessageManager>().SendLogoutNotification(sender);
            AnalyticsConnect.LogEvent(Event.Account_LoggedOut);

            return response;
        }


        public async Task<ServiceResponse<Guest>> SetStore(Store store, Action<ServiceResponse<Guest>> success = null, Action<ServiceResponse<Guest>> failure = null)
        {
            Guest guest = await GetGuestAsync();
            // The store number is set on the in-memory guest before the request, and that guest is
            // saved only if the patch succeeds.
            guest.Store = store.StoreNumber;

            return await guestService.PatchGuest(
                guest: guest,
                patch: new Dictionary<string, object>() { { "store", store.StoreNumber } },
                success: async delegate (ServiceResponse<Guest> response)
                {
                    // This callback is an async delegate, so whoever calls it gets control back at
                    // its first unfinished await; the saves and success may complete after
                    // PatchGuest returns.
                    await SetGuestAsync(guest);
                    storageManager.SetObject(store, "store");

                    AnalyticsConnect.LogEvent(Event.Store_ChangedStore, guest.Store.ToString());

                    success?.Invoke(response);
                },
                failure: failure
            );
        }

        /// <summary>
        /// Returns the Store last written under "store", which SetStore does after a successful
        /// patch.
        /// </summary>
        public Store GetStore()
        {
            return storageManager.ObjectForKey<Store>("store");
        }


        /// <summary>
        /// Patches first name, last name and phone, and on success copies those three values from
        /// the server's customer onto the stored guest's customer.
        /// </summary>
        public async Task<ServiceResponse<Customer>> UpdateCustomerContactDetails(Guest guest, string firstName, string lastName,
            string phone, Action<ServiceResponse<Customer>> success = null, Action<ServiceResponse<Customer>> failure = null,
            Action<ServiceResponse<Customer>> after = null)
        {
            return await customerService.PatchCustomer(
                guest: guest,
                patch: new Dictionary<string, object>() { { "firstName", firstName }, { "lastName", lastName }, { "phone", phone } },
                success: delegate (ServiceResponse<Customer> response)
                {
                    // The callback blocks on the stored guest with Task.Run and Result, then on
                    // the save with Wait, before the caller hears of success.
                    Guest oldGuest = Task.Run(() => GetGuestAsync()).Result;
                    if (oldGuest != null)
                    {
                        if (oldGuest.Customer != null)
                        {
                            Customer customer = oldGuest.Customer;
                            customer.FirstName = response.Data.FirstName;
                            customer.LastName = response.Data.LastName;
                            customer.Phone = response.Data.Phone;

                            Task.Run(() => SetGuestAsync(oldGuest)).Wait();

                            // success is called only when a stored guest with a customer exists;
                            // otherwise the server change is not stored locally and the callback
                            // never fires.
                            success?.Invoke(response);
                        }
                    }
                },
                failure: failure,
                after: after
            );
        }

        public async Task UpdateLastLoginAndUnseenNotifications()
        {
            Guest guest = await GetGuestAsync();
            if (guest != null)
            {
                // The cached store wins; with none cached, the guest's own store number is sent
                // back unchanged.
                int? store = GetStore()?.StoreNumber;

                // zzz in the lastLogin format writes the UTC offset as sign, hours and minutes,
                // such as -05:00, and unseenNotifications is reset to 0.
                await guestService.PatchGuest(guest: guest,
                    patch: new Dictionary<string, object>()
                    {
                        { "lastLogin", dateUtil.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz") },
                        {"unseenNotifications", 0},
                        { "store", store ?? guest.Store }
                    },
                    success: null,
                    failure: delegate (ServiceResponse<Guest> response) // This call can fail due to DELETE requests colliding
                    {
                        // The failure is only logged, so the awaiting caller never sees an error;
                        // success is null, so nothing local changes on success either.
                        EventLogger.LogEvent("Gracefully handled lastLogin update failure");
                    });
            }
        }
    }
}
