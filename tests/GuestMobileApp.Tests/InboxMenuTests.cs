/*
 * End-to-end tests for the notification inbox and its settings, push notification links, push
 * token registration, promotions, the main menu pages, contact and feedback forms, and the
 * developer page. Each test onboards a simulated phone, drives it with text commands, and checks
 * both the screen text and the server's admin views of the guest and its messages. Notify seeds
 * inbox notifications through the admin API, Guest and Messages read back what the app stored, and
 * WaitFor polls for effects that land asynchronously. Some tests read files from the phone's data
 * folder, such as the push token and CMS caches.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace GuestMobileApp.Tests
{
    // Jobs 21, 23-25, 27-29: notification inbox and settings, push links, push token, promotions, main menu,
    // contact us and feedback, the developer page.
    public class InboxMenuTests
    {
        /// <summary>
        /// Shared by every test; calls block on .Result.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Parses the whole response as JSON, so the path must return a JSON document.
        /// </summary>
        private static JsonElement Get(string path) => JsonDocument.Parse(http.GetStringAsync(Phone.Server + path).Result).RootElement;

        private static JsonElement Guest(string id) => Get("/admin/guests/" + id);

        /// <summary>
        /// The query is appended as given, so callers must URL-encode it themselves, as the '+' for
        /// spaces does.
        /// </summary>
        private static void Notify(string guestId, string query) =>
            http.PostAsync($"{Phone.Server}/admin/notifications?guestId={guestId}&{query}", null).Result.EnsureSuccessStatusCode();

        /// <summary>
        /// Messages from all guests come back, so results are filtered to this guest; other tests'
        /// messages do not leak in.
        /// </summary>
        private static JsonElement[] Messages(string guestId) =>
            Get("/admin/messages").EnumerateArray().Where(m => m.GetProperty("guestId").GetString() == guestId).ToArray();

        /// <summary>
        /// The token is read from a file in the phone's data folder; File.ReadAllText throws if the
        /// file is missing.
        /// </summary>
        private static string Token(Phone phone) => File.ReadAllText(Path.Combine(phone.Data, "firebase", "iid-token"));

        // A screen without the command echoed above it.
        private static string Body(string screen) => screen.Substring(screen.IndexOf('\n') + 1);

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to fifty times, 100 ms apart, for about five seconds. The final Assert
            // evaluates the condition once more, so a condition that turns true on the last wait
            // still passes.
            for (int i = 0; i < 50 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void Inbox_ListsTheServersNotificationsAndOpensWhereEachPoints()
        {
            using var phone = Phone.Onboarded();
            var gid = phone.GuestId();
            // Three notifications with different categories; each one should open a different
            // page.
            Notify(gid, "title=New&text=New+arrivals+are+in&category=productArrivals&gender=Men");
            Notify(gid, "title=Sale&text=Back+to+school&category=promotion&promotionId=2");
            Notify(gid, "title=Done&text=Thanks+for+picking+up&category=reservationStatus&status=COMPLETED");

            phone.Do("tap PROFILE");
            var inbox = phone.Do("tap Notifications");
            Assert.Contains("NotificationsList ListView (3 items)", inbox);
            // The inbox lists newest first, so the notification sent last is at index 0.
            Assert.Matches("\\[0\\] Thanks for picking up[^\\n]*\\n *\\[1\\] Back to school[^\\n]*\\n *\\[2\\] New arrivals are in", inbox);

            // Index 1 is promotion 2, whose detail text is checked.
            var promotion = phone.Do("pick NotificationsList 1");
            Assert.Contains("(PromotionDetailPage)", promotion);
            Assert.Contains("New tees, tops and joggers for kids", promotion);
            Assert.Contains("NotificationsPage", phone.Do("back"));

            // The completed-status notification switches to the reservations tab filtered to
            // Completed.
            var reservations = phone.Do("pick NotificationsList 0");
            Assert.Contains("[RESERVATIONS]", reservations);
            Assert.Contains("toolbar: Completed", reservations);

            // Tapping that notification left the profile, so the inbox has to be reopened before
            // the third item can be picked.
            phone.Do("tap PROFILE");
            phone.Do("tap Notifications");
            // The inbox opens new arrivals in the home gender, not the notification's.
            var browse = phone.Do("pick NotificationsList 2");
            Assert.Contains("(ProductBrowsePage)", browse);
            // Women is asserted although the notification named Men.
            Assert.Contains("Filters | Women", browse);
        }

        [Fact]
        public void NotificationSettings_GenderAndSwitchesAreSavedOnTheServer()
        {
            using var phone = Phone.Onboarded();
            var gid = phone.GuestId();
            phone.Do("tap PROFILE");
            // A new guest starts with an empty inbox.
            Assert.Contains("You have no notifications at this time.", phone.Do("tap Notifications"));

            var settings = phone.Do("tap Settings");
            // Defaults for a new guest: gender Women, new arrivals off, reservation updates on.
            Assert.Contains("[0] Gender Preference | Women", settings);
            Assert.Contains("[1] New Arrivals | OFF", settings);
            Assert.Contains("[2] Reservation Updates | ON", settings);
            // The first Switch is New Arrivals; turning it on should add productArrivals to the
            // server's enabled preferences.
            Assert.Contains("[1] New Arrivals | ON", phone.Do("tap Switch"));
            // Picking index 1 of the gender choices gives Men.
            Assert.Contains("[0] Gender Preference | Men", phone.Do("pick GenderCell 1"));

            var guest = Guest(gid);
            Assert.Contains("productArrivals", guest.GetProperty("enabledPreferences").EnumerateArray().Select(p => p.GetString()));
            Assert.Equal("Men", guest.GetProperty("preferences").GetProperty("gender")[0].GetString());

            // Going back and reopening Settings shows the saved values are reloaded, not only kept
            // on the screen.
            phone.Do("back");
            var again = phone.Do("tap Settings");
            Assert.Contains("[0] Gender Preference | Men", again);
            Assert.Contains("[1] New Arrivals | ON", again);
        }

        [Fact]
        public void Push_OpensWhatTheNotificationNames()
        {
            // The guest's own gender is Men, so a push naming Women shows which one wins.
            using var phone = Phone.Onboarded(gender: "Men");
            var browse = phone.Do("notify category=productArrivals gender=Women");
            Assert.Contains("(ProductBrowsePage)", browse);
            Assert.Contains("Filters | Women", browse);
            Assert.DoesNotContain("!! ", browse);
            // Without a gender it names, new arrivals open in the guest's own.
            Assert.Contains("Filters | Men", phone.Do("notify category=productArrivals"));

            var detail = phone.Do("notify category=promotion promotionId=1");
            Assert.DoesNotContain("!! ", detail);
            Assert.Contains("Denim Days: 25% Off Jeans and Jackets (PromotionDetailPage)", detail);
            Assert.Contains("Promotions (PromotionsPage)", phone.Do("back"));

            // A promotion push without an id opens the promotions list instead of a detail page.
            Assert.Contains("Promotions (PromotionsPage)", phone.Do("notify category=promotion"));

            // A push with only a status, and no category, still opens reservations, filtered to
            // the cancelled-by-store state.
            var reservations = phone.Do("notify status=CANCELED_BY_STORE");
            Assert.Contains("[RESERVATIONS]", reservations);
            Assert.Contains("toolbar: Cancelled", reservations);

            // Harmless mistake: a category the app does not know changes nothing.
            Assert.Equal(Body(reservations), Body(phone.Do("notify category=weather")));
        }

        [Fact]
        public void Push_AtStartOpensThePromotionAndAnUnknownOneShowsNoProducts()
        {
            using var phone = Phone.Onboarded();
            // Back on the first page closes the app, so the next push starts it.
            Assert.Contains("the app is not running", phone.Do("back"));
            var detail = phone.Do("notify category=promotion promotionId=2");
            Assert.Contains("Back to School: Kids' Styles from $12.95 (PromotionDetailPage)", detail);
            Assert.Contains("[BROWSE ALL]", detail);

            // An id the server does not know gives a not-found page with neither browse button.
            var missing = phone.Do("notify category=promotion promotionId=99");
            Assert.Contains("Promotion Not Found (PromotionDetailPage)", missing);
            Assert.DoesNotContain("BROWSE ALL", missing);
            Assert.DoesNotContain("Show All", missing);
        }

        [Fact]
        public void PushToken_StandsOnTheServerAndARefreshReplacesIt()
        {
            // Onboarding with notify on registers for remote notifications, so a device token
            // exists on the server from the start.
            using var phone = Phone.Onboarded(notify: true);
            var gid = phone.GuestId();
            var first = Token(phone);
            Assert.Equal(first, Guest(gid).GetProperty("deviceToken").GetString());
            // The server stores this setting as the string "True", not a JSON boolean.
            Assert.Equal("True", Guest(gid).GetProperty("settings").GetProperty("registeredForRemoteNotifications").GetString());

            phone.Do("tap Menu");
            // Menu item 11 is the developer page, which has the token refresh button.
            phone.Do("pick MenuView 11");
            phone.Do("tap \"Refresh NotificationToken\"");
            // The file may not exist yet while the token is refreshed, so existence is checked
            // before reading. The pattern captures the token once, then requires it to differ from
            // the first and to match the server's record.
            WaitFor(() => File.Exists(Path.Combine(phone.Data, "firebase", "iid-token")) && Token(phone) is var token
                && token != first && Guest(gid).GetProperty("deviceToken").GetString() == token);
        }

        [Fact]
        public void Promotions_ListDetailCarouselAndShopAll()
        {
            using var phone = Phone.Onboarded();
            phone.Do("tap Menu");
            var list = phone.Do("pick MenuView 0");
            // Two promotions are set up on the server.
            Assert.Contains("PromotionsCollectionView CollectionView (2 items)", list);
            Assert.Contains("[0] Denim Days: 25% Off Jeans and Jackets, button", list);
            Assert.Contains("[1] Back to School: Kids' Styles from $12.95, button", list);

            var detail = phone.Do("pick PromotionsCollectionView 0");
            Assert.Contains("Take 25% off selected jeans and denim jackets", detail);
            Assert.DoesNotContain("!! ", detail);
            Assert.Contains("Button [MEN]", detail);
            Assert.Contains("Content CollectionView (2 items)", detail);
            // A link in the promotion opens outside the app; the page stays.
            var careers = phone.Do($"open {Phone.Server}/site/careers");
            Assert.Contains("opened: " + Phone.Server + "/site/careers", careers);
            Assert.Contains("Take 25% off selected jeans and denim jackets", careers);

            // MEN filters the promotion's products, so BROWSE ALL opens men's items only: the
            // jeans appear and the shirt does not.
            phone.Do("tap MEN");
            var browse = phone.Do("tap \"BROWSE ALL\"");
            Assert.Contains("(ProductBrowsePage)", browse);
            Assert.Contains("Filters | Men", browse);
            Assert.Contains("Slim Straight Jeans", browse);
            Assert.DoesNotContain("Oxford Shirt", browse);
        }

        [Fact]
        public void MainMenu_EachOptionOpensItsPageOrUrl()
        {
            using var phone = Phone.Onboarded();
            phone.Do("tap Menu");
            var s = Phone.Server;
            // Links opened outside the app leave the menu showing, so these picks need no back
            // between them.
            Assert.Contains("opened: " + s + "/site/careers", phone.Do("pick MenuView 2"));
            Assert.Contains("opened: " + s + "/site/gift-cards", phone.Do("pick MenuView 4"));
            Assert.Contains("opened: " + s + "/site/privacy", phone.Do("pick MenuView 7"));
            Assert.Contains("opened: " + s + "/site/do-not-sell", phone.Do("pick MenuView 10"));
            // This entry shows a page, so back is needed before the next pick.
            Assert.Contains("Your store on Instagram: @", phone.Do("pick MenuView 5"));
            phone.Do("back");
            Assert.Contains("WebView " + s + "/site/terms: Terms and Conditions", phone.Do("pick MenuView 8"));
            phone.Do("back");
            Assert.Contains("WebView " + s + "/site/accessibility: Accessibility Statement", phone.Do("pick MenuView 9"));
            phone.Do("back");
            Assert.Contains("Contact Us (ContactUsPage)", phone.Do("pick MenuView 3"));
            phone.Do("back");
            Assert.Contains("Feedback (FeedbackPage)", phone.Do("pick MenuView 6"));
            phone.Do("back");
            // Item 1 opens a submenu; the next three picks use indices of that submenu, not the
            // main menu.
            Assert.Contains("(IxdeliaCardMenuPage)", phone.Do("pick MenuView 1"));
            Assert.Contains("opened: " + s + "/site/card/account", phone.Do("pick MenuView 0"));
            Assert.Contains("opened: " + s + "/site/card/apply", phone.Do("pick MenuView 1"));
            Assert.Contains("opened: " + s + "/site/card/benefits", phone.Do("pick MenuView 2"));
        }

        [Fact]
        public void ContactUsAndFeedback_SendTheirMessagesToTheServer()
        {
            using var phone = Phone.Onboarded();
            var gid = phone.GuestId();
            phone.Do("tap Menu");
            var contact = phone.Do("pick MenuView 3");
            Assert.Contains("mallNameLabel AccessibleLabel \"Lakeshore Place\"", contact);
            // The store's phone comes from the store chosen at onboarding.
            Assert.Contains("opened: tel:3125550102", phone.Do("tap Call"));
            phone.Do("type FirstNameEntry Ann");
            phone.Do("type LastNameEntry Lee");
            phone.Do("type EmailEntry ann@example.com");
            phone.Do("type MessageEditor Is the denim sale on this weekend?");
            Assert.Contains("Thank you for contacting us!", phone.Do("tap Send"));
            // Single requires exactly one message from this guest so far; the store number records
            // which store it went to.
            var sent = Messages(gid).Single();
            Assert.Equal("contactus", sent.GetProperty("kind").GetString());
            Assert.Equal("Is the denim sale on this weekend?", sent.GetProperty("message").GetString());
            Assert.Equal(102, sent.GetProperty("storeNumber").GetInt32());
            // Send Another Message resets the form to an empty editor.
            Assert.Contains("MessageEditor Editor \"\"", phone.Do("tap \"Send Another Message\""));

            phone.Do("back");
            phone.Do("pick MenuView 6");
            phone.Do("type EmailEntry ann@example.com");
            phone.Do("type FeedbackEditor More filters please");
            Assert.Contains("Thank you for your feedback!", phone.Do("tap Send"));
            // The contact message is still stored, so the lookup is narrowed by kind.
            var feedback = Messages(gid).Single(m => m.GetProperty("kind").GetString() == "feedback");
            Assert.Equal("More filters please", feedback.GetProperty("feedback").GetString());
        }

        [Fact]
        public void ContactUsAndFeedback_ClosedStoreAndServerValidationTakeTheDefaultPaths()
        {
            // Store 2 makes the contact page fall back to its default text, and the call button
            // uses a general number in place of a store's.
            using var phone = Phone.Onboarded(store: 2);
            var gid = phone.GuestId();
            phone.Do("tap Menu");
            var contact = phone.Do("pick MenuView 3");
            Assert.Contains("Go to your profile and select a store.", contact);
            Assert.DoesNotContain("3125550102", contact);
            Assert.Contains("opened: tel:18005550199", phone.Do("tap Call"));

            // Harmless mistake: the message left empty.
            phone.Do("type FirstNameEntry Ann");
            phone.Do("type LastNameEntry Lee");
            phone.Do("type EmailEntry ann@example.com");
            Assert.Contains("ALERT:  Please enter a message.", phone.Do("tap Send"));
            // Dismissing the alert keeps what was typed and the Send button, so the form can be
            // fixed and sent again.
            var after = phone.Do("answer OK");
            Assert.Contains("Entry \"Ann\"", after);
            // Carriage returns are removed so the match on the line ending does not depend on the
            // phone's line endings.
            Assert.Contains("Button [Send]\n", after.Replace("\r", ""));
            Assert.Empty(Messages(gid));

            phone.Do("back");
            phone.Do("pick MenuView 6");
            // No email is typed, so client-side checking refuses Send and nothing reaches the
            // server.
            phone.Do("type FeedbackEditor No email given");
            Assert.Contains("ALERT:  Please enter a valid email address.", phone.Do("tap Send"));
            Assert.DoesNotContain("Thank you", phone.Do("answer OK"));
            Assert.Empty(Messages(gid));
        }

        [Fact]
        public void Inbox_ShowsTheNewestTwentyAndTheUnseenCountClearsOnResume()
        {
            using var phone = Phone.Onboarded();
            var gid = phone.GuestId();
            // Twenty-one promotion notifications, one more than the inbox shows.
            for (int i = 1; i <= 21; i++) Notify(gid, "category=promotion&text=Offer+" + i);
            Assert.Equal(21, Guest(gid).GetProperty("unseenNotifications").GetInt32());

            // Sleeping and resuming the app resets the server's unseen count from 21 to 0.
            phone.Do("sleep");
            phone.Do("resume");
            Assert.Equal(0, Guest(gid).GetProperty("unseenNotifications").GetInt32());

            phone.Do("tap PROFILE");
            var inbox = phone.Do("tap Notifications");
            Assert.Contains("NotificationsList ListView (20 items)", inbox);
            Assert.Contains("[0] Offer 21 |", inbox);
            Assert.Contains("[19] Offer 2 |", inbox);
            // The trailing " |" keeps "Offer 1 |" from matching inside "Offer 11 |" or "Offer 21
            // |"; the oldest offer is dropped from the twenty shown.
            Assert.DoesNotContain("Offer 1 |", inbox);
        }

        [Fact]
        public void DeveloperPage_CommandsChangeWhatTheySay()
        {
            // Not a using declaration: phone.Data is still needed after the phone is disposed, to
            // reopen the app below.
            var phone = Phone.Onboarded(location: "41.89,-87.62");
            var gid = phone.GuestId();
            try
            {
                phone.Do("tap Menu");
                var page = phone.Do("pick MenuView 11");
                Assert.Contains("guestId Entry \"" + gid + "\"", page);
                Assert.Contains("apiUrl Label \"" + Phone.Server + "\"", page);
                Assert.Matches("Label \"Latitude\"\\s+Label \"41\\.89\"\\s+Label \"Longitude\"\\s+Label \"-87\\.62\"", page);
                // Update Location re-reads the same fixed location, so the latitude stays as set
                // at onboarding.
                Assert.Contains("Label \"41.89\"", phone.Do("tap \"Update Location\""));
                var cms = Path.Combine(phone.Data, "cache", "cmsContent");
                // The content cache must already hold files, or the checks that clearing empties
                // it would prove nothing.
                Assert.NotEmpty(Directory.GetFiles(cms));

                Assert.Contains("ALERT:  Cleared CMS content cache.", phone.Do("tap \"Clear CMS Content Cache\""));
                Assert.Empty(Directory.GetFiles(cms));
                Assert.Contains("Label \"0.000 MB\"", phone.Do("answer OK"));
                Assert.Contains("ALERT:  Cleared CMS image cache.", phone.Do("tap \"Clear CMS Image Cache\""));
                Assert.Empty(Directory.GetFiles(Path.Combine(phone.Data, "cache", "cmsImages")));
                phone.Do("answer OK");
                Assert.Contains("ALERT:  Cleared all CMS caches.", phone.Do("tap \"Clear All\""));
                phone.Do("answer OK");
                Assert.Contains("Label \"0.00 MB\"", phone.Do("tap \"Clear Cache\""));

                phone.Do("tap \"Reset ViewedFirstReservationMessage\"");
                // The reset is written to the guest's settings on the server, stored as the string
                // "False".
                Assert.Equal("False", Guest(gid).GetProperty("settings").GetProperty("viewedFirstReservationMessage").GetString());

                phone.Do("tap \"Send Test Event\"");
                phone.Do("tap \"Send Test Error\"");
                // The event and the handled error show up in the phone log only later, so they are
                // polled rather than checked at once.
                WaitFor(() => phone.Log.Contains("[AppCenter] event Test Event {test_property=test_value")
                    && phone.Log.Contains("[AppCenter] error NullReferenceException: Object reference not set to an instance of an object. {source=Test handled exception logging}"));

                phone.Do("tap \"Delete store locally\"");
            }
            finally
            {
                // Disposing in finally closes the app even when an assertion fails, before it is
                // reopened on the same data.
                phone.Dispose();
            }
            using var again = new Phone(phone.Data);
            Assert.Contains("(StoreCityZipPage)", again.Screen);
            // Deleting the store only affects the phone: the reopened app asks for a store, yet
            // the server still has store 102.
            Assert.Equal(102, Guest(gid).GetProperty("store").GetInt32());
        }
    }
}
