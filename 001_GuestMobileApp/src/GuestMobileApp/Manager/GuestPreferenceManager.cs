/*
 * Guest-side preference storage that sends enable and disable requests through GuestService. Only
 * on success does it store the server's returned list of enabled preference types locally, before
 * calling the caller's success callback. Failure and after callbacks go to the service unchanged,
 * so a failed request leaves local state as it was. The storage manager, service and both keys are
 * handed to the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Model;
using GuestMobileApp.Net;

namespace GuestMobileApp.Manager
{
    public class GuestPreferenceManager : AbstractPreferenceStorageManager<GuestService>
    {
        public GuestPreferenceManager(IStorageManager storageManager, GuestService guestService, string preferencesKey, string enabledPreferencesKey) : base(storageManager, guestService, preferencesKey, enabledPreferencesKey)
        {
        }

        public override async Task<ServiceResponse<Resources<PreferenceType>>> EnablePreferences(Guest guest, List<string> preferenceTypeNames, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null, Action<ServiceResponse<Resources<PreferenceType>>> after = null)
        {
            return await guestService.EnablePreferences(
                guest: guest,
                preferenceTypeNames: preferenceTypeNames,
                success: delegate (ServiceResponse<Resources<PreferenceType>> response)
                {
                    // Local state is updated first, so the caller's success callback already sees
                    // the server's list of enabled preferences.
                    SetEnabledPreferenceLocally(response.Data.Content);
                    success?.Invoke(response);
                },
                failure: failure,
                after: after
             );
        }

        public override async Task<ServiceResponse<Resources<PreferenceType>>> DisablePreferences(Guest guest, List<string> preferenceTypeNames, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null, Action<ServiceResponse<Resources<PreferenceType>>> after = null)
        {
            return await guestService.DisablePreferences(
                guest: guest,
                preferenceTypeNames: preferenceTypeNames,
                success: delegate (ServiceResponse<Resources<PreferenceType>> response)
                {
                    // Same order as in EnablePreferences: local copy first, then the caller's
                    // callback.
                    SetEnabledPreferenceLocally(response.Data.Content);
                    success?.Invoke(response);
                },
                failure: failure,
                after: after
            );
        }
    }

}
