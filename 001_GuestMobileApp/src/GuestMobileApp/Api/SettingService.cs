using System;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using System.Threading.Tasks;

namespace GuestMobileApp.Api
{
    /// <summary>
    /// Requests to the guest-api settings endpoints, sent with both guest and customer headers.
    /// </summary>
    public class SettingService : Client
    {
        public SettingService(Service service, string baseUrl) : base(service, baseUrl)
        {
        }

        /// <summary>
        /// Returns the setting with the given name for the guest
        /// </summary>
        /// <param name="guest">The guest for which to fetch the setting.</param>
        /// <param name="name">The name of the setting to fetch</param>
        /// <param name="success">Sets the callback to invoke if the request is successful</param>
        /// <param name="failure">Sets the callback to invoke if the request fails</param>
        /// <returns>A Task to await the request.</returns>
        public async Task<ServiceResponse<Setting>> FindSetting(Guest guest, string name,
            Action<ServiceResponse<Setting>> success = null,
            Action<ServiceResponse<Setting>> failure = null)
        {
            // The guest id goes as a query parameter, not in the path, and is combined with the
            // setting name to find one setting.
            return await service.RequestJson<Setting>("GET", BaseUrl + "/guest-api/settings/search/findByGuestIdAndName")
                .SetParam("guestId", guest.Id)
                .SetParam("name", name)
                .AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
        }

        /// <summary>
        /// Sets the given setting on the guest with the specified value
        /// </summary>
        /// <param name="guest">The guest for which to set the setting</param>
        /// <param name="name">The name of the setting to set</param>
        /// <param name="value">The value of the setting to set</param>
        /// <param name="success">Sets the callback to invoke if the request is successful</param>
        /// <param name="failure">Sets the callback to invoke if the request fails</param>
        /// <returns>A Task to await the request.</returns>
        public async Task<ServiceResponse<Setting>> SetSetting(Guest guest, string name, string value,
            Action<ServiceResponse<Setting>> success = null,
            Action<ServiceResponse<Setting>> failure = null)
        {
            // The guest id is concatenated into the path, so guest must not be null. The name and
            // value go as request parameters rather than a JSON body, even though the response is
            // read as JSON.
            return await service.RequestJson<Setting>("POST", BaseUrl + "/guest-api/guests/" + guest.Id + "/setSetting")
                .SetParam("name", name)
                .SetParam("value", value)
                .AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
        }

    }
}
