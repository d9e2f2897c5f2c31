/*
 * Tests for how the API service classes build HTTP requests, checking the method, URI, query and
 * header values after Build, and for how the task queue behaves. The request tests never send
 * anything. The search test reads the query dictionary from ProductSearch.Build directly. The
 * queue test checks that one failing task does not stop later ones.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Model.Search;
using GuestMobileApp.Net;
using Xunit;

namespace GuestMobileApp.Tests
{
    public class ServiceRequestTests
    {
        /// <summary>
        /// Static, so every test shares this one Service and its HttpClient.
        /// </summary>
        private static readonly Service service = new Service(new HttpClient(), null);
        private static readonly Guest guest = new Guest { Id = "g-1", SecretToken = "token-1" };

        [Fact]
        public void LoginSendsGuestAndCustomerHeadersWithTheFullGuestProjection()
        {
            var request = new LoginService(service, "http://server").Login(guest, "ann@example.com", "secret pass").Build();

            Assert.Equal("POST", request.Method);
            Assert.Equal("http://server/guest-api/guests/g-1/login?projection=fullGuest", request.Uri.ToString());
            // The guest's Id and SecretToken identify the app, while the email and password
            // identify the customer.
            Assert.Equal(new[] { "g-1" }, request.Headers["x-api-username"]);
            Assert.Equal(new[] { "token-1" }, request.Headers["x-api-key"]);
            Assert.Equal(new[] { "ann@example.com" }, request.Headers["x-api-customer"]);
            Assert.Equal(new[] { "secret pass" }, request.Headers["x-api-password"]);
        }

        [Fact]
        public void SuggestionQueryEncodesEachParameter()
        {
            // The space becomes a plus sign and the ampersand becomes %26, so the search text
            // cannot split into a second parameter.
            var request = new ProductSearchService(service, "http://server").GetAutoCompleteSuggestions(7, Gender.Men, "red & blue").Build();

            Assert.Equal("http://server/product-api/store/7/products/suggest?gender=Men&search=red+%26+blue", request.Uri.AbsoluteUri);
        }
    
        [Fact]
        public void ProductQueryKeepsFiltersPerGender()
        {
            var search = new ProductSearch { Gender = Gender.Men, Store = 101, SuperDepartment = "TOPS", Sort = SortOrder.NewArrivals };

            var query = search.Build();
            Assert.Equal(new[] { "101" }, query["store"]);
            Assert.Equal(new[] { "arrival,DESC" }, query["sort"]);
            Assert.Equal(new[] { "Men" }, query["gender"]);
            Assert.Equal(new[] { "TOPS" }, query["superDepartment"]);

            // After switching to Women, superDepartment drops out of the query, and a name passed
            // to Build is left out of the result.
            search.Gender = Gender.Women;
            Assert.False(search.Build().ContainsKey("superDepartment"));
            Assert.DoesNotContain("store", search.Build("store").Keys);
        }

        [Fact]
        public void AQueryAlreadyInTheUriIsKept()
        {
            Assert.Equal("http://server/a?b=1", service.Request("GET", "http://server/a?b=1").Build().Uri.AbsoluteUri);
            // AddParam adds to the query already in the URI instead of replacing it.
            Assert.Equal("http://server/a?b=1&c=2", service.Request("GET", "http://server/a?b=1").AddParam("c", 2).Build().Uri.AbsoluteUri);
        }

        [Fact]
        public async Task AQueuedTaskThatThrowsHandsItsErrorToTheWaiterAndTheQueueGoesOn()
        {
            var queue = new ServiceTaskQueue();
            queue.Start();
            // WaitAsync limits each wait to ten seconds, so a stuck queue fails the test instead
            // of hanging it.
            await Assert.ThrowsAsync<InvalidOperationException>(() => queue.ExecuteAsync(() => throw new InvalidOperationException()).WaitAsync(TimeSpan.FromSeconds(10)));
            var ran = false;
            // This second task running shows the queue kept working after the exception above.
            await queue.ExecuteAsync(() => { ran = true; return Task.CompletedTask; }).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.True(ran);
        }
    }
}
