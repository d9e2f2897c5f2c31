/*
 * Calls the guest-scoped guest-api endpoints, addressing them by guest.Id under BaseUrl: creating
 * a guest, sending contact and feedback messages, and reading, setting, enabling and disabling
 * preferences. Every method builds a request on the shared service and chains headers, body or
 * parameters. It then registers callbacks through the builder's OnMain methods and returns the
 * awaited ExecuteAsync result. JSON-typed calls go through RequestJson, while ContactUs, Feedback
 * and SetEnabledPreferences use Request and get a byte array response. CreateGuest is the one call
 * made before a guest id exists, and it, ContactUs and Feedback add no guest headers.
 */
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GuestMobileApp.Api
{
	public class GuestService : Client, IGuestService
	{
		public GuestService(Service service, string baseUrl) : base(service, baseUrl)
		{
		}

		public async Task<ServiceResponse<Guest>> CreateGuest(string secretToken, Action<ServiceResponse<Guest>> success = null, Action<ServiceResponse<Guest>> failure = null)
		{
            // The current time is resolved from the IDateUtil in Configuration.Context rather than
            // read from DateTime directly; the zzz specifier writes the local offset, such as
            // +02:00, after the seconds.
            var timestamp = Configuration.Context.Resolve<IDateUtil>().Now;
            // Posts the secret token and lastLogin as JSON, asks for the fullGuest projection,
            // accepts HAL or plain JSON, and marks the request as not cancellable.
            var response = 
                await service.RequestJson<Guest>("POST", BaseUrl + "/guest-api/guests")
                    .SetParam("projection", "fullGuest")
                    .SetHeader("Accept", "application/hal+json", "application/json")
                    .Content("application/json", new Dictionary<string, object>
                    {
                        { "secretToken", secretToken },
                        { "lastLogin", timestamp.ToString("yyyy-MM-dd'T'HH:mm:sszzz") }
                    })
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .IsCancellable(false)
                    .ExecuteAsync();
			return response;
		}


        /// <summary>
        ///     Send a contact message for the given guest.
        /// </summary>
        public async Task<ServiceResponse<byte[]>> ContactUs(
            Guest guest, string firstName, string lastName, string email, string message, 
            Action<ServiceResponse<byte[]>> success = null,
            Action<ServiceResponse<byte[]>> failure = null,
            Action<ServiceResponse<byte[]>> validationFailure = null,
            Action<ServiceResponse<byte[]>> after = null)
        {
            // The body mixes the form fields with guest.Id, guest.Store and AppInfo.BuildString,
            // the app build number from Xamarin.Essentials.
            var body = new Dictionary<string, object>
            {
                { "firstName", firstName },
                { "lastName", lastName },
                { "emailAddress", email },
                { "message", message },
                { "guestId", guest.Id },
                { "storeNumber", guest.Store },
                { "appVersion", AppInfo.BuildString }
            };
            // Request rather than RequestJson is used, so the response data is the raw body bytes;
            // validation failures get their own callback separate from other failures.
            var response = await service
                .Request("POST", BaseUrl + "/guest-api/contactus")
                .Content("application/json", body)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ValidationFailureOnMain(validationFailure)
                .AfterOnMain(after)
                .ExecuteAsync();
            return response;
        }

        public async Task<ServiceResponse<byte[]>> Feedback(
            string email, string message, string guestId, int store,
            Action<ServiceResponse<byte[]>> success = null, 
            Action<ServiceResponse<byte[]>> failure = null, 
            Action<ServiceResponse<byte[]>> validationFailure = null)
        {
            // Same shape as ContactUs but takes the guest id and store number as plain arguments,
            // and the message goes in the feedback field.
            var response =
                await service.Request("POST", BaseUrl + "/guest-api/feedback")
                    .Content("application/json", new Dictionary<string, object>
                    {
                        { "emailAddress", email },
                        { "feedback", message },
                        { "guestId", guestId },
                        { "storeNumber", store },
                        { "appVersion", AppInfo.BuildString }
                    })
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .ValidationFailureOnMain(validationFailure)
                    .ExecuteAsync();
            return response;
        }

        public async Task<ServiceResponse<Resources<Preference>>> GetPreferences(Guest guest,
			string type = null, string category = null,
			Action<ServiceResponse<Resources<Preference>>> success = null,
			Action<ServiceResponse<Resources<Preference>>> failure = null)
		{
			// Only guest headers are added here, unlike the other guest preference calls, which
			// also add customer headers.
			var response =
				await service.RequestJson<Resources<Preference>>("GET", BaseUrl + "/guest-api/guests/" + guest.Id + "/preferences")
					.SetParam("projection", "preferences")
					.AddGuestHeaders(guest)
                    .SuccessOnMain(response =>
                    {
						// As in the customer variant, only the success callback sees the data
						// narrowed by type and category through WithData; the returned response is
						// the one ExecuteAsync produced.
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
			var body = new Dictionary<string, object>();
			// Each preference type is sent as a resource link built from its name, so a type named
			// diet becomes {BaseUrl}/guest-api/preferenceTypes/diet. An empty list sends an empty
			// array, and a null list throws ArgumentNullException from Select before any request.
			body["enabledPreferences"] = enabledPreferences.Select(preferenceType => BaseUrl + "/guest-api/preferenceTypes/" + preferenceType.Name).ToList();
			// The links are PATCHed onto the guest resource itself rather than posted to an action
			// endpoint.
			var response = await service.Request("PATCH", BaseUrl + "/guest-api/guests/" + guest.Id)
				.Content("application/json", body)
				.AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
			return response;
		}

		public async Task<ServiceResponse<Resources<Preference>>> SetPreference(Guest guest, string preferenceTypeName, string preferenceValue, string projection = "preferences",
			Action<ServiceResponse<Resources<Preference>>> success = null,
			Action<ServiceResponse<Resources<Preference>>> failure = null)
		{
            // This overload sends the value as given; unlike the customer variant it does no
            // missing-customer check and does not delegate to the list overload.
            var builder = service.RequestJson<Resources<Preference>>("POST", BaseUrl + "/guest-api/guests/" + guest.Id + "/setPreference")
                    .SetParam("name", preferenceTypeName)
                    .SetParam("value", preferenceValue)
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure);
            if (projection != null)
            {
                builder.SetParam("projection", projection);
            }
            var response = await builder.ExecuteAsync();
			return response;
		}

		public async Task<ServiceResponse<Resources<Preference>>> SetPreference(Guest guest, string preferenceTypeName, List<string> preferenceValues, string projection = "preferences",
			Action<ServiceResponse<Resources<Preference>>> success = null,
			Action<ServiceResponse<Resources<Preference>>> failure = null)
		{
            // Multiple values are comma-joined into one value parameter, so ["a", "b"] is sent as
            // a,b.
            var builder = service.RequestJson<Resources<Preference>>("POST", BaseUrl + "/guest-api/guests/" + guest.Id + "/setPreference")
                    .SetParam("name", preferenceTypeName)
                    .SetParam("value", string.Join(",", preferenceValues))
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure);
            // A null projection leaves the parameter off; by default "preferences" is requested.
            if (projection != null)
            {
                builder.SetParam("projection", projection);
            }
            var response = await builder.ExecuteAsync();
			return response;
		}

		public async Task<ServiceResponse<Resources<PreferenceType>>> EnablePreferences(Guest guest, List<string> preferenceTypeNames, 
			Action<ServiceResponse<Resources<PreferenceType>>> success = null,
			Action<ServiceResponse<Resources<PreferenceType>>> failure = null,
			Action<ServiceResponse<Resources<PreferenceType>>> after = null)
		{
            // The whole name list is passed to one name parameter and the inlineValues projection
            // is requested, so a single POST enables several preference types.
            var response = await service.RequestJson<Resources<PreferenceType>>("POST", BaseUrl + "/guest-api/guests/" + guest.Id + "/enablePreferences")
                    .SetParam("name", preferenceTypeNames)
                    .SetParam("projection", "inlineValues")
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
			return response;
		}

		public async Task<ServiceResponse<Resources<PreferenceType>>> DisablePreferences(Guest guest, List<string> preferenceTypeNames, 
			Action<ServiceResponse<Resources<PreferenceType>>> success = null,
			Action<ServiceResponse<Resources<PreferenceType>>> failure = null,
			Action<ServiceResponse<Resources<PreferenceType>>> after = null)
		{
			// Mirrors EnablePreferences against disablePreferences, passing the names as an array.
			var response = await service.RequestJson<Resources<PreferenceType>>("POST", BaseUrl + "/guest-api/guests/" + guest.Id + "/disablePreferences")
				.SetParam("name", preferenceTypeNames.ToArray())
				.SetParam("projection", "inlineValues")
				.AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .AfterOnMain(after)
                .ExecuteAsync();
			return response;
		}

		public async Task<ServiceResponse<Guest>> PatchGuest(Guest guest, Dictionary<string, object> patch,
			Action<ServiceResponse<Guest>> success = null,
			Action<ServiceResponse<Guest>> failure = null)
		{
			// The patch dictionary becomes the JSON body of a PATCH on the guest resource, sent
			// with guest and customer headers.
			var response = await service.RequestJson<Guest>("PATCH", BaseUrl + "/guest-api/guests/" + guest.Id)
				.Content("application/json", patch)
				.AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
			return response;
		}
    }
}
