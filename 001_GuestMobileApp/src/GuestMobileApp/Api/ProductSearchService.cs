/*
 * Both methods return unsent builders for product API endpoints under a store number, and callers
 * attach handlers and execute them. Neither request adds guest or customer headers.
 */
using System.Collections.Generic;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Model.AutoComplete;
using GuestMobileApp.Net;

namespace GuestMobileApp.Api
{
    public class ProductSearchService : Client
    {
        public ProductSearchService(Service service, string baseUrl) : base(service, baseUrl) { }

        /// <summary>
        /// The store number goes into the path, while gender and search are added as request
        /// parameters.
        /// </summary>
        public ServiceRequestBuilder<AutoCompleteSuggestions> GetAutoCompleteSuggestions(int store, Gender gender, string search)
        {
            return service.RequestJson<AutoCompleteSuggestions>("GET", $"{BaseUrl}/product-api/store/{store}/products/suggest")
                .AddParam("gender", gender)
                .AddParam("search", search);
        }

        public ServiceRequestBuilder<List<StoreGenderAvailability>> GetStoreGenderAvailability(int store)
        {
            return service.RequestJson<List<StoreGenderAvailability>>("GET", $"{BaseUrl}/product-api/store/{store}/genderAvailability");
        }
    }
}
