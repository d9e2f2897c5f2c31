/*
 * Wraps the store lookup endpoints: one store by number, several stores by a number list, location
 * suggestions for a search text, and stores near a coordinate. Each method builds a GET against
 * BaseUrl, registers the optional callbacks and awaits the response; none adds guest headers, so
 * these lookups work without a guest.
 */
using System;
using System.Collections.Generic;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using System.Threading.Tasks;

namespace GuestMobileApp.Api
{
    public class StoreService : Client
    {
        public StoreService(Service service, string baseUrl) : base(service, baseUrl)
        {
        }

        /// <summary>
        /// Finds the store with the given storeNumber
        /// </summary>
        /// <param name="store">The storeNumber of the store to be retrieved</param>
        /// <param name="success">Sets the callback to invoke if the request is successful</param>
        /// <param name="failure">Sets the callback to invoke if the request fails</param>
        /// <returns>A Task to await the request.</returns>
        public async Task<ServiceResponse<Store>> Find(int store, Action<ServiceResponse<Store>> success = null, Action<ServiceResponse<Store>> failure = null)
        {
            // The store number is placed in the path, e.g. store 12 requests /store-api/stores/12.
            return await service.RequestJson<Store>("GET", $"{BaseUrl}/store-api/stores/{store}")
             .SuccessOnMain(success)
             .FailureOnMain(failure)
             .ExecuteAsync();
        }


        public async Task<ServiceResponse<Resources<Store>>> FindAllByStore(List<int> stores,Action<ServiceResponse<Resources<Store>>> success = null, Action<ServiceResponse<Resources<Store>>> failure = null)
        {
            // A null list is replaced with an empty one because String.Join throws on null; an
            // empty list sends an empty store parameter.
            stores = stores ?? new List<int>();
            // The numbers are joined into one parameter, e.g. 12 and 40 become "12,40".
            return await service.RequestJson<Resources<Store>>("GET", BaseUrl + "/store-api/stores/search/findAllByStore")
                .SetParam("store",String.Join(",",stores))
              .SuccessOnMain(success)
              .FailureOnMain(failure)
              .ExecuteAsync();
            
        }
        /// <summary>
        /// Validation failures get their own callback, placed before failure; a caller passing two
        /// callbacks after success by position sets validationFailure, not failure.
        /// </summary>
        public async Task<ServiceResponse<Resources<LocationSuggestion>>> SuggestLocations(string search, Action<ServiceResponse<Resources<LocationSuggestion>>> success = null, Action<ServiceResponse<Resources<LocationSuggestion>>> validationFailure = null, Action<ServiceResponse<Resources<LocationSuggestion>>> failure = null)
        {
            return await service.RequestJson<Resources<LocationSuggestion>>("GET", BaseUrl + "/store-api/locations/search/suggest")
                .SetParam("search", search)
              .SuccessOnMain(success)
              .ValidationFailureOnMain(validationFailure)
              .FailureOnMain(failure)
              .ExecuteAsync();
        }

        public async Task<ServiceResponse<Resources<Store>>> FindByLocation(double lat, double lon, Action<ServiceResponse<Resources<Store>>> success = null, Action<ServiceResponse<Resources<Store>>> failure = null)
        {
            // The coordinates go as separate lat and lon query parameters, unrounded.
            return await service.RequestJson<Resources<Store>>("GET", BaseUrl + "/store-api/stores/search/findByLocation")
                .SetParam("lat", lat)
                .SetParam("lon", lon)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
        }
    }
}
