/*
 * Builds the login and logout requests for a guest, and fetches the full customer record once the
 * guest has one.
 */
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using System.Threading.Tasks;

namespace GuestMobileApp.Api
{
	public class LoginService : Client
	{
		public LoginService(Service service, string baseUrl) : base(service, baseUrl)
		{
		}

		/// <summary>
		/// Returns the builder unexecuted, so the caller adds callbacks and runs it; credentials
		/// travel as x-api-customer and x-api-password headers, and fullGuest is requested.
		/// </summary>
		public ServiceRequestBuilder<Guest> Login(Guest guest, string username, string password)
		{
			return service.RequestJson<Guest>("POST", BaseUrl + "/guest-api/guests/" + guest.Id + "/login")
				.AddGuestHeaders(guest)
				.AddHeader("x-api-customer", username)
				.AddHeader("x-api-password", password)
				.AddParam("projection", "fullGuest");
		}

		public ServiceRequestBuilder<byte[]> Logout(Guest guest)
		{
			return service.Request("POST", BaseUrl + "/guest-api/guests/" + guest.Id + "/logout")
				.AddGuestHeaders(guest);
		}

		public async Task<ServiceResponse<Customer>> GetCustomer(Guest guest,
			System.Action<ServiceResponse<Customer>> success = null,
			System.Action<ServiceResponse<Customer>> failure = null)
		{
			var customer = guest.Customer;
			// A guest without a customer yields null at once, with no request sent and no
			// callbacks invoked.
			if (customer == null)
			{
				return null;
			}
            var response = 
				await service.RequestJson<Customer>("GET", $"{BaseUrl}/guest-api/customers/{customer.Id}")
				.AddGuestAndCustomerHeaders(guest)
				.AddParam("projection", "fullCustomer")
				.SuccessOnMain(success)
				.FailureOnMain(failure)
				.ExecuteAsync();
			return response;
		}
	}
}
