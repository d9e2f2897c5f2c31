/*
 * Sends the guest-api customer requests for a guest whose Customer is set, addressing most of them
 * by guest.Customer.Id under BaseUrl. Each method builds a request on the shared service, adds
 * guest and customer headers, and registers any success, failure and after callbacks through the
 * builder's OnMain methods. It then awaits ExecuteAsync and returns the response. SetPreference
 * and SetMultiplePreferences check for a missing customer first and throw ArgumentException.
 * GetEnabledPreferences is addressed by guest.Id instead, and SetEnabledPreferences sends no
 * request at all.
 */
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GuestMobileApp.Views.Loyalty;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace GuestMobileApp.Api
{
    /// <summary>
    /// This class represents connection to Customer API. Check OpenApi documentation for specific resource descriptions
    /// </summary>
    /// <remarks>
    /// It is expected that you will need to use the Customer Api if you are dealing with guests that
    /// have become a customer.
    /// </remarks>
    public class CustomerService : Client, IGuestService
    {
        public CustomerService(Service service, string baseUrl)
            : base(service, baseUrl)
        {
        }

        public async Task<ServiceResponse<Customer>> PatchCustomer(Guest guest, Dictionary<string, object> patch,
            Action<ServiceResponse<Customer>> success = null,
            Action<ServiceResponse<Customer>> failure = null,
            Action<ServiceResponse<Customer>> after = null)
        {
            // Sends the patch dictionary as the JSON body of a PATCH on the customer resource,
            // registering the after callback alongside success and failure.
            var response = await service.RequestJson<Customer>("PATCH", $"{BaseUrl}/guest-api/customers/{guest.Customer.Id}")
                .Content("application/json", patch)
                .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            return response;
        }

        public async Task<ServiceResponse<Resources<Preference>>> GetPreferences(Guest guest,
            string type = null, string category = null, 
            Action<ServiceResponse<Resources<Preference>>> success = null,
            Action<ServiceResponse<Resources<Preference>>> failure = null)
        {
            var response =
                await service.RequestJson<Resources<Preference>>("GET", $"{BaseUrl}/guest-api/customers/{guest.Customer.Id}/preferences")
                    .SetParam("projection", "preferences")
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(response =>
                    {
                        // Filtering happens only on the success path: the callback gets the
                        // response rebuilt by WithData with the data narrowed by type and
                        // category, while the method still returns the response ExecuteAsync
                        // produced.
                        var filteredResponse = response.Data.Filter(type, category);
                        success?.Invoke(response.WithData(filteredResponse));
                    })
                    .FailureOnMain(failure)
                    .ExecuteAsync();
            return response;
        }

        public async Task<ServiceResponse<Resources<PreferenceType>>> GetEnabledPreferences(Guest guest,
            Action<ServiceResponse<Resources<PreferenceType>>> success = null,
            Action<ServiceResponse<Resources<PreferenceType>>> failure = null)
        {
            // Reads enabled preference types from the guest resource, keyed by guest.Id rather
            // than the customer id, though customer headers are still added.
            var response =
                await service.RequestJson<Resources<PreferenceType>>("GET", BaseUrl + "/guest-api/guests/" + guest.Id + "/enabledPreferences")
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .ExecuteAsync();
            return response;
        }

        public async Task<ServiceResponse<byte[]>> SetEnabledPreferences(Guest guest, List<PreferenceType> enabledPreferences,
            Action<ServiceResponse<byte[]>> success = null,
            Action<ServiceResponse<byte[]>> failure = null)
        {
			// No request is sent: a task started with Task.Factory.StartNew builds a response with
			// status OK and empty byte arrays, and neither the preference list nor the callbacks
			// are touched.
			return await Task.Factory.StartNew(() =>
			{
				return new ServiceResponse<byte[]>(
					service,
					null,
					null,
                    new HttpResponseMessage(System.Net.HttpStatusCode.OK),
					new byte[0],
					new byte[0],
					null,
					null,
					null,
					null
				);
			});
		}

        public async Task<ServiceResponse<Resources<Preference>>> SetPreference(Guest guest, string preferenceTypeName, string preferenceValue, string projection = "preferences",
            Action<ServiceResponse<Resources<Preference>>> success = null,
            Action<ServiceResponse<Resources<Preference>>> failure = null)
        {
            // Wraps the single value in a one-item list so it takes the same path as the list
            // overload, including its missing-customer check.
            return await SetPreference(guest, preferenceTypeName, new List<string> { preferenceValue }, projection, success, failure);
        }

        public async Task<ServiceResponse<Resources<Preference>>> SetPreference(Guest guest, string preferenceTypeName, List<string> preferenceValues, string projection = "preferences",
            Action<ServiceResponse<Resources<Preference>>> success = null,
            Action<ServiceResponse<Resources<Preference>>> failure = null)
        {
            // Checked before anything is built, so a guest without a customer fails with
            // ArgumentException instead of reaching guest.Customer.Id.
            if (guest.Customer == null)
            {
                throw new ArgumentException("Customer must not be null.");
            }
            // Values go out as one comma-joined value parameter; for example name "diet" with
            // values ["vegan", "halal"] sends value=vegan,halal, and an empty list sends an empty
            // value.
            var builder = service.RequestJson<Resources<Preference>>("POST", $"{BaseUrl}/guest-api/customers/{guest.Customer.Id}/setPreference")
                    .SetParam("name", preferenceTypeName)
                    .SetParam("value", string.Join(",", preferenceValues))
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure);
            // A null projection leaves the parameter off entirely; by default "preferences" is
            // sent.
            if (projection != null)
            {
                builder.SetParam("projection", projection);
            }
            var response = await builder.ExecuteAsync();
            return response;
        }

        /// <summary>
        /// Set multiple preferences at once.
        /// </summary>
        public async Task<ServiceResponse<Resources<Preference>>> SetMultiplePreferences(Guest guest, KeyValues preferenceMap, string projection = null,
            Action<ServiceResponse<Resources<Preference>>> success = null,
            Action<ServiceResponse<Resources<Preference>>> failure = null,
            Action<ServiceResponse<Resources<Preference>>> after = null)
        {
            if (guest.Customer == null)
            {
                throw new ArgumentException("Customer must not be null.");
            }
            // The whole preferenceMap is handed to SetParams, so several preferences change in one
            // POST to setPreferences.
            var builder = service.RequestJson<Resources<Preference>>("POST", $"{BaseUrl}/guest-api/customers/{guest.Customer.Id}/setPreferences")
                    .SetParams(preferenceMap)
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after);
            // Unlike SetPreference, projection defaults to null here, so no projection parameter
            // is sent unless the caller supplies one.
            if (projection != null)
            {
                builder.SetParam("projection", projection);
            }
            var response = await builder.ExecuteAsync();
            return response;
        }
    }
}
