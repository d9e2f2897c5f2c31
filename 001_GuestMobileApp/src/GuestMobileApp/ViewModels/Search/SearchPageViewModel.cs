/*
 * Drives the product search page: it keeps the search text, the gender and the selected store, and
 * shows either the saved recent searches or autocomplete results from the product search service.
 * Each text change cancels the previous suggestion cycle, waits briefly, and then requests
 * suggestions. Responses are dropped if their cancellation token was cancelled in the meantime. A
 * single exact product match is shown as a product card instead of the suggestion list. Running a
 * search saves the term to recent searches, which are persisted through settings. It then either
 * updates the browse view model that opened this page and pops back, or pushes a new browse page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Model.AutoComplete;
using GuestMobileApp.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using GuestMobileApp.ViewModels.ProductBrowse;
using GuestMobileApp.Util;
using GuestMobileApp.Manager;
using GuestMobileApp.Views.ProductBrowse;
using GuestMobileApp.Views.ProductDetail;
using GuestMobileApp.LocalSettings;

namespace GuestMobileApp.ViewModels.Search
{
    public class SearchPageViewModel : BaseViewModel
    {
        private readonly Page page;
        /// <summary>
        /// Upper bound on stored recent searches; AddRecentSearch trims the list back to this many
        /// after every insert.
        /// </summary>
        public static int maxSearchCount = 10;

        private readonly PreferenceManager preferenceManager =
            Context.Resolve<PreferenceManager>();

        private readonly ProductSearchService productSearchService =
            Context.Resolve<ProductSearchService>();
        
        private readonly MessageManager messageManager =
            Context.Resolve<MessageManager>();

        private readonly IKeyboardService keyboardService =
            Context.Resolve<IKeyboardService>();

        /// <summary>
        /// Two thirds of the screen width in DIPs, e.g. a 360 dip wide screen gives 240.
        /// ImageHeight scales this by the product aspect ratio, and ProductImagePath requests the
        /// image at this width.
        /// </summary>
        public int ImageWidth { get; }
            = (int) (DeviceScreenUtil.ScreenWidthDip * 2f / 3f);

        private ProductSearchViewModel productSearchViewModel;

        public int ImageHeight => (int) (ImageWidth * ImageService.productHeightToWidthAspect);

        public bool isBusy;        
        private Gender gender;        
        private string searchText;        
        private Store store;
        
        /// <summary>
        /// Loaded once from saved settings, or empty if nothing is saved. This exact instance is
        /// assigned to SearchSuggestions to show recents, and reference comparison against it is
        /// how the header properties tell recents from server suggestions.
        /// </summary>
        private ObservableCollection<AutoCompleteRecentSearch> RecentSearches = new ObservableCollection<AutoCompleteRecentSearch>(SettingsManager.RecentSearches.Get() ?? new List<AutoCompleteRecentSearch>());
        
        private ICollection<AutoCompleteRecentSearch> searchSuggestions;
        private AutoCompleteProductMatch productSuggestion;
        /// <summary>
        /// Shared by the debounce in TryLoadSuggestions and the stale-response check in
        /// LoadSuggestions. SuggestSearches replaces it and cancels the old source on every text
        /// change.
        /// </summary>
        private CancellationTokenSource cancelSearchSuggestions = new CancellationTokenSource();

        public string SearchPlaceholder => $"Search {Gender}";

        public Command SearchCommand { get; set; }
        public Command SelectedProductCommand { get; set; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // Re-evaluates SelectedProductCommand, whose can-execute is !IsBusy.
                if (SetProperty(ref isBusy, value))
                {
                    SelectedProductCommand.ChangeCanExecute();
                }
            }
        }

        public Gender Gender
        {
            get => gender;
            set
            {
                // The placeholder includes the gender, and suggestions are reloaded because the
                // service query is filtered by gender.
                if (SetProperty(ref gender, value))
                {
                    OnPropertyChanged(nameof(SearchPlaceholder));
                    TryLoadSuggestions();

                    // Hack to get the keyboard to stay open
                    page?.FindByName<SearchBar>("SearchBar")?.Focus();
                }
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                // SetProperty returns false for unchanged text, so assigning the same value does
                // not restart the suggestion cycle.
                if (SetProperty(ref searchText, value))
                {
                    SuggestSearches();
                }
            }
        }
        
        public Store Store
        {
            get => store;
            set => SetProperty(ref store, value);
        }

        public ICollection<AutoCompleteRecentSearch> SearchSuggestions
        {
            get => searchSuggestions;
            set
            {
                // All three header properties depend on whether the recents instance is the one
                // bound, so they are raised together whenever the list changes.
                if (SetProperty(ref searchSuggestions, value))
                {
                    OnPropertyChanged(nameof(ShowSuggestionType));
                    OnPropertyChanged(nameof(SuggestionType));
                    OnPropertyChanged(nameof(SuggestionTypeHeight));
                }
            }
        }
        
        /// <summary>
        /// Reference equality: this is true only while the RecentSearches instance itself is bound,
        /// not a list with the same items. The header then shows its label at height 36; otherwise
        /// it has no text and height 1.
        /// </summary>
        public bool ShowSuggestionType => SearchSuggestions == RecentSearches;
        
        public string SuggestionType => SearchSuggestions == RecentSearches ? "RECENT SEARCHES" : null;
        
        public int SuggestionTypeHeight => SearchSuggestions == RecentSearches ? 36 : 1;

        public AutoCompleteProductMatch ProductSuggestion
        {
            get => productSuggestion;
            set
            {
                if (SetProperty(ref productSuggestion, value))
                {
                    // Logged only for a non-null match, and only once per distinct value, because
                    // SetProperty skips equal assignments.
                    LogExactProductMatch(value);
                    OnPropertyChanged(nameof(HasProductSuggestion));
                    OnPropertyChanged(nameof(ListViewSuggestionTypeHeight));
                    OnPropertyChanged(nameof(ProductImagePath));
                }
            }
        }

        private void LogExactProductMatch(AutoCompleteProductMatch value)
        {
            if (value != null)
            {
                AnalyticsConnect.LogEvent(Event.Keyword_ExactProductMatch, value.SearchTerm, new Dictionary<string, object>
                {
                    {"available_in_store", value.AvailableInStore},
                    {"store", Store?.StoreNumber},
                    {"search_term", value.SearchTerm}
                });
            }
        }

        public bool HasProductSuggestion => ProductSuggestion != null;

        public int ListViewSuggestionTypeHeight => ProductSuggestion == null ? -1 : 0;

        public string ProductImagePath => ProductSuggestion == null
                ? null
                : Context
                    .Resolve<ImageService>()
                    .ImageUri(ProductSuggestion?.DefaultView, ImageWidth, 0.8f);

        public AutoCompleteRecentSearch SelectedSuggestion
        {
            // The getter always returns null, and the change is raised after handling a tap. The
            // bound list therefore reads null again, and the same item can be picked a second
            // time.
            get => null;
            set
            {
                if (value != null)
                {
                    if (SearchSuggestions == RecentSearches)
                    {
                        // A recent entry saved from a product match puts its text back into the
                        // search box instead of searching. Through SearchText, this reloads
                        // suggestions for that text.
                        if (value.ProductMatch)
                        {
                            SearchText = value.Search;
                        }
                        else
                        {
                            // Needs forget to not guaranteed continue on UI thread
                            SearchForTerm(value.Search).ForgetOrThrow();
                        }
                    }
                    else
                    {
                        // Needs forget to not guaranteed continue on UI thread
                        SearchForTerm(value.Search).ForgetOrThrow();
                    }

                    OnPropertyChanged(nameof(SelectedSuggestion));
                }
            }
        }
        
        public SearchPageViewModel(
            Page page,
            Gender? gender = null,
            ProductSearchViewModel productSearchViewModel = null)
        {
            this.page = page;
            NavigationPage.SetBackButtonTitle(page, "Search");
            
            this.productSearchViewModel = productSearchViewModel;
            // Store must be set before the initial text load, because LoadSuggestions sends no
            // request while Store is null.
            RefreshStore();

            // Written to the field so the Gender setter's suggestion reload and keyboard focus do
            // not run during construction.
            this.gender = gender ?? productSearchViewModel?.ProductSearch?.Gender ?? default(Gender);
            SetInitialSearchText(productSearchViewModel?.ProductSearch?.Search).ForgetOrThrow();
            // Recents are shown only if any exist; otherwise SearchSuggestions stays null.
            if (RecentSearches.Count > 0)
            {
                SearchSuggestions = RecentSearches;
            }
            
            SearchCommand = new Command(async () => { await SearchForTerm(searchText); });
            SelectedProductCommand = new Command(async () => { await ShowProductDetail(); }, () => !IsBusy);
            
            // Keeps Store in step with store changes while the page is alive; CleanUp removes this
            // subscription.
            messageManager.Subscribe(this, MessageManager.StoreUpdate, (object obj, Dictionary<string, object> dict) =>
            {
                RefreshStore();
            });
        }

        private async Task SetInitialSearchText(string search)
        {
            // Writes the field with change notification but bypasses the SearchText setter, so no
            // token swap or debounce happens. Only a product match, not the suggestion list, is
            // shown for this term.
            SetProperty(ref searchText, search, nameof(SearchText));
            await LoadSuggestions(DisplayOnlyProductSuggestionMatch);
        }

        private void RefreshStore()
        {
            Store = preferenceManager.GetStore();
        }

        private async Task ShowProductDetail()
        {
            // Does nothing while the keyboard is open. The SKU sent to analytics and the detail
            // page prefers Sku10 and falls back to Sku6.
            if (!keyboardService.IsKeyboardOpen())
            {
                var sku = ProductSuggestion.Sku10 ?? ProductSuggestion.Sku6;
                AnalyticsConnect.LogEvent(Event.Keyword_SelectedExactProductMatch, null, new Dictionary<string, object>
                {
                    {"product_id", ProductSuggestion.Id},
                    {"sku", sku}
                });

                // Saved as a product-match entry, so choosing it later from recents restores the
                // text rather than running a search.
                AddRecentSearch(ProductSuggestion.SearchTerm, true);
                await ProductDetailPage.PushProductDetailView(
                    page.Navigation,
                    productId: ProductSuggestion.Id,
                    sku: sku,
                    eventSource: new EventSource("SearchPage",
                        productSearch: new ProductSearch()
                        {
                            Gender = Gender, Search = ProductSuggestion.SearchTerm
                        }));
            }
        }
        
        private void AddRecentSearch(string search, bool productMatch = false)
        {
            // After this, SearchSuggestions and RecentSearches are the same instance, which the
            // trim loop below relies on when it indexes by SearchSuggestions.Count.
            if (SearchSuggestions != RecentSearches)
            {
                SearchSuggestions = RecentSearches;
            }

            var recentSearch = new AutoCompleteRecentSearch()
            {
                Search = search,
                ProductMatch = productMatch
            };

            if (productMatch)
            {
                // The product name is attached only for product-match entries whose current
                // suggestion has a non-empty name.
                if (ProductSuggestion != null && !string.IsNullOrEmpty(ProductSuggestion.Name))
                {
                    recentSearch.ProductName = ProductSuggestion.Name;
                }
            }
             
            // Remove returns true while an equal entry remains, so every duplicate is dropped
            // before the new entry goes to the front. For example, "shoes" at position 3 moves to
            // position 0 instead of appearing twice.
            while (RecentSearches.Remove(recentSearch)) { }
            RecentSearches.Insert(0, recentSearch);
            
            // With 10 saved entries, a new term makes 11 and the last one is removed. The trimmed
            // list is then persisted.
            while (RecentSearches.Count > maxSearchCount)
            {
                RecentSearches.RemoveAt(SearchSuggestions.Count - 1);
            }

            SettingsManager.RecentSearches.Set(RecentSearches.ToList());
        }
         
        private async Task SearchForTerm(string term)
        {
            AddRecentSearch(term);
            // When opened from a product browse, that view model gets the new search, a refresh
            // message is sent, and this page pops. Otherwise the product card is reloaded for the
            // term and a new browse page is pushed.
            if (productSearchViewModel != null)
            {
                productSearchViewModel.SetSearch(term, Gender);
                Context.Resolve<MessageManager>().SendProductRefresh(this, true);
                await page.Navigation.PopAsync();
            }
            else
            {
                SetInitialSearchText(term).ForgetOrThrow();
                await page.Navigation.PushAsync(new ProductBrowsePage(Gender, (string)null, term));
            }
            // Any gender other than Men logs the women's search event.
            AnalyticsConnect.LogEvent(Gender == Gender.Men ? Event.MensSearch : Event.WomensSearch, term, new Dictionary<string, object>
            {
                {"store", Store?.StoreNumber.ToString()}
            });
        }

        private void SuggestSearches()
        {
            // Exchange installs a fresh source and cancels the previous one, which aborts any
            // pending 0.3 s delay. Responses checked against the old token are then ignored.
            Interlocked.Exchange(ref cancelSearchSuggestions, new CancellationTokenSource()).Cancel();
            ProductSuggestion = null;
            // Non-blank text clears the list until new suggestions arrive; blank or whitespace
            // text falls back to recents.
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                SearchSuggestions = null;
                TryLoadSuggestions();
            }
            else
            {
                SearchSuggestions = RecentSearches;
            }
        }

        public void TryLoadSuggestions()
        {
            // Debounce: if the token is cancelled during the 0.3 s wait, the OnlyOnRanToCompletion
            // continuation is skipped. Typing "abc" quickly cancels the first two waits, so only
            // "abc" is requested. The continuation runs on the synchronization context captured
            // here, so callers must be on the UI thread.
            Task.Delay(TimeSpan.FromSeconds(0.3), cancelSearchSuggestions.Token).ContinueWith(
                async obj => { await LoadSuggestions(); },
                cancelSearchSuggestions.Token,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        public async Task LoadSuggestions()
        {
            await LoadSuggestions(DisplaySuggestions);
        }

        public async Task LoadSuggestions(Action<ServiceResponse<AutoCompleteSuggestions>, string> successAction)
        {
            // With blank text or no store, no request is made and the current suggestions stay as
            // they are.
            if (!string.IsNullOrWhiteSpace(searchText) && Store != null)
            {
                // Token and text are captured before the request, so the handler receives the text
                // actually sent. A reply is discarded if the text changed while it was in flight.
                var token = cancelSearchSuggestions.Token;
                var search = searchText;
                await productSearchService.GetAutoCompleteSuggestions(
                            Store.StoreNumber,
                            gender,
                            searchText)
                    .DisableDefaultErrorHandling()
                    .SuccessOnMain(response =>
                    {
                        if (!token.IsCancellationRequested)
                        {
                            successAction(response, search);
                        }
                    })
                    .ExecuteAsync();
            }
        }

        public void DisplaySuggestions(ServiceResponse<AutoCompleteSuggestions> response, string search)
        {
            // A product match takes precedence, and the suggestion list is left as it was.
            // Otherwise each suggestion string becomes a plain entry without the product-match
            // flag.
            if (response?.Data?.ProductMatch != null)
            {
                DisplayProductSuggestion(response?.Data?.ProductMatch, search);
            }
            else if (response?.Data?.Suggestions != null)
            {
                var suggestions = new List<AutoCompleteRecentSearch>();
                foreach (var suggestion in response?.Data?.Suggestions)
                {
                    suggestions.Add(new AutoCompleteRecentSearch() {Search = suggestion});
                }

                SearchSuggestions = suggestions;
            }
        }

        public void DisplayOnlyProductSuggestionMatch(ServiceResponse<AutoCompleteSuggestions> response, string search)
        {
            DisplayProductSuggestion(response?.Data?.ProductMatch, search);
        }

        public void DisplayProductSuggestion(AutoCompleteProductMatch match, string search)
        {
            if (match != null)
            {
                // Records the text that produced the match; analytics, the recent-search entry and
                // the detail page's event source use it.
                match.SearchTerm = search;
                ProductSuggestion = match;
            }
        }

        /// <summary>
        /// Undoes the constructor's StoreUpdate subscription; the owner calls this when the page is
        /// finished.
        /// </summary>
        public override void CleanUp()
        {
            messageManager.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.StoreUpdate);
        }
    }
}
