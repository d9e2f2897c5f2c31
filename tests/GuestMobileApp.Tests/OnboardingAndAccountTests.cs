/*
 * Drives the app through its first run and account screens by sending text commands to a Phone and
 * checking the screen text it prints. The same steps also check the guest and customer records
 * that the server's /admin endpoints return. Reusing a disposed phone's Data directory in a new
 * Phone acts as the app's next launch on the same device. Some tests edit that directory's
 * preferences JSON in between to set up a state, or change a customer's password on the server
 * over HTTP. Guest ids come from the device log through GuestId.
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
    /// <summary>
    /// Issues 8 and 9: first run, home store, notification set-up, launch housekeeping, create account, sign in,
    /// profile and sign out, session handling (jobs.md 1, 4, 5, 30, 3, 2, 18, 26).
    /// </summary>
    public class OnboardingAndAccountTests
    {
        /// <summary>
        /// Latitude,longitude strings that Phone passes to the device as --location; from the
        /// Naperville one, the Current Location tab lists a different store than the Chicago city
        /// search.
        /// </summary>
        private const string Chicago = "41.89,-87.62";
        private const string Naperville = "41.75,-88.15";
        /// <summary>
        /// One client shared by all admin and registration calls; the helpers block on .Result, so
        /// each request completes before the test moves on.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        // Job 1: the tutorial, the anonymous guest made with the phone's own secret token, then login and its Skip.
        [Fact]
        public void FirstRunCreatesTheGuestThenLoginThenSkipLeadsToTheStoreLocator()
        {
            string data, id;
            // The first phone is disposed before the second one starts, so two devices never use
            // the same data directory at once.
            using (var phone = new Phone())
            {
                Assert.Contains("TutorialPage", phone.Screen);
                Assert.Contains("[GOT IT]", phone.Screen);
                // GuestId polls the device log for up to about five seconds, so it also waits for
                // the guest to be made before the admin lookup below.
                id = phone.GuestId();
                var guest = Admin("/admin/guests/" + id);
                // The test expects the setting as the text "True", not as a JSON boolean.
                Assert.Equal("True", (string)guest["settings"]["installed"]);
                // Casting a missing or null node to string gives null, so this holds whether
                // customerId is absent or JSON null.
                Assert.Null((string)guest["customerId"]);

                // Dismissing the tutorial leads to login, which on the first run offers Skip in
                // its toolbar.
                Assert.Contains("== Account Login (LoginPage) ==", phone.Do("tap \"GOT IT\""));
                Assert.Contains("toolbar: Skip", phone.Screen);
                var locator = phone.Do("tap Skip");
                Assert.Contains("StoreCityZipPage", locator);
                Assert.Contains("tabs: [City or Zip] | Current Location", locator);
                // The data directory path is kept past Dispose so the relaunch can reopen the same
                // device state.
                data = phone.Data;
            }

            // The token stays in the phone's keychain: the next start is the same guest, and the server still accepts it.
            using var again = new Phone(data);
            Assert.Contains("TutorialPage", again.Screen);
            // The relaunch reports the same id, so the stored token was reused rather than a
            // second guest being made.
            Assert.Equal(id, again.GuestId());
            Assert.Contains("LoginPage", again.Do("tap \"GOT IT\""));
        }

        // Job 4: a city search that matches nothing, then by city, then later from the profile by location.
        [Fact]
        public void HomeStoreIsChosenByCityThenChangedFromTheProfileByLocation()
        {
            using var phone = new Phone(location: Naperville);
            phone.Do("tap \"GOT IT\"");
            phone.Do("tap Skip");
            // Typing into the search bar returns the results screen at once; a city that matches
            // nothing shows the empty-state text.
            Assert.Contains("No cities matched your search.", phone.Do("type SearchBar Xyzzyville"));
            Assert.Contains("[0] 60611  Chicago, IL", phone.Do("type SearchBar Chicago"));
            // The first pick of row 0 chooses the city and lists its stores; the same pick on the
            // new list chooses the store and moves on.
            Assert.Contains("[0] Lakeshore Place | Store 102", phone.Do("pick LocationView 0"));
            Assert.Contains("SetupNotificationsPage", phone.Do("pick LocationView 0"));
            var info = phone.Do("tap \"Which notifications will I receive?\"");
            Assert.Contains("NotificationInfoPage", info);
            Assert.Contains("New products arrive at your store.", info);
            Assert.Contains("SetupNotificationsPage", phone.Do("tap \"GOT IT\""));
            // The store and the search method are already on the server before notification setup
            // is finished.
            var id = phone.GuestId();
            Assert.Equal(102, (int)Admin("/admin/guests/" + id)["store"]);
            Assert.Equal("CityZipSearch", (string)Admin("/admin/guests/" + id)["settings"]["lastStoreSearchMethod"]);
            phone.Do("tap Women");
            // The Women home for store 102 lists DRESSES, which the end of this test uses to tell
            // the two stores apart.
            Assert.Contains("DRESSES", phone.Do("tap \"No, thanks.\""));

            phone.Do("tap PROFILE");
            // Opened from the profile, the locator has Close instead of Skip and marks the store
            // already chosen.
            var locator = phone.Do("tap \"Change Store\"");
            Assert.Contains("toolbar: Close", locator);
            Assert.Contains("Store 102 / Chicago, IL 60611 / About 0 miles away | Current store", locator);
            var near = phone.Do("tap \"Current Location\"");
            Assert.Contains("[0] Prairie Town Center | Store 103 / Naperville, IL 60540 / About 0 miles away", near);
            // A pick made from the profile returns to the profile rather than to notification
            // setup.
            var profile = phone.Do("pick LocationView 0");
            Assert.Contains("ProfilePage", profile);
            Assert.Contains("Label \"Prairie Town Center\"", profile);
            Assert.DoesNotContain("Lakeshore Place", profile);
            Assert.Equal(103, (int)Admin("/admin/guests/" + id)["store"]);

            // The store update reached home: its categories are now store 103's.
            var home = phone.Do("tap HOME");
            Assert.Contains("OUTERWEAR", home);
            Assert.DoesNotContain("DRESSES", home);
        }

        // Job 5: the info popup, then a gender and accept: preferences set and enabled on the server, then the tabs.
        [Fact]
        public void NotificationSetupWithAcceptSetsGenderAndEnablesPreferences()
        {
            // notify: true makes Onboarded answer "Yeah, notify me!" in the setup.
            using var phone = Phone.Onboarded(gender: "Men", notify: true);
            Assert.Contains("tabs: [HOME] | FAVORITES | RESERVATIONS | PROFILE", phone.Screen);
            var guest = Admin("/admin/guests/" + phone.GuestId());
            // Gender is stored as an array, so each element is cast to a string for the sequence
            // compare.
            Assert.Equal(new[] { "Men" }, guest["preferences"]["gender"].AsArray().Select(v => (string)v));
            // Names sorts the values, so the order the server returns them in does not matter.
            Assert.Equal(new[] { "productArrivals", "promotions", "reservationStatus" }, Names(guest["enabledPreferences"]));
            Assert.Equal("True", (string)guest["settings"]["completedInitialSetup"]);
        }

        [Fact]
        public void NotificationSetupDeclineKeepsOnlyReservationStatus()
        {
            // The defaults decline notifications and choose Women.
            using var phone = Phone.Onboarded();
            var guest = Admin("/admin/guests/" + phone.GuestId());
            Assert.Equal(new[] { "reservationStatus" }, Names(guest["enabledPreferences"]));
            Assert.Equal(new[] { "Women" }, guest["preferences"]["gender"].AsArray().Select(v => (string)v));
        }

        // Job 30: a second run goes straight to the tabs and runs the migrations; the start PATCHes the last login.
        [Fact]
        public void SecondRunGoesToTheTabsAndStartUpdatesTheLastLogin()
        {
            string data, id;
            using (var first = Phone.Onboarded(notify: true))
            {
                data = first.Data;
                id = first.GuestId();
            }
            // The baseline is read after the first phone has closed.
            var firstLogin = LastLogin(id);
            // The pause lets the relaunch's lastLogin differ from the first one even at one-second
            // resolution.
            Thread.Sleep(1100);

            using var phone = new Phone(data);
            // StartsWith checks that the very first screen of the second run is the home page,
            // with no tutorial or locator before it.
            Assert.StartsWith("== HomePage (HomePage) ==", phone.Screen);
            Assert.DoesNotContain("!!", phone.Screen);
            var guest = Admin("/admin/guests/" + id);
            Assert.True(LastLogin(id) > firstLogin);
            Assert.Equal(102, (int)guest["store"]);
            // The migrations record their version in the local preferences file, read straight
            // from disk here.
            Assert.Equal(95, (int)Preferences(data)["migrationVersion"]);
        }

        [Fact]
        public void SetupDoneWithoutAStoredStoreStartsOnTheStoreLocatorAndThenTheTabs()
        {
            string data;
            using (var first = Phone.Onboarded(notify: true)) data = first.Data;
            // Removing store from the local preferences of an onboarded phone gives a finished
            // setup with no stored store.
            EditPreferences(data, p => p.Remove("store"));

            // With a Chicago location, the locator opens with its search bar already set to
            // "Chicago, IL".
            using var phone = new Phone(data, Chicago);
            Assert.Contains("StoreCityZipPage", phone.Screen);
            Assert.Contains("SearchBar \"Chicago, IL\"", phone.Screen);
            // One pick leads straight to home, because the notification setup was already
            // completed.
            Assert.Contains("HomePage", phone.Do("pick LocationView 0"));
        }

        // Job 3: the registration site in the web view; its success page brings the login page back with the message.
        [Fact]
        public void CreateAccountThroughTheRegistrationPageShowsTheCreatedMessage()
        {
            // A fresh email for each run, so the test does not collide with accounts already on
            // the shared server.
            var email = Unique("new");
            using var phone = new Phone();
            phone.Do("tap \"GOT IT\"");
            var site = phone.Do("tap \"Create Account\"");
            Assert.Contains("CreateAccountPage", site);
            Assert.Contains("/site/register: Create Account", site);
            // The open command loads the registration endpoint with the form values in its query,
            // as a submitted form would.
            var login = phone.Do($"open {Phone.Server}/site/register/create?firstName=Ann&lastName=Lee&email={email}&password=Secret123");
            Assert.Contains("LoginPage", login);
            Assert.Contains("Your account has been created. Please log in.", login);
            Assert.Contains(Admin("/admin/customers").AsArray(), c => (string)c["emailAddress"] == email);
        }

        // Job 2: empty fields, a wrong password, show password, forgot password, then a sign-in that the server holds.
        [Fact]
        public void SignInReportsMistakesThenSignsTheGuestIn()
        {
            var (email, customer) = NewCustomer("Secret123");
            using var phone = new Phone();
            phone.Do("tap \"GOT IT\"");
            // The fields are checked in order: with both empty only the email message shows, and
            // after an email is typed the password message shows.
            Assert.Contains("Label \"Email is required.\"", phone.Do("tap \"Log In\""));
            phone.Do("type EmailEntry " + email);
            Assert.Contains("Label \"Password is required.\"", phone.Do("tap \"Log In\""));
            // Typing the password submits the login, so a wrong one returns the error at once.
            Assert.Contains("Label \"Invalid login. Please try again.\"", phone.Do("type PasswordEntry wrong1234"));

            // While the password is hidden, the entry shows one asterisk for each of the nine
            // characters of wrong1234.
            Assert.Contains("Entry \"*********\"", phone.Screen);
            Assert.Contains("Entry \"wrong1234\"", phone.Do("tap \"Password Hidden\""));
            Assert.Contains("Image \"Password Hidden\"", phone.Do("tap \"Password Visible\""));
            Assert.Contains("opened: " + Phone.Server + "/site/forgot-password", phone.Do("tap \"Forgot Password\""));

            // The right password signs in and continues to the store locator, as a skipped first
            // run does.
            Assert.Contains("StoreCityZipPage", phone.Do("type PasswordEntry Secret123"));
            Assert.Equal(customer, (int)Admin("/admin/guests/" + phone.GuestId())["customerId"]);
        }

        // Job 18: the profile shows the customer and the store; log out clears it and the tab offers sign-in (and its Close).
        [Fact]
        public void ProfileShowsTheCustomerAndLogOutSignsOut()
        {
            var (email, _) = NewCustomer("Secret123");
            // Passing email and password makes Onboarded sign in on the login page instead of
            // tapping Skip.
            using var phone = Phone.Onboarded(email: email, password: "Secret123", notify: true);

            var profile = phone.Do("tap PROFILE");
            // Pat Tester is the name NewCustomer registers.
            Assert.Contains("Label \"Pat Tester\"", profile);
            Assert.Contains("Label \"Logged in as " + email + "\"", profile);
            Assert.Contains("Label \"Lakeshore Place\"", profile);

            var signedOut = phone.Do("tap \"Log Out\"");
            Assert.Contains("Label \"Log in with your shop.example account.\"", signedOut);
            Assert.Contains("Button [Log In]", signedOut);
            // Logging out unlinks the customer on the server as well as on the phone.
            Assert.Null((string)Admin("/admin/guests/" + phone.GuestId())["customerId"]);

            var login = phone.Do("tap \"Log In\"");
            // The login page opened from the profile offers Close instead of Skip, and Close
            // returns to the profile.
            Assert.Contains("toolbar: Close", login);
            Assert.DoesNotContain("Skip", login);
            Assert.Contains("ProfilePage", phone.Do("tap Close"));
        }

        // Job 26: the login-policy popup, when the phone is flagged for it.
        [Fact]
        public void LoginPolicyPopupShowsWhenFlaggedAndContinueBrowsingClearsTheFlag()
        {
            string data, id;
            using (var first = Phone.Onboarded(notify: true))
            {
                data = first.Data;
                id = first.GuestId();
            }
            // Sets the flag in the local preferences while no device is running on this data.
            EditPreferences(data, p => p["shouldSeeLoginPolicy"] = true);

            using var phone = new Phone(data);
            Assert.Contains("LoginPolicyPage", phone.Screen);
            Assert.Contains("[Log In or Create Account]", phone.Screen);
            Assert.Contains("HomePage", phone.Do("tap \"Continue Browsing\""));
            // Continue Browsing also clears the flag on the server, where it is stored as the text
            // "False".
            Assert.Equal("False", (string)Admin("/admin/guests/" + id)["settings"]["shouldSeeLoginPolicy"]);
        }

        // Job 26: a 403 on a customer call (password changed on the web site) asks to log in again, or signs out on Cancel.
        [Fact]
        public void ForbiddenCustomerCallAsksToLogInAgain()
        {
            var (email, customer) = NewCustomer("Secret123");
            string data;
            using (var first = Phone.Onboarded(email: email, password: "Secret123", notify: true)) data = first.Data;
            // Changing the password on the server makes the credentials stored on the phone fail
            // on the next customer call.
            Post($"/admin/customers/{customer}/password?value=Changed99");

            using var phone = new Phone(data);
            // Alerted gives the asynchronous alert time to appear before the check.
            Assert.Contains("ALERT: Invalid username or password. Please log in to continue.", Alerted(phone));
            var login = phone.Do("answer \"Log In\"");
            Assert.Contains("LoginPage", login);
            phone.Do("type EmailEntry " + email);
            // Signing in with the new password goes to the home page and links the same customer
            // id again.
            Assert.Contains("HomePage", phone.Do("type PasswordEntry Changed99"));
            Assert.Contains("Logged in as " + email, phone.Do("tap PROFILE"));
            Assert.Equal(customer, (int)Admin("/admin/guests/" + phone.GuestId())["customerId"]);
        }

        [Fact]
        public void ForbiddenCustomerCallCancelledSignsOut()
        {
            var (email, customer) = NewCustomer("Secret123");
            string data;
            using (var first = Phone.Onboarded(email: email, password: "Secret123", notify: true)) data = first.Data;
            Post($"/admin/customers/{customer}/password?value=Changed99");

            using var phone = new Phone(data);
            Assert.Contains("buttons: \"Log In\" | \"Cancel\"", Alerted(phone));
            // Cancel signs out: the profile offers Log In again, and the server no longer links a
            // customer.
            phone.Do("answer Cancel");
            Assert.Contains("Button [Log In]", phone.Do("tap PROFILE"));
            Assert.Null((string)Admin("/admin/guests/" + phone.GuestId())["customerId"]);
        }

        // Job 26: no server: the first call offers Retry, and Retry tries again.
        [Fact]
        public void NetworkFailureOffersRetry()
        {
            // The address points at port 1 on loopback, where nothing answers, so the very first
            // call fails.
            using var phone = new Phone(server: "http://127.0.0.1:1");
            Assert.Contains("ALERT: Network Error We were unable to reach Larkfield.", phone.Screen);
            Assert.Contains("buttons: \"Retry\"", phone.Screen);
            Assert.Contains("Getting you set up...", phone.Screen);
            // Retry hits the same dead address, so the same alert comes back.
            Assert.Contains("ALERT: Network Error", phone.Do("answer Retry"));
        }

        /// <summary>
        /// Registers a Pat Tester account through the site and then finds its id by email in the
        /// admin list; Single throws if the lookup finds none or more than one.
        /// </summary>
        private static (string, int) NewCustomer(string password)
        {
            var email = Unique("pat");
            // The response itself is discarded; the admin lookup that follows is what shows the
            // account exists.
            http.GetAsync($"{Phone.Server}/site/register/create?firstName=Pat&lastName=Tester&email={email}&password={password}").Result.Dispose();
            var customer = Admin("/admin/customers").AsArray().Single(c => (string)c["emailAddress"] == email);
            return (email, (int)customer["id"]);
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each address is distinct and safe
        /// to put in a query string.
        /// </summary>
        private static string Unique(string name) => $"{name}.{Guid.NewGuid():N}@example.com";

        private static DateTimeOffset LastLogin(string guestId) => DateTimeOffset.Parse((string)Admin("/admin/guests/" + guestId)["lastLogin"]);

        // The 403 alert is raised off the main loop, so it may come just after the first screen.
        private static string Alerted(Phone phone)
        {
            // Sends up to ten show commands, stopping as soon as an alert appears; if none
            // appears, the last screen is returned and the caller's assert fails on it.
            for (int i = 0; i < 10 && !phone.Screen.Contains("ALERT:"); i++) phone.Do("show");
            return phone.Screen;
        }

        /// <summary>
        /// Blocks until the body arrives and parses it, so a non-JSON reply throws here.
        /// </summary>
        private static JsonNode Admin(string path) => JsonNode.Parse(http.GetStringAsync(Phone.Server + path).Result);

        /// <summary>
        /// EnsureSuccessStatusCode throws on any non-2xx reply, so a failed admin change stops the
        /// test before the device runs.
        /// </summary>
        private static void Post(string path) => http.PostAsync(Phone.Server + path, null).Result.EnsureSuccessStatusCode();

        /// <summary>
        /// Sorts the names so that arrays can be compared without regard to order.
        /// </summary>
        private static string[] Names(JsonNode array) => array.AsArray().Select(v => (string)v).OrderBy(v => v).ToArray();

        private static string PreferencesFile(string data) => Path.Combine(data, "shared_prefs", "com.ixdelia.guestmobileapp_preferences.json");

        private static JsonObject Preferences(string data) => JsonNode.Parse(File.ReadAllText(PreferencesFile(data))).AsObject();

        private static void EditPreferences(string data, Action<JsonObject> edit)
        {
            var prefs = Preferences(data);
            edit(prefs);
            // Writes the whole object back; every caller does this only after its phone is
            // disposed and before the next one starts.
            File.WriteAllText(PreferencesFile(data), prefs.ToJsonString());
        }
    }
}
