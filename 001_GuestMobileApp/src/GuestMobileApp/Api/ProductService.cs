using System;
using System.Collections.Generic;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using System.Threading.Tasks;
using GuestMobileApp.ViewModels.ProductBrowse;

namespace GuestMobileApp.Api
{
    /// <summary>
    /// Client for the product-api endpoints. Every request URL starts from BaseUrl.
    /// </summary>
    public class ProductService : Client
    {
        public ProductService(Service service, string baseUrl) : base(service, baseUrl)
        {
        }

        /// <summary>
        /// Fetches a page of ProductSummaries by product search and page
        /// </summary>
        /// <param name="productSearch">ProductSearch</param>
        /// <param name="page">page to fetch (0 based)</param>
        /// <param name="success">Sets the callback to invoke if the request is successful</param>
        /// <param name="failure">Sets the callback to invoke if the request fails</param>
        /// <param name="after">Sets the callback to invoke after the request completes</param>
        /// <returns>A Task to await the request.</returns>
        public async Task<ServiceResponse<ProductPage<ProductSummary>>> GetPagedStoreProducts(ProductSearch productSearch, long page,
                Action<ServiceResponse<ProductPage<ProductSummary>>> success = null,
                Action<ServiceResponse<ProductPage<ProductSummary>>> failure = null,
                Action<ServiceResponse<ProductPage<ProductSummary>>> after = null)
        {
            // The store is already in the path, so "store" is left out of the query parameters to
            // avoid sending it twice.
            return await service.RequestJson<ProductPage<ProductSummary>>("GET", $"{BaseUrl}/product-api/store/{productSearch.Store}/products")
              .SetParams(productSearch.Build(new string[]{ "store" }))
              .SetParam("page", page)
              .SuccessOnMain(success)
              .FailureOnMain(failure)
              .AfterOnMain(after)
              .ExecuteAsync();
        }

        /// <summary>
        /// Fetch a page of the specified size to get the total size
        /// </summary>
        /// <returns>The count of products which match the productSearch</returns>
        /// <param name="productSearch">Product search</param>
        public async Task<ProductPage<ProductSummary>> GetPagedStoreProductsSize(ProductSearch productSearch)
        {
            // Only the page's totals are wanted here. Asking for one item per page keeps the
            // response as small as possible.
            var size = 1;
            // No page parameter is set, so the server's default page is returned.
            var response = (await service.RequestJson<ProductPage<ProductSummary>>("GET", $"{BaseUrl}/product-api/store/{productSearch.Store}/products")
              .SetParams(productSearch.Build(new string[]{ "store" }))
              .SetParam("size", size)
              .Failure(r => { }) // Don't let any error handling occur
              .ExecuteAsync());
            
            return response.Data;
        }

        /// <summary>
        /// Returns the SuperDepartments for the ProductSearch
        /// </summary>
        /// <param name="productSearch">ProductSearch</param>
        /// <param name="success">Sets the callback to invoke if the request is successful</param>
        /// <param name="failure">Sets the callback to invoke if the request fails</param>
        /// <param name="after">Sets the callback to invoke after the request completes</param>
        /// <returns>A Task to await the request.</returns>
        public async Task<ServiceResponse<SuperDepartment[]>> GetStoreSuperDepartments(ProductSearch productSearch, Action<ServiceResponse<SuperDepartment[]>> success = null, Action<ServiceResponse<SuperDepartment[]>> failure = null, Action<ServiceResponse<SuperDepartment[]>> after = null)
        {
            // The empty exclusion list sends every search field, including the store, because this
            // path carries no store.
            return await service.RequestJson<SuperDepartment[]>("GET", BaseUrl + "/product-api/superdepartments")
              .SetParams(productSearch.Build(new string[]{}))
              .SuccessOnMain(success)
              .FailureOnMain(failure)
              .AfterOnMain(after)
              .ExecuteAsync();
        }

        /// <summary>
        /// Returns the Brands for the ProductSearch
        /// </summary>
        /// <param name="productSearch">ProductSearch</param>
        /// <param name="success">Sets the callback to invoke if the request is successful</param>
        /// <param name="failure">Sets the callback to invoke if the request fails</param>
        /// <returns>A Task to await the request.</returns>
        public async Task<ServiceResponse<Filter>> GetStoreBrands(ProductSearch productSearch, Action<ServiceResponse<Filter>> success = null, Action<ServiceResponse<Filter>> failure = null)
        {
            // Every search field is sent. This method takes no after callback.
            return await service.RequestJson<Filter>("GET", BaseUrl + "/product-api/filter/brands")
              .SetParams(productSearch.Build(new string[]{}))
              .SuccessOnMain(success)
              .FailureOnMain(failure)
              .ExecuteAsync();
        }

        /// <summary>
        /// Fetches the product with the given id
        /// </summary>
        /// <param name="id">The id of the product to fetch</param>
        /// <param name="success">Sets the callback to invoke if the request is successful</param>
        /// <param name="failure">Sets the callback to invoke if the request fails</param>
        /// <returns>A Task to await the request.</returns>
        public async Task<ServiceResponse<Product>> GetProduct(string id, Action<ServiceResponse<Product>> success = null, Action<ServiceResponse<Product>> failure = null)
        {
            return await service.RequestJson<Product>("GET", BaseUrl + "/product-api/product/" + id)
              .SuccessOnMain(success)
              .FailureOnMain(failure)
              .ExecuteAsync();
        }

        /// <summary>
        /// The ids go into one comma-separated productId parameter. For example, ["a","b"] becomes
        /// "a,b" and an empty list sends an empty value. A null list makes string.Join throw.
        /// </summary>
        public async Task<ServiceResponse<Resources<Product>>> GetProducts(List<string> ids, Action<ServiceResponse<Resources<Product>>> success = null, Action<ServiceResponse<Resources<Product>>> failure = null)
        {
            return await service.RequestJson<Resources<Product>>("GET", BaseUrl + "/product-api/product/search/findByProductIdIn")
                .SetParam("productId", string.Join(",",ids))    
                .SuccessOnMain(success)
              .FailureOnMain(failure)
              .ExecuteAsync();
        }

        /// <summary>
        /// Fetches the filters for the given product search
        /// </summary>
        /// <param name="productSearch">The product search for which to fetch filters.</param>
        /// <returns>The request which, when executed, will return the product filters</returns>
        public ServiceRequestBuilder<List<ProductFilter>> GetFilters(ProductSearch productSearch)
        {
            // The builder is returned without executing it, so the caller attaches callbacks and
            // runs it. "store" is left out because it is in the path, and "size" is left out of
            // the query as well.
            return service.RequestJson<List<ProductFilter>>("GET", $"{BaseUrl}/product-api/store/{productSearch.Store}/products/filters")
                .SetParams(productSearch.Build(new string[]{ "store", "size" }));
        }
    }
}
