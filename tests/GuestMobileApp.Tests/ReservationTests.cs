/*
 * Runs product detail, reservation, reservations list and store info flows on the device. Tests
 * that reserve first register a new customer on the registration site and sign it in during
 * onboarding. OpenProduct and ChooseSize move through a product's pages, and Reserve builds on
 * them to place a customer's first reservation. WaitFor re-reads the screen through the app's
 * timed delays. Reservations reads server state apart from the phone: it makes its own guest,
 * signs it in as the customer through Send, and searches that customer's reservations. StoreTeam
 * changes a reservation's status through the admin endpoint, so the app's handling of a store
 * reply can be checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace GuestMobileApp.Tests
{
    // Jobs 9, 10, 11, 12 and 20 through the device against the server; each test signs in a new customer of its own.
    public class ReservationTests
    {
        /// <summary>
        /// The one password every customer here is registered with; Send also puts it in the
        /// x-api-password header.
        /// </summary>
        private const string Password = "Passw0rd1";
        private static readonly HttpClient http = new HttpClient();

        // A customer made on the registration site, with or without a phone number.
        private static string NewCustomer(bool withPhone = true)
        {
            // Twelve hex characters of a new Guid keep each test's customer apart on the shared
            // server.
            var email = "res-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
            // Leaving out the phone number makes the reservation flow ask for contact details
            // before it reserves.
            var url = $"{Phone.Server}/site/register/create?firstName=Ria&lastName=Reyes&email={email}&password={Password}" + (withPhone ? "&phone=3125550142" : "");
            http.GetAsync(url).Result.EnsureSuccessStatusCode();
            return email;
        }

        // Home carousel (Men): 0 Classic Pocket Tee, 1 Slim Straight Jeans, 2 Oxford Shirt.
        private static string OpenProduct(Phone phone, int index)
        {
            phone.Do($"pick Content {index}");
            // Picking a carousel item is not enough on its own; the Open Product Details tap is
            // what opens the detail page.
            return phone.Do("tap \"Open Product Details\"");
        }

        private static string ChooseSize(Phone phone, int size)
        {
            phone.Do("tap Size");
            phone.Do($"pick \"Size selection container\" {size}");
            // The size is a row index in the picker, not a label: in these tests 0 gives S and 1
            // gives M, and Select closes the picker, or alerts when the choice is refused.
            return phone.Do("tap Select");
        }

        // Waits out the app's own delays (the contact popup closes 3 s after saving) until the screen shows text.
        private static string WaitFor(Phone phone, string text)
        {
            // Polls once a second, up to twelve times; if the text never appears, the last screen
            // is returned so the caller's assert shows what was there.
            for (int i = 0; i < 12 && !phone.Screen.Contains(text); i++)
            {
                Thread.Sleep(1000);
                phone.Do("show");
            }
            return phone.Screen;
        }

        // The customer's reservations on the server, read by a guest of the test's own signed in as the customer.
        private static JsonArray Reservations(string email)
        {
            var token = Guid.NewGuid().ToString("N");
            // Guest creation takes no API headers; the random secret token becomes the key for the
            // calls that follow.
            var guest = Send(HttpMethod.Post, "/guest-api/guests", null, null, "{\"secretToken\":\"" + token + "\"}");
            var id = (string)guest["id"];
            // Logs the new guest in with the customer's email and the shared password; the reply
            // carries the customer's id, which the search needs.
            var login = Send(HttpMethod.Post, $"/guest-api/guests/{id}/login", id + ":" + token, email, null);
            var found = Send(HttpMethod.Get, $"/reservation-api/reservations/search/findByCustomerId?customerId={login["customer"]["id"]}", id + ":" + token, email, null);
            // With no reservations, the search reply lacks _embedded.reservations, so an empty
            // array is returned and callers can assert Empty.
            return found["_embedded"]?["reservations"]?.AsArray() ?? new JsonArray();
        }

        /// <summary>
        /// guest is "id:token"; when it is given, that pair and the customer's email and password
        /// go in the API headers, and when it is null the request is sent with no credentials.
        /// </summary>
        private static JsonNode Send(HttpMethod method, string path, string guest, string email, string json)
        {
            var request = new HttpRequestMessage(method, Phone.Server + path);
            if (guest != null)
            {
                request.Headers.Add("x-api-username", guest.Split(':')[0]);
                request.Headers.Add("x-api-key", guest.Split(':')[1]);
                request.Headers.Add("x-api-customer", email);
                request.Headers.Add("x-api-password", Password);
            }
            if (json != null) request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var response = http.SendAsync(request).Result;
            // Any non-2xx reply throws here, so a refused API call fails the test rather than
            // returning null data.
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// query is passed as given, such as status=COMPLETED, with any extra fields URL-encoded by
        /// the caller.
        /// </summary>
        private static void StoreTeam(JsonNode reservation, string query) =>
            http.PostAsync($"{Phone.Server}/admin/reservations/{reservation["id"]}/status?{query}", null).Result.EnsureSuccessStatusCode();

        // Reserves the product at index in the given size; a first reservation ends on the reservations page.
        private static string Reserve(Phone phone, int index, int size)
        {
            OpenProduct(phone, index);
            ChooseSize(phone, size);
            phone.Do("tap \"Reserve in Store\"");
            // The popup only follows a customer's first reservation, so this helper suits only a
            // test's first Reserve on a signed-in phone.
            var screen = WaitFor(phone, "FirstReservationPopupPage");
            Assert.Contains("Thanks for placing your first reservation!", screen);
            return phone.Do("tap OK");
        }

        [Fact]
        public void ProductDetail_ChooseOptions_ProductInfo_BuyOnline_Promotion()
        {
            using var phone = Phone.Onboarded(gender: "Men");
            var detail = OpenProduct(phone, 1);
            Assert.Contains("ProductName Label \"Slim Straight Jeans\"", detail);
            Assert.Contains("Label \"Denim Days\"", detail);
            Assert.Contains("Price Label \"$54.95\"", detail);

            // Jeans have a waist and a length selector instead of a single size selector: four
            // waists and two lengths.
            var options = phone.Do("tap Waist");
            Assert.Contains("CollectionView \"Waist selection container\" (4 items)", options);
            Assert.Contains("CollectionView \"Length selection container\" (2 items)", options);
            phone.Do("pick \"Waist selection container\" 1");
            // With only a waist chosen, Select alerts and keeps the picker open; once a length is
            // picked as well, Select closes it.
            Assert.Contains("ALERT:  Please select a size.", phone.Do("tap Select"));
            phone.Do("answer OK");
            phone.Do("pick \"Length selection container\" 0");
            detail = phone.Do("tap Select");
            Assert.Contains("AccessibleLabel \"Waist: 32\"", detail);
            // Waist row 1 and length row 0 show as 32 and 30 on the detail page.
            Assert.Contains("AccessibleLabel \"Length: 30\"", detail);

            var info = phone.Do("tap \"Product Details\"");
            Assert.Contains("SelectableLabel \"Item # 3103\"", info);
            Assert.Contains("SelectableLabel \"Slim through the thigh with a straight leg.\"", info);
            // "opened:" lines show links the app sent outside itself; only the part before the
            // query is checked.
            Assert.Contains("opened: " + Phone.Server + "/site/shop/prd-3103?", phone.Do("tap \"View on shop.example\""));
            Assert.Contains("ProductDetailPage", phone.Do("tap Back"));
            Assert.Contains("opened: " + Phone.Server + "/site/shop/prd-3103?", phone.Do("tap \"Buy Online\""));

            var promotion = phone.Do("tap \"Denim Days\"");
            Assert.Contains("(PromotionDetailPage)", promotion);
            Assert.Contains("Take 25% off selected jeans", promotion);
        }

        [Fact]
        public void Reserve_SignInFromTheButton_NoSizeThenSize_ContactDetails_ReservationOnServer()
        {
            var email = NewCustomer(withPhone: false);
            using var phone = Phone.Onboarded(gender: "Men");
            OpenProduct(phone, 0);
            // A signed-out phone cannot reserve; the alert leads to login, and a successful
            // sign-in returns to the same product page.
            Assert.Contains("ALERT: Place Reservations Ready to place a reservation? Log in to get started", phone.Do("tap \"Reserve in Store\""));
            Assert.Contains("(LoginPage)", phone.Do("answer \"Log In\""));
            phone.Do("type EmailEntry " + email);
            Assert.Contains("ProductDetailPage", phone.Do("type PasswordEntry " + Password));

            // The harmless mistake: reserving before choosing a size.
            Assert.Contains("ALERT:  Please select an available color and size.", phone.Do("tap \"Reserve in Store\""));
            phone.Do("answer OK");
            Assert.Contains("AccessibleLabel \"Size: M\"", ChooseSize(phone, 1));
            // Neither the size alert nor choosing a size has sent anything to the server yet.
            Assert.Empty(Reservations(email));

            var contact = phone.Do("tap \"Reserve in Store\"");
            Assert.Contains("Your name and phone number are required to place a reservation.", contact);
            Assert.Contains("Entry \"\" (placeholder: Phone Number)", contact);
            // Typing the phone number saves the contact details and goes on to reserve; WaitFor
            // covers the popup's delay.
            phone.Do("type PhoneEntry 3125550177");
            var popup = WaitFor(phone, "FirstReservationPopupPage");
            Assert.Contains("Thanks for placing your first reservation!", popup);
            var list = phone.Do("tap OK");
            Assert.Contains("== Reservations (ReservationsPage) ==", list);
            Assert.Contains("[0] Classic Pocket Tee | Created: ", list);
            Assert.Contains("| Pending | Black / Size: M |", list);

            var held = Assert.Single(Reservations(email));
            Assert.Equal("CREATED", (string)held["status"]);
            // Product index 0 in the carousel is held as product 3101 at the default Chicago
            // store, 102.
            Assert.Equal("3101", (string)held["productId"]);
            Assert.Equal(102, (int)held["store"]);
            var customers = JsonNode.Parse(http.GetStringAsync(Phone.Server + "/admin/customers").Result).AsArray();
            // The phone number typed in the reservation flow is saved on the customer record.
            Assert.Equal("3125550177", (string)customers.Single(c => (string)c["emailAddress"] == email)["phone"]);
        }

        [Fact]
        public void Reserve_UnregisteredPushAsksOnce_ThenReservesEitherWay()
        {
            var email = NewCustomer();
            string data;
            using (var first = Phone.Onboarded(gender: "Men", email: email, password: Password)) data = first.Data;
            // The phone's push registration never went through.
            var prefs = Directory.GetFiles(Path.Combine(data, "shared_prefs"), "*.json").Single();
            var settings = JsonNode.Parse(File.ReadAllText(prefs));
            // The flag is checked as true first, so the edit below really turns it off.
            Assert.True((bool)settings["registeredForRemoteNotifications"]);
            settings["registeredForRemoteNotifications"] = false;
            File.WriteAllText(prefs, settings.ToJsonString());

            using var phone = new Phone(data);
            OpenProduct(phone, 2);
            ChooseSize(phone, 0);
            var prompt = phone.Do("tap \"Reserve in Store\"");
            Assert.Contains("(NotificationsRepromptPopup)", prompt);
            Assert.Contains("Turn on notifications to know when your reservation is ready for pickup.", prompt);
            // Nothing is held while the reprompt is showing; the reservation is placed once the
            // reprompt is answered, here with "No, thanks.".
            Assert.Empty(Reservations(email));
            Assert.Contains("Thanks for placing your first reservation!", phone.Do("tap \"No, thanks.\""));
            Assert.Contains("[0] Oxford Shirt |", phone.Do("tap OK"));
            Assert.Equal("3102", (string)Assert.Single(Reservations(email))["productId"]);

            // Asked once: the next reservation goes straight through.
            phone.Do("back");
            // Two backs leave the reservations list and the product page, back to the home
            // carousel.
            phone.Do("back");
            OpenProduct(phone, 0);
            ChooseSize(phone, 1);
            var list = phone.Do("tap \"Reserve in Store\"");
            Assert.Contains("== Reservations (ReservationsPage) ==", list);
            Assert.Contains("Classic Pocket Tee |", list);
            // A second reservation shows the list directly, and a refreshed screen still has no
            // first-reservation popup.
            Assert.DoesNotContain("FirstReservationPopupPage", phone.Do("show"));
            Assert.Equal(2, Reservations(email).Count);
        }

        [Fact]
        public void Reserve_ServerRefusesAndSoldOutSize()
        {
            var email = NewCustomer();
            // Onboarded picks store 0 of the St. Louis results, which the comments here call
            // Gateway Mall.
            using var phone = Phone.Onboarded("St. Louis", gender: "Men", email: email, password: Password);
            OpenProduct(phone, 0);
            // Black S is sold out at Gateway Mall.
            Assert.Contains("ALERT:  Please select an available color and size.", ChooseSize(phone, 0));
            phone.Do("answer OK");
            // The picker stays open after the sold-out alert, so another size can be picked and
            // confirmed without reopening it.
            phone.Do("pick \"Size selection container\" 1");
            Assert.Contains("AccessibleLabel \"Size: M\"", phone.Do("tap Select"));

            // Gateway Mall takes no reservations: the server's validation message, and nothing is held.
            Assert.Contains("ALERT:  Gateway Mall is not taking reservations right now.", phone.Do("tap \"Reserve in Store\""));
            // After the server's refusal, the detail page still offers Reserve in Store.
            Assert.Contains("button Button [Reserve in Store]", phone.Do("answer OK"));
            Assert.Empty(Reservations(email));
        }

        [Fact]
        public void ProductOptions_ColorRequired_AndNotInYourStore()
        {
            using var phone = Phone.Onboarded(gender: "Men");
            OpenProduct(phone, 2);
            phone.Do("tap Size");
            phone.Do("pick \"Color selection container\" 0");
            // After this color pick, Select still alerts for a color; the test then closes the
            // picker without choosing.
            Assert.Contains("ALERT:  Please select a color.", phone.Do("tap Select"));
            phone.Do("answer OK");
            phone.Do("tap Back");
            Assert.Contains("[1] White, , button", phone.Do("tap x2"));
            Assert.Contains("Label \"White\"", phone.Do("pick CollectionView 1"));

            // A favourite from Lakeshore Place opened at Gateway Mall, which does not carry it.
            Assert.Contains("\"Favorited, Oxford Shirt\"", phone.Do("tap favoritesButton"));
            phone.Do("tap Back");
            phone.Do("tap PROFILE");
            phone.Do("tap \"Change Store\"");
            phone.Do("type SearchBar St. Louis");
            phone.Do("pick LocationView 0");
            // Two picks in a row: the first chooses St. Louis, the second its first store.
            phone.Do("pick LocationView 0");
            phone.Do("tap FAVORITES");
            phone.Do("pick FavoritesCollectionView 0");
            phone.Do("tap \"Open Product Details\"");
            phone.Do("tap Size");
            // The favourite opens at the new store, and Select alerts that the item is not carried
            // there.
            Assert.Contains("ALERT:  This item is not currently available in your store.", phone.Do("tap Select"));
        }

        [Fact]
        public void Reservations_GroupedByStore_Filter_Response_StoreInfo_Product()
        {
            var email = NewCustomer();
            using var phone = Phone.Onboarded(gender: "Men", email: email, password: Password);
            var placed = Reserve(phone, 2, 0);
            // The Closed label is optional in the pattern, so the match holds whether or not that
            // label is shown for the store.
            Assert.Matches("Label \"Lakeshore Place\"\\s+(Label \"Closed\"\\s+)?\\[0\\] Oxford Shirt \\|.*\\| Pending \\| Light Blue / Size: S \\| Special Request", placed);
            // CONFIRMED with a store response; %20 encodes the spaces in the message.
            StoreTeam(Assert.Single(Reservations(email)), "status=CONFIRMED&response=Held%20at%20the%20register%20for%20you");

            phone.Do("back");
            phone.Do("back");
            phone.Do("tap RESERVATIONS");
            Assert.Contains("ACTION SHEET:", phone.Do("tap Recent"));
            // The Completed filter shows its empty-state button, since the one reservation is not
            // completed.
            Assert.Contains("Button [You have no Completed reservations.]", phone.Do("answer Completed"));
            phone.Do("tap Completed");
            var recent = phone.Do("answer Recent");
            Assert.Contains("toolbar: Recent", recent);
            // A CONFIRMED reservation shows as Ready for Pickup, with the store's response beside
            // it.
            Assert.Contains("| Ready for Pickup | Light Blue / Size: S | Teammate Response: | Held at the register for you", recent);

            // Tapping the response opens it in full as an alert.
            Assert.Contains("ALERT:  Held at the register for you", phone.Do("tap \"Teammate Response\""));
            phone.Do("answer OK");
            var store = phone.Do("tap \"Lakeshore Place\"");
            Assert.Contains("(StoreInfoPage)", store);
            Assert.Contains("Label \"835 N Michigan Ave / Chicago, IL 60611 / (312) 555-0102\"", store);
            phone.Do("tap Close");

            Assert.Contains("\"Not Favorited, Oxford Shirt\"", phone.Do("tap \"Product Image, Oxford Shirt\""));
            // With a reservation already held, the detail page shows Reserved instead of Reserve
            // in Store, and that button opens the list.
            Assert.Contains("button Button [Reserved]", phone.Do("tap \"Open Product Details\""));
            Assert.Contains("== Reservations (ReservationsPage) ==", phone.Do("tap Reserved"));
        }

        [Fact]
        public void CancelAndNote_NoLeavesItThenYesCancels()
        {
            var email = NewCustomer();
            using var phone = Phone.Onboarded(gender: "Men", email: email, password: Password);
            // Product 0 in size row 1: Classic Pocket Tee in M.
            Reserve(phone, 0, 1);

            var note = phone.Do("tap \"Special Request\"");
            Assert.Contains("(ReservationNotePage)", note);
            phone.Do("type Editor Please hold it at the front desk");
            Assert.Contains("| Pending | Black / Size: M | Please hold it at the front desk", phone.Do("tap Save"));
            // The saved note reaches the server, not only the cell on screen.
            Assert.Equal("Please hold it at the front desk", (string)Assert.Single(Reservations(email))["note"]);

            // Tapping a Pending status offers to cancel, quoting the product name.
            Assert.Contains("ALERT:  Are you sure you want to cancel your \"Classic Pocket Tee\" reservation?", phone.Do("tap Pending"));
            // The harmless mistake: answering No leaves the reservation as it was.
            Assert.Contains("| Pending |", phone.Do("answer \"No, leave as is.\""));
            Assert.Equal("CREATED", (string)Assert.Single(Reservations(email))["status"]);

            phone.Do("tap Pending");
            Assert.Contains("Button [You have no Recent reservations.]", phone.Do("answer \"Yes, cancel this reservation.\""));
            var cancelled = Assert.Single(Reservations(email));
            Assert.Equal("CANCELED_BY_GUEST", (string)cancelled["status"]);
            // A guest cancel also marks the reservation cleared, which is why Recent becomes empty
            // at once.
            Assert.True((bool)cancelled["cleared"]);
            phone.Do("tap Recent");
            // The Cancelled filter still lists it.
            Assert.Contains("| Cancelled | Black / Size: M", phone.Do("answer Cancelled"));
        }

        [Fact]
        public void ReservationCell_NoteRefusedShowsServerMessage_ClearAsksThenClears()
        {
            var email = NewCustomer();
            using var phone = Phone.Onboarded(gender: "Men", email: email, password: Password);
            Reserve(phone, 2, 1);
            phone.Do("tap \"Special Request\"");
            // 260 characters, over the 250 that the server's message allows.
            phone.Do("type Editor " + new string('x', 260));
            // The server's validation message comes as an alert over the note, which stays open.
            Assert.Contains("ALERT:  Keep your note under 250 characters.", phone.Do("tap Save"));
            Assert.Contains("(ReservationNotePage)", phone.Do("answer OK"));
            // The refused note was not stored; the field is still null on the server.
            Assert.Null(Assert.Single(Reservations(email))["note"]);
            phone.Do("tap Close");

            // Picked up: no longer cancellable, so the status offers to clear it from recent.
            StoreTeam(Assert.Single(Reservations(email)), "status=COMPLETED");
            phone.Do("tap Recent");
            phone.Do("answer Completed");
            phone.Do("tap Completed");
            // The filter goes to Completed and back to Recent before the completed status is
            // checked.
            var recent = phone.Do("answer Recent");
            Assert.Contains("| Completed | Light Blue / Size: M", recent);
            Assert.Contains("ALERT:  Clear \"Oxford Shirt\" from recent reservations?", phone.Do("tap \"Status: Completed\""));
            Assert.Contains("| Completed |", phone.Do("answer No"));
            // Answering No leaves the reservation uncleared on the server.
            Assert.False((bool)Assert.Single(Reservations(email))["cleared"]);
            phone.Do("tap \"Status: Completed\"");
            Assert.Contains("Button [You have no Recent reservations.]", phone.Do("answer Yes"));
            var cleared = Assert.Single(Reservations(email));
            Assert.True((bool)cleared["cleared"]);
            // Clearing changes only the cleared flag; the status stays COMPLETED.
            Assert.Equal("COMPLETED", (string)cleared["status"]);
        }

        [Fact]
        public void StoreInfo_HoursCallAndDirections()
        {
            using var phone = Phone.Onboarded(gender: "Men");
            phone.Do("tap PROFILE");
            var info = phone.Do("tap \"Store Info\"");
            Assert.Contains("== Store Details (StoreInfoPage) ==", info);
            Assert.Contains("Label \"Lakeshore Place\"", info);
            // \s+ allows for the line break between the day label and its hours label.
            Assert.Matches("Label \"Monday\"\\s+Label \"9:00 AM - 10:00 PM\"", info);
            Assert.Matches("Label \"Sunday\"\\s+Label \"10:00 AM - 8:00 PM\"", info);
            Assert.Contains("opened: tel:3125550102", phone.Do("tap Call"));
            // The Call and Directions buttons open tel: and geo: links built from the store's
            // number, coordinates and name.
            Assert.Contains("opened: geo:41.8925,-87.6244?q=Northwind+Lakeshore+Place", phone.Do("tap Directions"));
            Assert.Contains("(ProfilePage)", phone.Do("tap Close"));
        }

        [Fact]
        public void SignedOut_ReservationsTabAsksToLogIn()
        {
            using var phone = Phone.Onboarded(gender: "Men");
            var tab = phone.Do("tap RESERVATIONS");
            Assert.Contains("Ready to place a reservation? Log in with your shop.example account to get started!", tab);
            // Signed out, the tab shows the login prompt and none of the empty-list messages.
            Assert.DoesNotContain("You have no", tab);
            Assert.Contains("(LoginPage)", phone.Do("tap \"Log in\""));
        }
    }
}
