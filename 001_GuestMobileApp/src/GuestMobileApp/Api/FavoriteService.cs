/*
 * Wraps the favorites endpoints of the guest API for one guest, choosing customer-based or
 * guest-based requests from Guest.IsLoggedIn. The low-level methods build or send requests through
 * the inherited service and BaseUrl, and every one of them attaches guest and customer headers.
 * CreateFavorite and the FindFavorites overloads execute at once and pass optional callbacks to
 * the request builder, while DeleteFavorite returns a builder that has not been sent.
 * CreateFavoriteAsync and DeleteFavoriteAsync build on these: after a request that counts as
 * success they notify the shared MessageManager and then log an analytics event.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using Newtonsoft.Json.Linq;

namespace GuestMobileApp.Api
{
    public class FavoriteService : Client
    {
        /// <summary>
        /// Resolved from Context when each FavoriteService is constructed, and used only by the two
        /// Async wrappers to broadcast created and deleted favorites.
        /// </summary>
        readonly MessageManager messageManager = Context.Resolve<MessageManager>();

        public FavoriteService(Service service, string baseUrl) : base(service, baseUrl) {}

        /// <summary>
        /// Create favorite asynchronous.
        /// </summary>
        /// <param name="guest">Guest.</param>
        /// <param name="favorite">Favorite.</param>
        /// <returns>The favorite async.</returns>
        public async Task<ServiceResponse<Favorite>> CreateFavoriteAsync(Guest guest, Favorite favorite)
        {
            // Sent without callbacks, so the outcome is handled only through the returned response
            // and the checks below.
            var response = await CreateFavorite(guest, favorite);

            // A failed request is passed straight back, with no message and no analytics event.
            if (response.IsFailure)
            {
                return response;
            }

            // A successful response with no body is logged as an unexpected null and returned
            // without notifying listeners, since there is no favorite to send.
            if (response.Data == null)
            {
                AnalyticsConnect.LogEvent(Event.Error_UnexpectedNull, "Favorite is null");
                return response;
            }

            // Only a non-null created favorite reaches here, and listeners are told before the
            // analytics event is logged.
            messageManager.SendCreatedFavorite(response.Data);
            AnalyticsConnect.LogEvent(Event.Favorite_CreatedFavorite);
            return response;
        }

        /// <summary>
        /// Delete favorite asynchronous.
        /// </summary>
        /// <param name="guest">Guest.</param>
        /// <param name="favorite">Favorite.</param>
        /// <returns>The favorite async.</returns>
        public async Task<ServiceResponse<byte[]>> DeleteFavoriteAsync(Guest guest, Favorite favorite)
        {
            // DeleteFavorite only builds the request. The Failure handler added here skips
            // DefaultErrorHandling when the status is 404, and ExecuteAsync then sends the
            // request.
            var response = await DeleteFavorite(guest, favorite)
                // When deleting a favorite, treat a 404 as success
                .Failure((r) => 
                {
                    if(r.StatusCode != System.Net.HttpStatusCode.NotFound)
                        r.DefaultErrorHandling();
                }).ExecuteAsync();
            
            // A 404 still arrives with IsFailure set. Only other failures return early, so a 404
            // falls through to the notification, and the caller still gets the failed 404 response
            // back.
            if(response.IsFailure)
            {
                if(response.StatusCode != System.Net.HttpStatusCode.NotFound)
                    return response;
            }
            
            // The favorite argument is broadcast instead of response data, because the response
            // carries byte[] and not a Favorite.
            messageManager.SendDeletedFavorite(favorite);
            AnalyticsConnect.LogEvent(Event.Favorite_DeletedFavorite);
            return response;
        }

        /// <summary>
        /// Create the favorite.
        /// </summary>
        /// <returns>The favorite.</returns>
        /// <param name="guest">Guest.</param>
        /// <param name="favorite">Favorite.</param>
        /// <param name="success">Success.</param>
        /// <param name="failure">Failure.</param>
        /// <param name="after">After.</param>
        public async Task<ServiceResponse<Favorite>> CreateFavorite(Guest guest, Favorite favorite, Action<ServiceResponse<Favorite>> success = null, Action<ServiceResponse<Favorite>> failure = null, Action<ServiceResponse<Favorite>> after = null)
        {
            // manually create JSON for post instead of passing object
            var body = new JObject();
            // Only these four product fields are copied from favorite; the owner is attached below
            // as a link URL, not as a bare id.
            body.Add("productId", favorite.ProductId);
            body.Add("store", favorite.Store);
            body.Add("sku6", favorite.Sku6);
            body.Add("sku10", favorite.Sku10);

            // Logged-in guests own the favorite through their customer record and others through
            // the guest record; for example, customer id 42 gives
            // "{BaseUrl}/guest-api/customers/42".
            if (guest.IsLoggedIn())
            {
                body.Add("customer", $"{BaseUrl}/guest-api/customers/{guest.Customer.Id}");
            }
            else
            {
                body.Add("guest", $"{BaseUrl}/guest-api/guests/{guest.Id}");
            }

            // success, failure and after are forwarded unchanged to the builder's OnMain methods,
            // and the same response is also returned to the awaiting caller.
            return await service.RequestJson<Favorite>("POST", $"{BaseUrl}/guest-api/favorites")
                .Content("application/json", body)
                .AddGuestAndCustomerHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .AfterOnMain(after)
                .ExecuteAsync();
        }

        /// <summary>
        /// Finds the favorites.
        /// </summary>
        /// <returns>The favorites.</returns>
        /// <param name="guest">Guest.</param>
        /// <param name="page">Page.</param>
        /// <param name="size">Size.</param>
        /// <param name="sort">Sort.</param>
        /// <param name="success">Success.</param>
        /// <param name="failure">Failure.</param>
        /// <param name="after">After.</param>
        public async Task<ServiceResponse<PagedResources<Favorite>>> FindFavorites(Guest guest, int page, int size = 20, string sort = null, Action<ServiceResponse<PagedResources<Favorite>>> success = null, Action<ServiceResponse<PagedResources<Favorite>>> failure = null, Action<ServiceResponse<PagedResources<Favorite>>> after = null)
        {
            // Paged lookup: logged-in guests search by customer id and others by guest id, with
            // the same page, size and sort parameters. A null sort becomes "created,desc"; for
            // example, FindFavorites(guest, 0) requests page 0, size 20, sort created,desc.
            if (guest.IsLoggedIn())
            {
                return await service.RequestJson<PagedResources<Favorite>>("GET", $"{BaseUrl}/guest-api/favorites/search/findByCustomerId")
                    .SetParam("customerId", guest.Customer.Id)
                    .SetParam("page", page)
                    .SetParam("size", size)
                    .SetParam("sort", sort ?? "created,desc")
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            }
            else
            {
                return await service.RequestJson<PagedResources<Favorite>>("GET", $"{BaseUrl}/guest-api/favorites/search/findByGuestId")
                    .SetParam("guestId", guest.Id)
                    .SetParam("page", page)
                    .SetParam("size", size)
                    .SetParam("sort", sort ?? "created,desc")
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            }
        }

        /// <summary>
        /// Finds the favorites.
        /// </summary>
        /// <returns>The favorites.</returns>
        /// <param name="guest">Guest.</param>
        /// <param name="store">Store.</param>
        /// <param name="success">Success.</param>
        /// <param name="failure">Failure.</param>
        /// <param name="after">After.</param>
        public async Task<ServiceResponse<Resources<Favorite>>> FindFavorites(Guest guest, int store, Action<ServiceResponse<Resources<Favorite>>> success = null, Action<ServiceResponse<Resources<Favorite>>> failure = null, Action<ServiceResponse<Resources<Favorite>>> after = null)
        {
            // Unpaged lookup of every favorite in one store, split by login state the same way as
            // the paged overload; no page, size or sort is sent.
            if (guest.IsLoggedIn())
            {
                return await service.RequestJson<Resources<Favorite>>("GET", $"{BaseUrl}/guest-api/favorites/search/findAllByCustomerIdAndStore")
                    .SetParam("customerId", guest.Customer.Id)
                    .SetParam("store", store)
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            }
            else
            {
                return await service.RequestJson<Resources<Favorite>>("GET", $"{BaseUrl}/guest-api/favorites/search/findAllByGuestIdAndStore")
                    .SetParam("guestId", guest.Id)
                    .SetParam("store", store)
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            }
        }

        /// <summary>
        /// Narrows the store lookup to one productId, again choosing the customer or guest endpoint
        /// by login state; productId is sent as given.
        /// </summary>
        public async Task<ServiceResponse<Resources<Favorite>>> FindFavorites(Guest guest, int store, string productId, Action<ServiceResponse<Resources<Favorite>>> success = null, Action<ServiceResponse<Resources<Favorite>>> failure = null, Action<ServiceResponse<Resources<Favorite>>> after = null)
        {
            if (guest.IsLoggedIn())
            {
                return await service.RequestJson<Resources<Favorite>>("GET", $"{BaseUrl}/guest-api/favorites/search/findAllByCustomerIdAndStoreAndProductId")
                    .SetParam("customerId", guest.Customer.Id)
                    .SetParam("store", store)
                    .SetParam("productId", productId)
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            }
            else
            {
                return await service.RequestJson<Resources<Favorite>>("GET", $"{BaseUrl}/guest-api/favorites/search/findAllByGuestIdAndStoreAndProductId")
                    .SetParam("guestId", guest.Id)
                    .SetParam("store", store)
                    .SetParam("productId", productId)
                    .AddGuestAndCustomerHeaders(guest)
                    .SuccessOnMain(success)
                    .FailureOnMain(failure)
                    .AfterOnMain(after)
                    .ExecuteAsync();
            }
        }

        /// <summary>
        /// Deletes the favorite.
        /// </summary>
        /// <returns>The favorite.</returns>
        /// <param name="guest">Guest.</param>
        /// <param name="favorite">Favorite.</param>
        public ServiceRequestBuilder<byte[]> DeleteFavorite(Guest guest, Favorite favorite)
        {
            // Returns the builder unsent and addresses it by the favorite's "self" link instead of
            // a URL built from BaseUrl. Callers must add handlers and call ExecuteAsync, as
            // DeleteFavoriteAsync does.
            return service.Request("DELETE", favorite.Links["self"].Href)
                .AddGuestAndCustomerHeaders(guest);
        }
    }
}
