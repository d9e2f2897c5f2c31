/*
 * End-to-end tests that drive a simulated phone with text commands and check both its screens and
 * the server's records, for favourites, reserving, contact details and loyalty enrolment. Each
 * test onboards its own phone, and most sign in as a freshly registered customer whose random
 * email keeps tests apart. Step retries a command until the expected screen appears. Holdings logs
 * a separate guest in as that customer to read or change the customer's server-side data directly.
 * Customer reads the admin customer list so tests can assert on what the server stored.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace GuestMobileApp.Tests
{
    // Jobs 15, 16, 17 (favourites), 19 (contact details) and 22 (loyalty), through the device against the server.
    public class FavoritesAndLoyaltyTests
    {
        const string Password = "Passw0rd1";
        /// <summary>
        /// One client is shared by all tests for the registration site, admin and Guest API calls;
        /// every call blocks on .Result.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        // Runs a command and waits for the screen it leads to, as a user waits on a busy phone (again if it found nothing to act on).
        static string Step(Phone phone, string command, string expect)
        {
            // Step tries up to twenty times, 300 ms apart, so it waits about six seconds at most.
            // A screen containing "?? " re-sends the same command; any other screen is only
            // refreshed with "show", so the command is not repeated. If the text still has not
            // appeared, Assert.Contains fails the test.
            var screen = phone.Do(command);
            for (int i = 0; i < 20 && !screen.Contains(expect); i++)
            {
                Thread.Sleep(300);
                screen = phone.Do(screen.Contains("?? ") ? command : "show");
            }
            Assert.Contains(expect, screen);
            return screen;
        }

        static string SignIn(Phone phone, string email, string password = Password)
        {
            // The profile shows a Log In button only while signed out, so this also asserts that
            // the phone starts signed out.
            Step(phone, "tap PROFILE", "[Log In]");
            Step(phone, "tap \"Log In\"", "LoginPage");
            phone.Do("type EmailEntry " + email);
            // Typing the password is what submits the form here; success is judged by the profile
            // naming the signed-in email.
            return Step(phone, "type PasswordEntry " + password, "Logged in as " + email);
        }

        // A customer of the shop, made on the registration site, as the user would before signing in.
        static string NewCustomer(string phone = null)
        {
            // Ten hex characters of a new GUID make each email unique, which Customer's Single
            // lookup relies on.
            var email = "fav-" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            // A null phone is interpolated as an empty value, which leaves the customer without a
            // phone, as the contact-details and loyalty tests need.
            var page = http.GetStringAsync($"{Phone.Server}/site/register/create?firstName=Robin&lastName=Reyes&email={email}&password={Password}&phone={phone}").Result;
            Assert.Contains("Account Created", page);
            return email;
        }

        /// <summary>
        /// Single throws when no customer, or more than one, has this email, so a missing
        /// registration fails here.
        /// </summary>
        static JsonElement Customer(string email) =>
            JsonDocument.Parse(http.GetStringAsync(Phone.Server + "/admin/customers").Result).RootElement.EnumerateArray()
                .Single(c => c.GetProperty("emailAddress").GetString() == email);

        // What the Guest API holds for a customer under this search (favorites or reservations), read (or, with a method, changed)
        // by another signed-in guest.
        static string Holdings(string email, string url, HttpMethod method = null)
        {
            // A brand-new guest with a random secret token is created on each call, so no state
            // carries over between calls.
            var token = Guid.NewGuid().ToString("N");
            var guest = http.PostAsync(Phone.Server + "/guest-api/guests", new StringContent("{\"secretToken\":\"" + token + "\"}", Encoding.UTF8, "application/json")).Result;
            var id = JsonDocument.Parse(guest.Content.ReadAsStringAsync().Result).RootElement.GetProperty("id").GetString();
            // Every request carries the guest's id and token plus the customer's email and the
            // shared password in headers; the login call and the real call need the same set.
            HttpRequestMessage Request(HttpMethod method, string path)
            {
                var request = new HttpRequestMessage(method, Phone.Server + path);
                request.Headers.Add("x-api-username", id);
                request.Headers.Add("x-api-key", token);
                request.Headers.Add("x-api-customer", email);
                request.Headers.Add("x-api-password", Password);
                return request;
            }
            Assert.True(http.SendAsync(Request(HttpMethod.Post, $"/guest-api/guests/{id}/login")).Result.IsSuccessStatusCode);
            // string.Format puts the customer's numeric id into {0}. A path without {0}, such as
            // the favourite delete, goes through unchanged, although the customer is still looked
            // up.
            var response = http.SendAsync(Request(method ?? HttpMethod.Get, string.Format(url, Customer(email).GetProperty("id").GetInt32()))).Result;
            Assert.True(response.IsSuccessStatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Only the first page of twenty is read, which is plenty for the one or two favourites
        /// these tests make.
        /// </summary>
        static string Favorites(string email) => Holdings(email, "/guest-api/favorites/search/findByCustomerId?customerId={0}&page=0&size=20");

        // Home > Show All: the store's new arrivals, two products a row.
        static void ShowAll(Phone phone) => Assert.Contains("ProductResultsList", phone.Do("pick Content 5"));

        /// <summary>
        /// Runs as an anonymous guest with no sign-in: the tile heart adds the favourite, and the
        /// detail page's heart removes it and then adds it again.
        /// </summary>
        [Fact]
        public void HeartOnTileAndDetailAddsAndRemovesAnAnonymousGuestsFavourite()
        {
            using var phone = Phone.Onboarded();
            ShowAll(phone);
            phone.Do("tap \"Not Favorited, Essential Crew Tee\"");
            // Opening the product proves the heart set on the tile carries over to the detail
            // page.
            Assert.Contains("favoritesButton ImageButton \"Favorited, Essential Crew Tee\"", phone.Do("tap \"Essential Crew Tee\""));

            Assert.Contains("\"Not Favorited, Essential Crew Tee\"", phone.Do("tap favoritesButton"));
            phone.Do("back");
            Assert.Contains("No Favorites Selected", phone.Do("tap FAVORITES"));

            phone.Do("tap HOME");
            phone.Do("tap \"Essential Crew Tee\"");
            Assert.Contains("\"Favorited, Essential Crew Tee\"", phone.Do("tap favoritesButton"));
            phone.Do("back");
            Assert.Contains("[0] Essential Crew Tee | At Lakeshore Place | $14.95 | Black | Reserve", phone.Do("tap FAVORITES"));
        }

        [Fact]
        public void FavouritesTabListsOpensAndRemovesAFavourite()
        {
            // Signing in first ties the favourites to a customer, so the server check below can
            // find them by customer id.
            using var phone = Phone.Onboarded();
            var email = NewCustomer("3125550140");
            SignIn(phone, email);
            phone.Do("tap HOME");
            ShowAll(phone);
            phone.Do("tap \"Not Favorited, Wrap Midi Dress\"");
            phone.Do("tap \"Not Favorited, Canvas Tote Bag\"");

            var tab = phone.Do("tap FAVORITES");
            // The tote, tapped last, is listed first at index 0.
            Assert.Contains("CollectionView (2 items)", tab);
            Assert.Contains("[0] Canvas Tote Bag | At Lakeshore Place | $24.95", tab);
            Assert.Contains("[1] Wrap Midi Dress | At Lakeshore Place | $59.95 | Floral | Reserve", tab);

            // Tapping ProductImage opens the first row, the tote, and its detail page shows it as
            // favourited.
            var detail = phone.Do("tap ProductImage");
            Assert.Contains("ProductDetailPage", detail);
            Assert.Contains("\"Favorited, Canvas Tote Bag\"", detail);
            phone.Do("back");

            // The heart in the list removes the favourite in place; only the dress is left.
            var left = phone.Do("tap \"Product favorited\"");
            Assert.Contains("CollectionView (1 items)", left);
            Assert.DoesNotContain("Canvas Tote Bag", left);
            // The server must agree with the tab: one product id is still held and the removed one
            // is gone.
            var held = Favorites(email);
            Assert.Contains("\"productId\":\"2104\"", held);
            Assert.DoesNotContain("\"productId\":\"2106\"", held);

            // The customer removes the other one on another phone: a pull brings the tab up to date.
            var other = JsonDocument.Parse(held).RootElement.GetProperty("_embedded").GetProperty("favorites")[0].GetProperty("id").GetInt32();
            Holdings(email, "/guest-api/favorites/" + other, HttpMethod.Delete);
            Assert.Contains("No Favorites Selected", phone.Do("pull"));
        }

        [Fact]
        public void ReservingAFavouriteAsksTheSizeReservesAndDeletesTheFavourite()
        {
            using var phone = Phone.Onboarded();
            var email = NewCustomer("3125550141");
            SignIn(phone, email);
            phone.Do("tap HOME");
            // Favouriting from HOME gives the customer exactly one favourite, the dress, which the
            // later assertions name.
            phone.Do("tap favoritesButton");
            phone.Do("tap FAVORITES");

            var options = phone.Do("tap Reserve");
            Assert.Contains("ProductOptionsPage", options);
            Assert.Contains("\"Size selection container\" (4 items)", options);
            // Index 1 of the four size choices gives Size S in the reservation below.
            phone.Do("pick \"Size selection container\" 1");
            Assert.Contains("Thanks for placing your first reservation!", phone.Do("tap Select"));

            var reservations = phone.Do("tap OK");
            Assert.Contains("tabs: HOME | FAVORITES | [RESERVATIONS] | PROFILE", reservations);
            Assert.Contains("Wrap Midi Dress | Created:", reservations);
            Assert.Contains("Pending | Floral / Size: S", reservations);
            Assert.Contains("No Favorites Selected", phone.Do("tap FAVORITES"));
            // The server confirms that reserving removed the favourite as well, not only the tab.
            Assert.Contains("\"totalElements\":0", Favorites(email));
        }

        [Fact]
        public void ReservingAFavouriteAgainOffersToCallTheStoreAboutSpecialOrders()
        {
            using var phone = Phone.Onboarded();
            SignIn(phone, NewCustomer("3125550142"));
            // Round 1 reserves the favourite and clears the first-reservation popup. Round 2 stops
            // after picking the size, so the refused Select is tapped below.
            foreach (var round in new[] { 1, 2 })
            {
                phone.Do("tap HOME");
                phone.Do("tap favoritesButton");
                phone.Do("tap FAVORITES");
                phone.Do("tap Reserve");
                phone.Do("pick \"Size selection container\" 1");
                if (round == 1) { phone.Do("tap Select"); phone.Do("tap OK"); }
            }
            // The server refuses a second reservation of the same sku10: one validation error, on sku10.
            var refused = phone.Do("tap Select");
            Assert.Contains("ALERT: Unable to Place Reservation Selected item is currently unavailable at Lakeshore Place", refused);
            Assert.Contains("\"Call to ask about Special Orders\" | \"Cancel\"", refused);
            // Answering the alert opens a tel: link to the store but leaves the app on the options
            // page.
            var call = phone.Do("answer \"Call to ask about Special Orders\"");
            Assert.Contains("ProductOptionsPage", call);
            Assert.Contains("opened: tel://3125550102", call);
            phone.Do("tap Back");
            // A refused reservation leaves the favourite in place.
            Assert.Contains("Wrap Midi Dress | At Lakeshore Place", phone.Do("tap FAVORITES"));
        }

        [Fact]
        public void ContactDetailsPageChecksEachFieldThenSavesTheCustomer()
        {
            using var phone = Phone.Onboarded();
            // No phone is given, so the page opens with an empty phone field and the phone check
            // is reached.
            var email = NewCustomer();
            SignIn(phone, email);
            var page = phone.Do("tap \"Contact Details\"");
            Assert.Contains("Entry \"Robin\" (placeholder: First Name)", page);
            Assert.Contains("Entry \"\" (placeholder: Phone Number)", page);

            // A type command with no text empties the field, which triggers the first-name message
            // on Save.
            phone.Do("type FirstNameEntry");
            Assert.Contains("Label \"Please enter your first name.\"", phone.Do("tap Save"));
            phone.Do("type FirstNameEntry Rob");
            phone.Do("type LastNameEntry");
            Assert.Contains("Label \"Please enter your last name.\"", phone.Do("tap Save"));
            phone.Do("type LastNameEntry Reyes-Lee");
            // Save checks the fields in order: first name, last name, then phone.
            Assert.Contains("Label \"Please enter your phone number.\"", phone.Do("tap Save"));
            // The phone field takes digits only, ten at most; typing in it saves, as the keyboard's Done does.
            Assert.Contains("Entry \"\" (placeholder: Phone Number)", phone.Do("type PhoneEntry 312-555"));
            // Six digits are accepted as input but are too short to save.
            Assert.Contains("Label \"Enter a 10 digit number.\"", phone.Do("type PhoneEntry 312555"));
            // Eleven digits are refused, and the earlier six remain.
            Assert.Contains("Entry \"312555\" (placeholder: Phone Number)", phone.Do("type PhoneEntry 31255501439"));
            Assert.Contains("Label \"Changes saved.\"", phone.Do("type PhoneEntry 3125550143"));
            // Back on the profile, which shows what was saved.
            var profile = phone.Do("back");
            Assert.Contains("Label \"Rob Reyes-Lee\"", profile);
            Assert.Contains("Label \"3125550143\"", profile);

            // The admin record shows the saved values reached the server, not just the screen.
            var saved = Customer(email);
            Assert.Equal("Rob", saved.GetProperty("firstName").GetString());
            Assert.Equal("Reyes-Lee", saved.GetProperty("lastName").GetString());
            Assert.Equal("3125550143", saved.GetProperty("phone").GetString());
        }

        [Fact]
        public void LoyaltyEnrolAsksTheMissingPhoneThenShowsTierAndPoints()
        {
            var email = NewCustomer();
            string data;
            using (var phone = Phone.Onboarded())
            {
                // The data folder is kept so that a new Phone can reopen the same app state after
                // this one is disposed.
                data = phone.Data;
                var profile = SignIn(phone, email);
                Assert.Contains("Join Ixdelia Rewards: earn points on every purchase and get a $10 reward for every 1,000 points.", profile);
                Assert.Contains("button Button [Enroll]", profile);

                // The server answers phone.required: the phone popup comes up.
                Assert.Contains("Phone number is required to enroll in Harbor Perks.", phone.Do("tap Enroll"));
                // An Enroll with the popup's field still empty gives the field-level message.
                Assert.Contains("Label \"Please enter your phone number.\"", phone.Do("tap Enroll"));
                Assert.Contains("Label \"Enter a 10 digit number.\"", phone.Do("type PhoneNumberEntry 31255"));
                // A trailing letter makes the input refused, so the field keeps "31255".
                Assert.Contains("Entry \"31255\"", phone.Do("type PhoneNumberEntry 3125550145x"));
                // Ten digits submit the popup; enrolment then completes and the profile shows the
                // new phone and 100 points.
                var enrolled = phone.Do("type PhoneNumberEntry 3125550145");
                Assert.Contains("Profile (ProfilePage)", enrolled);
                Assert.Contains("Label \"3125550145\"", enrolled);
                Assert.Contains("Label \"POINTS AVAILABLE\"", enrolled);
                Assert.Contains("Label \"100\"", enrolled);
                Assert.Contains("Label \"YOU ARE A MEMBER\"", enrolled);
                Assert.DoesNotContain("[Enroll]", enrolled);
            }
            var held = Customer(email);
            Assert.True(held.GetProperty("enrolled").GetBoolean());
            Assert.Equal("MEMBER", held.GetProperty("tier").GetString());
            Assert.Equal("3125550145", held.GetProperty("phone").GetString());

            // Reopening on the same data shows the member card without a new sign-in.
            using var again = new Phone(data);
            var card = again.Do("tap PROFILE");
            Assert.Contains("Label \"YOU ARE A MEMBER\"", card);
            Assert.Contains("Label \"REDEEMABLE AMOUNT\"", card);
        }

        [Fact]
        public void LoyaltyOutageShowsTheServersMessageAndLeavesEnrolOpen()
        {
            using var phone = Phone.Onboarded();
            var email = NewCustomer("3125550146");
            SignIn(phone, email);
            const string message = "Rewards are resting until 6 AM.";
            // The admin outage endpoint makes loyalty calls fail with the given message; this
            // server is used by the other tests too.
            http.PostAsync(Phone.Server + "/admin/loyalty/outage?message=" + Uri.EscapeDataString(message), null).Result.EnsureSuccessStatusCode();
            try
            {
                var alert = phone.Do("tap Enroll");
                // The alert shows the server's text unchanged.
                Assert.Contains("ALERT:  " + message, alert);
                Assert.Contains("button Button [Enroll]", phone.Do("answer OK"));
                // The failed enrol leaves the customer unenrolled on the server.
                Assert.False(Customer(email).GetProperty("enrolled").GetBoolean());
            }
            finally
            {
                // The finally block lifts the outage even when an assertion fails, so other tests
                // are not affected.
                http.DeleteAsync(Phone.Server + "/admin/loyalty/outage").Result.EnsureSuccessStatusCode();
            }
            // With the outage lifted, the same Enroll button succeeds.
            Assert.Contains("Label \"YOU ARE A MEMBER\"", phone.Do("tap Enroll"));
        }
    }
}
