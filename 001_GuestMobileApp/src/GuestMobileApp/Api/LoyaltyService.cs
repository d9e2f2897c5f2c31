/*
 * Calls the loyalty endpoints: the loyalty info snippet, fetched without guest headers, and
 * enrollment, unenrollment and status for a guest's customer. Enroll adds its own error handling,
 * showing an alert when the service is unavailable and a phone entry popup when validation reports
 * a missing phone, and it logs analytics events. Customer calls return null when the guest has no
 * customer. GetLoyaltyResponse turns default error handling off, so its caller inspects failures
 * itself.
 */
using GuestMobileApp.Util;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Views.Loyalty;
using System.Collections.Generic;
using System.Linq;

namespace GuestMobileApp.Api
{
    /// <summary>
    /// This class represents connection to Loyalty API. Check OpenApi documentation for specific resource descriptions
    /// </summary>
	public class LoyaltyService : Client
	{
        /// <summary>
        /// Shows the fullscreen phone entry popup when enrollment reports that a phone is required.
        /// </summary>
        private readonly IPopupUtil popupUtil;
        /// <summary>
        /// Shows the plain alert when enrollment gets 503 Service Unavailable.
        /// </summary>
        private readonly IAlertUtil alertUtil;
		public LoyaltyService(Service service, string baseUrl, IPopupUtil popupUtil, IAlertUtil alertUtil) : base(service, baseUrl)
		{
            this.popupUtil = popupUtil;
            this.alertUtil = alertUtil;
		}

		/// <summary>
		/// Sends no guest or customer headers and registers no callbacks; the caller reads the
		/// returned response.
		/// </summary>
		public async Task<ServiceResponse<LoyaltySnippetResponse>> GetLoyaltySnippet()
		{
			ServiceResponse<LoyaltySnippetResponse> response =
				await service.RequestJson<LoyaltySnippetResponse>("GET", BaseUrl + "/guest-api/loyalty/info").ExecuteAsync();

			return response;
		}

		/// <summary>
		/// Enrolls the guest's customer in the rewards/loyalty program. If the phone number is required but missing,
		/// the user will see a validation dialog that will allow to enter the missing phone.
		/// </summary>
		/// <param name="guest">The guest whose customer is enrolled</param>
		/// <param name="guestPhone">An optional phone number sent with the enrollment</param>
		/// <returns>the loyalty response, or null if the guest has no customer</returns>
		public async Task<ServiceResponse<LoyaltyResponse>> Enroll(Guest guest, string guestPhone = null)
		{
            if (guest.Customer == null)
            {
				AnalyticsConnect.LogEvent(Event.Error_UnexpectedNull, "guest.Customer was null during Enroll.");
                return null;
            }
			ServiceRequestBuilder<LoyaltyResponse> builder = service.RequestJson<LoyaltyResponse>("POST", $"{BaseUrl}/guest-api/customers/{guest.Customer.Id}/loyalty/enroll")
				.FailureAsync(async response =>
                {
                    // Only 503 shows the exception message as a plain alert with an OK button;
                    // every other failure falls back to the response's default handling.
                    if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        await alertUtil.AlertAsync(null, response.ServiceException.Message, "OK");
                    }
                    else
                    {
                        await response.DefaultErrorHandling();
                    }
                })
				.ValidationFailureOnMain(response =>
				{
					// Only the first validation error is checked: a phone.required code opens
					// GuestPhoneValidationPopup so a phone can be entered, and anything else goes
					// to default handling.
					ValidationError error = response.ValidationErrors.Errors.FirstOrDefault();
					if (error != null && error.Code == "phone.required")
                    {
						popupUtil.PresentFullscreen(
							"Phone Entry Popup",
							typeof(GuestPhoneValidationPopup)
						);
					}
					else
                    {
						response.DefaultErrorHandling();
                    }
				})
				.AddGuestAndCustomerHeaders(guest);

            // A phone is sent as a JSON body only when it is non-blank, so null, empty or
            // whitespace input posts with no body.
            if (!string.IsNullOrWhiteSpace(guestPhone))
            {
				Dictionary<string, string> map = new Dictionary<string, string>
				{
					{ "phone", guestPhone }
				};
                builder.Content("application/json", map);
            }

            ServiceResponse<LoyaltyResponse> response = await builder.ExecuteAsync();

            // The enrolled event is logged only on success; failures have gone through the
            // callbacks registered above.
            if (response.IsSuccess)
            {
				AnalyticsConnect.LogEvent(Event.Loyalty_Enrolled);
            }

            return response;
		}

		public async Task<ServiceResponse<LoyaltyResponse>> Unenroll(Guest guest)
		{
			// Unlike Enroll, a missing customer returns null without logging an event.
			if (guest.Customer == null)
			{
				return null;
			}
			ServiceResponse<LoyaltyResponse> response = await service.RequestJson<LoyaltyResponse>("POST", $"{BaseUrl}/guest-api/customers/{guest.Customer.Id}/loyalty/unenroll")
				.AddGuestAndCustomerHeaders(guest)
				.ExecuteAsync();

			return response;
		}

		public async Task<ServiceResponse<LoyaltyResponse>> GetLoyaltyResponse(Guest guest)
		{
            if (guest.Customer == null)
            {
				AnalyticsConnect.LogEvent(Event.Error_UnexpectedNull, "guest.Customer was null during Enroll.");
                return null;
            }
            // With default error handling disabled, failures produce no built-in handling, so the
            // caller must check the returned response itself.
            ServiceResponse<LoyaltyResponse> response = 
				await service.RequestJson<LoyaltyResponse>("GET", $"{BaseUrl}/guest-api/customers/{guest.Customer.Id}/loyalty")
                .AddGuestAndCustomerHeaders(guest)
				.DisableDefaultErrorHandling()
				.ExecuteAsync();

			return response;
		}
	}
}
