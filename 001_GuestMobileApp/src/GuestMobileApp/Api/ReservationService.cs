/*
 * Wraps the reservation endpoints of the backend, turning guest, store and product values into
 * JSON requests built with the shared service's request builder. Every method here adds the guest
 * and customer headers and registers the optional success, failure and, where offered, after
 * callbacks before executing. CreateReservation is the exception to awaiting: it returns the
 * unexecuted builder, so the caller chooses when to run it and can add more to it first. The
 * lookups pick a customer-id endpoint when the guest is logged in and a guest-id endpoint
 * otherwise, so the same call follows the guest once they sign in. FindStoreReservations refuses
 * anonymous guests outright.
 */
using System;
using System.Collections.Generic;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using System.Threading.Tasks;

namespace GuestMobileApp.Api
{
    public class ReservationService : Client
    {
        /// <summary>
        /// The service and base URL go to Client; BaseUrl then prefixes every endpoint path below.
        /// </summary>
        public ReservationService(Service service, string baseUrl) : base(service, baseUrl)
        {
        }

        /// <summary>
        /// Builds but does not send a POST that creates a reservation for one SKU of a product at a
        /// store, wired to log and report validation failures.
        /// </summary>
        public ServiceRequestBuilder<Reservation> CreateReservation(Guest guest, int store, string productId, string sku10)
        {
            // The guest id is always in the body, so an anonymous guest can still reserve.
            var body = new Dictionary<string, object>() {
                { "store", store },
                { "productId", productId },
                { "sku10", sku10 },
                { "guestId", guest.Id}
            };

            // customerId is added only when the guest has a customer record; without one the body
            // carries guestId alone.
            if (guest.Customer != null)
            {
                body.Add("customerId", guest.Customer.Id);
            }

            // The Accept header lists HAL JSON first and plain JSON as a second choice.
            return service.RequestJson<Reservation>("POST", BaseUrl + "/reservation-api/reservations")
                .SetHeader("Accept", "application/hal+json", "application/json")
                .AddGuestAndCustomerHeaders(guest)
                .Content("application/json", body)
                .ValidationFailureAsync(response => Task.Run(() => {
                    // Logs the analytics event only when there is at least one error and its text
                    // is non-empty, so a blank message is never recorded.
                    if ((response.ValidationErrors.Errors.Count > 0) && !string.IsNullOrEmpty(response.ValidationErrors.ToString()))
                    {
                        AnalyticsConnect.LogEvent(Event.Reservation_ViewedFailedValidationPopup, response.ValidationErrors.ToString());
                    }
                    // Default error handling runs whether or not the event was logged, so the
                    // custom handler adds logging without replacing the usual handling.
                    response.DefaultErrorHandling();
                }));
        }

        /// <summary>
        /// Cancels by PATCHing the reservation rather than deleting it: status becomes
        /// CANCELED_BY_GUEST and cleared is set true in the same request.
        /// </summary>
        public async Task<ServiceResponse<Reservation>> CancelReservation(Guest guest, int reservationId, Action<ServiceResponse<Reservation>> success = null, Action<ServiceResponse<Reservation>> failure = null, Action<ServiceResponse<Reservation>> after = null)
        {
            return await service.RequestJson<Reservation>("PATCH", $"{BaseUrl}/reservation-api/reservations/{reservationId}")
              .Content("application/json", new Dictionary<string, object>() {
                  { "status", "CANCELED_BY_GUEST" },
                  { "cleared", true }
              })
              .AddGuestAndCustomerHeaders(guest)
              .SuccessOnMain(success)
              .FailureOnMain(failure)
              .AfterOnMain(after)
              .ExecuteAsync();
        }

        /// <summary>
        /// General form of CancelReservation: whatever fields are in the patch dictionary are sent
        /// as the JSON body to the same reservation URL.
        /// </summary>
        public async Task<ServiceResponse<Reservation>> PatchReservation(Guest guest, int reservationId, Dictionary<string, object> patch, Action<ServiceResponse<Reservation>> success = null, Action<ServiceResponse<Reservation>> failure = null, Action<ServiceResponse<Reservation>> after = null)
        {
            return await service.RequestJson<Reservation>("PATCH", $"{BaseUrl}/reservation-api/reservations/{reservationId}")
              .Content("application/json", patch)
              .AddGuestAndCustomerHeaders(guest)
              .SuccessOnMain(success)
              .FailureOnMain(failure)
              .AfterOnMain(after)
              .ExecuteAsync();
        }

        /// <summary>
        /// Fetches one reservation by its id, with no branch on login state because the id alone
        /// identifies it.
        /// </summary>
        public async Task<ServiceResponse<Reservation>> FindReservation(Guest guest, int reservationId, Action<ServiceResponse<Reservation>> success = null, Action<ServiceResponse<Reservation>> failure = null, Action<ServiceResponse<Reservation>> after = null)
        {
            return await service.RequestJson<Reservation>("GET", $"{BaseUrl}/reservation-api/reservations/{reservationId}")
              .AddGuestAndCustomerHeaders(guest)
              .SuccessOnMain(success)
              .FailureOnMain(failure)
              .AfterOnMain(after)
              .ExecuteAsync();
        }

        /// <summary>
        /// Finds the guest's reservations for one product at one store; a logged-in guest is
        /// searched by customer id, otherwise by guest id.
        /// </summary>
        public async Task<ServiceResponse<Resources<Reservation>>> FindReservation(Guest guest, int store, String productId,Action<ServiceResponse<Resources<Reservation>>> success = null, Action<ServiceResponse<Resources<Reservation>>> failure = null)
        {
            // Starts as null and is assigned in both branches, so it is never null at the point it
            // is used.
            ServiceRequestBuilder<Resources<Reservation>> requestBuilder = null;
            if (guest.IsLoggedIn())
            {
                requestBuilder = service.RequestJson<Resources<Reservation>>("GET", BaseUrl + "/reservation-api/reservations/search/findAllByCustomerIdAndStoreAndProductId")
                .AddParam("customerId", guest.Customer.Id);
            }
            else
            {
                requestBuilder = service.RequestJson<Resources<Reservation>>("GET", BaseUrl + "/reservation-api/reservations/search/findByGuestIdAndStoreAndProductId")
                .AddParam("guestId", guest.Id);
            }

            // The store and product filters are appended after the branch-specific id, so both
            // endpoints receive the same trailing parameters.
            return await requestBuilder.AddParam("store", store)
                .AddParam("productId", productId)
                .AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
        }

        /// <summary>
        /// Same as the store-and-product lookup, narrowed to the given statuses.
        /// </summary>
        public async Task<ServiceResponse<Resources<Reservation>>> FindReservation(Guest guest, int store, string productId, List<string> status, Action<ServiceResponse<Resources<Reservation>>> success = null, Action<ServiceResponse<Resources<Reservation>>> failure = null)
        {
            ServiceRequestBuilder<Resources<Reservation>> requestBuilder = null;
            if (guest.IsLoggedIn())
            {
                requestBuilder = service.RequestJson<Resources<Reservation>>("GET", BaseUrl + "/reservation-api/reservations/search/findAllByCustomerIdAndStoreAndProductIdAndStatusIn")
                .AddParam("customerId", guest.Customer.Id);
            }
            else
            {
                requestBuilder = service.RequestJson<Resources<Reservation>>("GET", BaseUrl + "/reservation-api/reservations/search/findByGuestIdAndStoreAndProductIdAndStatusIn")
                .AddParam("guestId", guest.Id);
            }

            // The statuses are sent as one comma-separated value, e.g. a list "X","Y" becomes
            // "X,Y"; an empty list sends an empty string.
            return await requestBuilder.AddParam("store", store)
                 .AddParam("productId", productId)
                 .AddParam("status", String.Join(",", status))
                 .AddGuestAndCustomerHeaders(guest)
                 .SuccessOnMain(success)
                 .FailureOnMain(failure)
                 .ExecuteAsync();
        }

        /// <summary>
        /// Fetches all of the guest's reservations with no store or product filter, read as a plain
        /// Resources collection.
        /// </summary>
        public async Task<ServiceResponse<Resources<Reservation>>> FindReservation(Guest guest, Action<ServiceResponse<Resources<Reservation>>> success = null, Action<ServiceResponse<Resources<Reservation>>> failure = null)
        {
            ServiceRequestBuilder<Resources<Reservation>> requestBuilder = null;
            if (guest.IsLoggedIn())
            {
                requestBuilder = service.RequestJson<Resources<Reservation>>("GET", BaseUrl + "/reservation-api/reservations/search/findByCustomerId")
                .AddParam("customerId", guest.Customer.Id);
            }
            else
            {
                requestBuilder = service.RequestJson<Resources<Reservation>>("GET", BaseUrl + "/reservation-api/reservations/search/findByGuestId")
                .AddParam("guestId", guest.Id);
            }

            return await requestBuilder
                .AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
        }

        /// <summary>
        /// Fetches reservations grouped by store for a logged-in customer, filtered by status, with
        /// includeRecent passed through as a query flag.
        /// </summary>
        public async Task<ServiceResponse<Resources<StoreReservations>>> FindStoreReservations(Guest guest, List<string> status, bool includeRecent, Action<ServiceResponse<Resources<StoreReservations>>> success = null, Action<ServiceResponse<Resources<StoreReservations>>> failure = null, Action<ServiceResponse<Resources<StoreReservations>>> after = null)
        {
            // The check runs before any request is built, so an anonymous guest gets an
            // ArgumentException and no network call is made.
            if (!guest.IsLoggedIn())
            {
                throw new ArgumentException("Cannot get reservations for guest. Guest must be logged in.");
            }

            return await service.RequestJson<Resources<StoreReservations>>("GET", BaseUrl + "/reservation-api/storeReservations/search/findAllByCustomerIdAndStatusInAndIncludeRecent")
                .AddParam("customerId", guest.Customer.Id)
                .AddParam("status", String.Join(",", status))
                .AddParam("includeRecent", includeRecent)
                .AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .AfterOnMain(after)
                .ExecuteAsync();
        }

        /// <summary>
        /// Uses the same two search endpoints as the parameterless FindReservation overload, but
        /// reads the result as PagedResources and also accepts an after callback.
        /// </summary>
        public async Task<ServiceResponse<PagedResources<Reservation>>> FindReservations(Guest guest, Action<ServiceResponse<PagedResources<Reservation>>> success = null, Action<ServiceResponse<PagedResources<Reservation>>> failure = null, Action<ServiceResponse<PagedResources<Reservation>>> after = null)
        {
            // NB - this code looks the same but are methods to explicitly fetch for->customerId instead of
            // using the guestId field every time.
            if (guest.IsLoggedIn())
            {
                return await service.RequestJson<PagedResources<Reservation>>("GET", BaseUrl + "/reservation-api/reservations/search/findByCustomerId")
                    .AddParam("customerId", guest.Customer.Id)
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            } 
            else 
            {
                return await service.RequestJson<PagedResources<Reservation>>("GET", BaseUrl + "/reservation-api/reservations/search/findByGuestId")
                    .AddParam("guestId", guest.Id)
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            }
        }
    }
}
