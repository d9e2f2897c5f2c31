/*
 * Drives an onboarded phone through the home feed, product browsing, search, filters and saved
 * sizes, and checks the screen text the device returns after each action. Each test opens its own
 * phone, sends commands with Do and asserts on substrings of the returned screen dump, so the
 * order of commands matters: each step starts from the screen the previous one left. A shared
 * HttpClient calls the same server directly to change admin state, register an account or read
 * saved customer data. The banner test undoes its unpublish in a finally block.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace GuestMobileApp.Tests
{
    // Jobs 6, 7, 8, 13 and 14: home feed, browse, search, filters and My Sizes, through the device against the server.
    public class BrowseTests
    {
        /// <summary>
        /// A single static client is shared by every test in the class for direct server calls.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Reads the item count printed after a named list; for example "ProductResultsList
        /// ScrollFixListView (3 items)" yields 3. If the list is not on screen, Groups[1].Value is
        /// empty and int.Parse throws, which fails the test. The list name goes into the pattern as
        /// is, so it must not contain regex metacharacters.
        /// </summary>
        static int Rows(string screen, string list) =>
            int.Parse(System.Text.RegularExpressions.Regex.Match(screen, list + @" ScrollFixListView \((\d+) items\)").Groups[1].Value);

        [Fact]
        public void HomeFeedSwitchesGenderShowsCarouselCategoriesAndRefreshesBanners()
        {
            // Onboarding lands on the Women feed, so the women's banner and DRESSES appear before
            // any tap.
            using var phone = Phone.Onboarded();
            var home = phone.Screen;
            Assert.Contains("BannerLayout AbsoluteLayout \"New for Women\" (tap)", home);
            Assert.Contains("NEW ARRIVALS", home);
            Assert.Contains("Show All", home);
            Assert.Contains("AccessibleLabel \"DRESSES\"", home);

            // MEN must replace the category set rather than add to it, so the test checks both
            // that DRESSES is gone and that OUTERWEAR is present.
            home = phone.Do("tap MEN");
            Assert.Contains("\"New for Men\"", home);
            Assert.DoesNotContain("DRESSES", home);
            Assert.Contains("AccessibleLabel \"OUTERWEAR\"", home);

            Assert.Contains("[4] Show All", home);
            // Picks the item at index 4, which the previous assertion pinned as Show All; if the
            // feed's order changes, this command lands on a different item.
            var browse = phone.Do("pick Content 4");
            Assert.Contains("(ProductBrowsePage)", browse);
            Assert.Contains("Filters | Men", browse);
            Assert.Contains("Oxford Shirt", browse);

            phone.Do("back");
            // A category tap opens browse with one extra filter, shown as "(+1)", and items from
            // other categories such as the shirt drop out.
            var category = phone.Do("tap OUTERWEAR");
            Assert.Contains("Filters | Men (+1)", category);
            Assert.Contains("Quilted Puffer Vest", category);
            Assert.DoesNotContain("Oxford Shirt", category);

            phone.Do("back");
            Assert.Contains("\"New for Girls\"", phone.Do("tap GIRLS"));
            // An unpublished banner falls back to the one the app builds, once the user pulls to refresh.
            http.PostAsync(Phone.Server + "/admin/banners/girls-banner/unpublish", null).Result.EnsureSuccessStatusCode();
            // The DELETE on the same path runs even when the assertion fails, so the server is not
            // left with the banner unpublished for later tests.
            try
            {
                Assert.Contains("\"Girls Banner Fallback\"", phone.Do("pull"));
            }
            finally
            {
                http.DeleteAsync(Phone.Server + "/admin/banners/girls-banner/unpublish").Result.EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public void KidsUnavailableBannerLinksToTheWebShop()
        {
            // With this onboarding argument the boys' feed is expected to be unavailable, so a
            // tappable banner replaces NEW ARRIVALS.
            using var phone = Phone.Onboarded("63101");
            var boys = phone.Do("tap BOYS");
            Assert.Contains("\"Boys at shop.example\" (tap)", boys);
            Assert.DoesNotContain("NEW ARRIVALS", boys);
            // The banner opens an outside page instead of navigating in the app, and the screen
            // reports the opened address built from Phone.Server.
            Assert.Contains("opened: " + Phone.Server + "/site/shop/boys", phone.Do("tap \"Boys at shop.example\""));
            // NEW ARRIVALS comes back on WOMEN, so the unavailable state applies to one gender
            // only.
            Assert.Contains("NEW ARRIVALS", phone.Do("tap WOMEN"));
        }

        [Fact]
        public void BrowseSortsSwitchesViewAndOpensProduct()
        {
            using var phone = Phone.Onboarded();
            var browse = phone.Do("tap \"New for Women\"");
            Assert.Contains("== Lakeshore Place (ProductBrowsePage) ==", browse);
            Assert.Contains("Sort By | New Arrivals", browse);
            // Rows counts list rows, not products: row 0 holds two products, so 3 rows is the grid
            // of all results.
            Assert.Equal(3, Rows(browse, "ProductResultsList"));
            Assert.Contains("[0] 2 COLORS | Wrap Midi Dress | $59.95 | 3 COLORS | Essential Crew Tee | $14.95", browse);

            // Outside a search the sheet offers each sort once, without Best Match.
            var sheet = phone.Do("tap \"Sort By\"");
            Assert.Contains("buttons: \"New Arrivals\" | \"Price: High to Low\" | \"Price: Low to High\" | \"Cancel\"", sheet);
            var sorted = phone.Do("answer \"Price: Low to High\"");
            Assert.Contains("Sort By | Price: Low to High", sorted);
            // After Price: Low to High, the $14.95 tee moves to the first slot of row 0.
            Assert.Contains("[0] 3 COLORS | Essential Crew Tee | $14.95 | 2 COLORS | Linen Button-Down Shirt", sorted);

            phone.Do("tap \"Front View\"");
            Assert.Contains("[3] Back View", phone.Do("answer \"Back View\""));

            Assert.Contains("(ProductDetailPage)", phone.Do("tap \"Essential Crew Tee\""));
        }

        [Fact]
        public void SearchSuggestsKeepsRecentSearchesAndOffersTheOtherGender()
        {
            using var phone = Phone.Onboarded();
            // The placeholder names the active gender. It reads Search Men after MEN is tapped
            // further down.
            Assert.Contains("SearchBar SearchBar \"\" (placeholder: Search Women)", phone.Do("tap \"Search products\""));
            var results = phone.Do("type SearchBar jea");
            Assert.Contains("You searched for \"jea\"", results);
            Assert.Contains("High-Rise Skinny Jeans", results);
            // Best Match is offered while a search term is active. The browse sheet in the
            // previous test left it out.
            Assert.Contains("buttons: \"New Arrivals\" | \"Best Match\" | \"Price: High to Low\"", phone.Do("tap \"Sort By\""));
            phone.Do("answer Cancel");

            // Going back from the results shows suggestions for the typed text: a category match
            // first, then product names.
            var suggestions = phone.Do("back");
            Assert.Contains("[0] Jeans", suggestions);
            Assert.Contains("[1] High-Rise Skinny Jeans", suggestions);
            phone.Do("back");
            var recent = phone.Do("tap \"Search products\"");
            Assert.Contains("RECENT SEARCHES", recent);
            // The term is stored as typed ("jea"), not as a suggestion.
            Assert.Contains("[0] jea", recent);

            // A search that finds nothing for Men offers the women's results, then the search can be cleared.
            Assert.Contains("placeholder: Search Men", phone.Do("tap MEN"));
            var none = phone.Do("type SearchBar dress");
            Assert.Contains("No products in your store match your current filters.", none);
            Assert.Contains("Check your spelling", none);
            // The button label carries the number of matches in the other gender, here 1. Tapping
            // it switches the filter to Women and keeps the term.
            var women = phone.Do("tap \"Search Women's (1)\"");
            Assert.Contains("Filters | Women", women);
            Assert.Contains("Wrap Midi Dress", women);
            var cleared = phone.Do("tap \"Clear Search\"");
            Assert.DoesNotContain("You searched for", cleared);
            // With the search cleared, the women's results return to the same 3 rows as before any
            // search.
            Assert.Equal(3, Rows(cleared, "ProductResultsList"));

            // From browse the search page refines the same results.
            Assert.Contains("[0] dress", phone.Do("tap Search"));
            var tee = phone.Do("type SearchBar tee");
            Assert.Contains("(ProductBrowsePage)", tee);
            // The new term narrows the browse page in place, and the count reads singular for one
            // item.
            Assert.Contains("(1 item)", tee);
            Assert.Contains("Essential Crew Tee", tee);
        }

        [Fact]
        public void FiltersNarrowResetAndFollowTheTappedGender()
        {
            using var phone = Phone.Onboarded();
            phone.Do("tap \"New for Women\"");
            var filters = phone.Do("tap Filters");
            Assert.Contains("[0] Department | All", filters);
            Assert.Contains("[1] Bottoms", filters);
            Assert.Contains("[0] Department | Bottoms", phone.Do("tap Bottoms"));
            // Show Results applies the Bottoms choice, so the gender label gains "(+1)" and one
            // row remains.
            var narrowed = phone.Do("tap \"Show Results\"");
            Assert.Contains("Filters | Women (+1)", narrowed);
            Assert.Equal(1, Rows(narrowed, "ProductResultsList"));
            Assert.Contains("High-Rise Skinny Jeans", narrowed);

            phone.Do("tap Filters");
            // Reset sets the modal back to All, and the next Show Results brings back all 3 rows.
            Assert.Contains("[0] Department | All", phone.Do("tap \"Reset Filters\""));
            var reset = phone.Do("tap \"Show Results\"");
            Assert.Contains("Filters | Women", reset);
            Assert.Equal(3, Rows(reset, "ProductResultsList"));

            // Closing the modal clears its binding context, so the gender view hands its default (Women) to SelectedGenderCommand:
            // the results must still follow the gender tapped before.
            phone.Do("tap Filters");
            // MEN inside the modal swaps the department list to the men's categories.
            var men = phone.Do("tap MEN");
            Assert.Contains("[2] Outerwear", men);
            Assert.DoesNotContain("Dresses", men);
            var menResults = phone.Do("tap \"Show Results\"");
            Assert.Contains("Filters | Men", menResults);
            Assert.Contains("Oxford Shirt", menResults);

            phone.Do("tap Search");
            phone.Do("type SearchBar zebra");
            // For a search with no matches, the modal shows a message and an empty list instead of
            // departments.
            var nothing = phone.Do("tap Filters");
            Assert.Contains("No filters were found for your current search.", nothing);
            Assert.Contains("ListView (0 items)", nothing);
        }

        [Fact]
        public void MySizesNeedSignInAreSavedAndFilterBrowsing()
        {
            // An eight-character random suffix gives each run a fresh address, so registration
            // does not collide with accounts left by earlier runs.
            var email = "sizes" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // The account is created on the server before the phone starts, so the app's login can
            // use it.
            http.GetAsync(Phone.Server + "/site/register/create?firstName=Sam&lastName=Size&email=" + email + "&password=Sizes1234").Result.EnsureSuccessStatusCode();

            using var phone = Phone.Onboarded();
            var browse = phone.Do("tap \"New for Women\"");
            Assert.Contains("[0] Sizes | All | OFF", browse);
            // Turning sizes on while signed out opens the login page first.
            var login = phone.Do("tap OFF");
            Assert.Contains("== Manage My Sizes (LoginPage) ==", login);
            phone.Do("type EmailEntry " + email);
            // Typing the password completes sign-in, and a new account has no sizes yet.
            Assert.Contains("You have not selected any sizes.", phone.Do("type PasswordEntry Sizes1234"));

            var sizes = phone.Do("tap \"Set My Sizes\"");
            Assert.Contains("== My Sizes (SizeSelectionPage) ==", sizes);
            Assert.Contains("[0] Tops | All", sizes);
            Assert.Contains("[0] Tops | XXL", phone.Do("tap XXL"));
            var mine = phone.Do("tap \"Show Results\"");
            Assert.Contains("[0] Sizes | My Sizes | ON", mine);
            // With XXL tops as My Sizes, one row remains, holding the jeans and the tote bag.
            Assert.Equal(1, Rows(mine, "ProductResultsList"));
            Assert.Contains("High-Rise Skinny Jeans | $49.95 | Canvas Tote Bag", mine);

            // Reading the server's customer list confirms the size was saved on the server and not
            // only applied in the app. Single fails the test if the address matches no customer or
            // more than one.
            var customers = JsonDocument.Parse(http.GetStringAsync(Phone.Server + "/admin/customers").Result).RootElement;
            var saved = customers.EnumerateArray().Single(c => c.GetProperty("emailAddress").GetString() == email);
            Assert.Equal("XXL", saved.GetProperty("preferences").GetProperty("topSize")[0].GetString());

            // Tapping ON turns My Sizes off and restores all 3 rows.
            var all = phone.Do("tap ON");
            Assert.Contains("[0] Sizes | All | OFF", all);
            Assert.Equal(3, Rows(all, "ProductResultsList"));
        }
    }
}
