/*
 * Runs the product browse screen. It builds a ProductSearch from the constructor arguments and the
 * saved store, and keeps a row of filter header tabs above a virtualized, paged product list.
 * ProductResultSource fills that list and reports counts back through CountChanged. Messages,
 * search events and size events all lead to RefreshProducts, which re-reads the store, relabels
 * the headers and resets the list. Init must finish before ProductSearchViewModel, the commands or
 * FilterHeaders are used, and CleanUp removes every subscription that Init adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlphaChiTech.Virtualization;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Model.Search;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.Views.Components;
using GuestMobileApp.Views.GuestProfile;
using GuestMobileApp.Views.ProductBrowse;
using GuestMobileApp.Views.ProductDetail;
using GuestMobileApp.Views.Search;
using Xamarin.Essentials;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
    public class ProductBrowseViewModel : BaseViewModel
    {
        /// <summary>
        /// Products requested per search page. The list holds pairs (ItemsPerCell = 2), so the
        /// pagination manager gets a page size of 20 / 2 = 10 rows.
        /// </summary>
        private static int PageSize = 20;
        private static int ItemsPerCell = 2;

        private List<FilterHeader> filterHeaders;
        private IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        private bool isBusy;
        private bool isRefreshing;
        private bool isEmpty;
        private bool isError;
        private bool isNoResults;
        private bool enteredSizesFromToggle;
        private string mallName;

        /// <summary>
        /// Width of one header tab, in device-independent units, with a floor of 125. The screen is
        /// always divided by four, whether there are three or four headers.
        /// </summary>
        public int FilterHeaderWidth
        {
            get {
                var orientation = DeviceDisplay.MainDisplayInfo.Orientation;
                var info = DeviceDisplay.MainDisplayInfo;

                var sideBarsWidth = 0.0;
                // Only iOS in landscape subtracts the left and right safe-zone insets. Every other
                // case uses the full screen width.
                if (DeviceInfo.Platform == DevicePlatform.iOS &&
                    orientation == DisplayOrientation.Landscape)
                {
                    var deviceUtil = Context.Resolve<IDeviceUtil>();
                    var leftInset = deviceUtil.GetLeftSafeZoneInset();
                    var rightInset = deviceUtil.GetRightSafeZoneInset();

                    sideBarsWidth = leftInset + rightInset;
                }

                // Screen width is calculated for density and safe zone insets.              
                var screenWidthDips = info.Width / info.Density - sideBarsWidth;
                
                // Example: 1080 px at density 3 gives 360 dips; 360 / 4 = 90. That is below the
                // floor, so the property returns 125.
                var widthPerTab = (int)Math.Round(screenWidthDips / 4);

                return widthPerTab > 125 ? widthPerTab : 125;
            }
        }

        public Page Page { get; set; }

        public Command SearchCommand { get; private set; }
        public Command<Gender> GenderButtonCommand { get; private set; }

        /// <summary>
        /// Each access creates a new header object. ConfigureFilterHeaders reads it once and keeps
        /// that instance, and code elsewhere reaches it as FilterHeaders[0].
        /// </summary>
        FilterHeader MySizesHeader =>
            new FilterHeader(SizeFiltersViewModel.SizeLabel) {
                FilterName = "Sizes",
                OpenCommand = new Command(async () => await OpenSizes(), () => !IsBusy),
                ToggleFilter = ToggleMySizes,
                Toggled = () => SizeFiltersViewModel.MySizesEnabled
            };

        FilterHeader FiltersHeader =>
            new FilterHeader(ProductSearchViewModel.FilterLabel) {
                FilterName = "Filters",
                OpenCommand = new Command(async () => await OpenProductNavigation(), () => !IsBusy),
            };

        /// <summary>
        /// The label is computed from SelectedView. This header is last in both header lists, and
        /// the SelectedView setter depends on that.
        /// </summary>
        FilterHeader ViewHeader =>
            new FilterHeader(() => SelectedView + " View") {
                OpenCommand = new Command(async () => await OpenViewSelection(), () => !IsBusy),
            };

        FilterHeader SortHeader =>
            new FilterHeader(() => SortMethods.ToPrettyString(ProductSearchViewModel.SortOrder)) {
                FilterName = "Sort By",
                OpenCommand = new Command(
                    async () => await OpenSortSelection(),
                    () => !IsBusy
                ),
            };

        /// <summary>
        /// Shows every sort type under its display name, then turns the chosen name back into a
        /// SortOrder with ParseSortOrder.
        /// </summary>
        private async Task OpenSortSelection()
        {
            var choice = await Page.DisplayActionSheet(
                "Sort By",
                "Cancel",
                null,
                ProductSearchViewModel.SortTypes.Select(
                    s => SortMethods.ToPrettyString(s)
                ).ToArray()
            );

            // DisplayActionSheet returns null when the sheet is dismissed, or the cancel text when
            // Cancel is tapped; neither changes the sort.
            if (choice != null && !choice.Equals("Cancel"))
            {
                ProductSearchViewModel.SortOrder = SortMethods.ParseSortOrder(choice);
            }
        }
    

        public List<FilterHeader> FilterHeaders
        {
            get { return filterHeaders; }
            set {
                // SetProperty returns true only when the list reference changes. Only then is
                // FilterHeaderWidth re-announced to bindings.
                if (SetProperty(ref filterHeaders, value)) {
                    OnPropertyChanged(nameof(FilterHeaderWidth));
                }
            }
        }
        public Command<ProductCellViewModel> SelectedProductCommand { get; private set; }
        public Command UpdateSearchGenderCommand { get; private set; }

        public ProductSearchViewModel ProductSearchViewModel { get; set; }
        
        public SearchNoticeViewModel SearchNotice =>
             ProductSearchViewModel.SearchNoticeViewModel;
            
        public string MallName
        {
            get { return mallName; }
            set { SetProperty(ref mallName, value); }
        }

        private VirtualizingObservableCollection<ProductSummaryPair> _ProductResults;
        /// <summary>
        /// Created lazily on first read. The CountChanged handler is attached exactly once, when
        /// the source is built.
        /// </summary>
        public VirtualizingObservableCollection<ProductSummaryPair> ProductResults
        {
            get
            {
                if (_ProductResults == null)
                {
                    var productResultSource = new ProductResultSource(this, PageSize, ItemsPerCell);
                    productResultSource.CountChanged += CountChanged;

                    _ProductResults = new VirtualizingObservableCollection<ProductSummaryPair>(
                        new PaginationManager<ProductSummaryPair>(
                            productResultSource,
                            null,
                            null,
                            (PageSize / ItemsPerCell),
                            100,
                            -1,
                            -1));
                }

                return _ProductResults;
            }
        }

        public bool HasOtherResults
        {
            // With a null list the comparison is null > 0, which is false, so HasOtherResults is
            // false until results are set.
            get { return OtherGenderResults?.Count > 0; }
        }

        private List<GenderAvailablility> otherGenderResults;
        public List<GenderAvailablility> OtherGenderResults
        {
            get { return otherGenderResults; }
            set { SetProperty(ref otherGenderResults, value); }
        }

        /// <summary>
        /// Called by the result source with a product count. A count of -1 marks an error.
        /// </summary>
        private void CountChanged(object sender, CountChangedEventArgs args)
        {
            SearchNotice.UpdateResultCount(args.Count);

            // A reset request reloads the data and skips the empty and refreshing updates below.
            // IsError is still set afterwards.
            if (args.NeedsReset)
            {
                ReloadData();
            }
            else
            {
                // A count of -1 sets both IsEmpty and IsError. Only an exact 0 sets IsNoResults,
                // and only ReloadData clears it.
                IsEmpty = args.Count <= 0;
                
                if (IsEmpty && args.Count == 0)
                {
                    IsNoResults = true;
                }

                IsRefreshing = false;
            }

            IsError = args.Count == -1;
        }

        /// <summary>
        /// Builds OtherGenderResults from the page's AvailableGenders. A gender is kept only if the
        /// store offers it, it differs from the current search gender, and it has at least one
        /// product. One analytics event is logged for each gender kept.
        /// </summary>
        public void CheckForOtherGenderResults(ProductPage<ProductSummary> productPage)
        {
            // Both early returns leave the previous OtherGenderResults in place.
            if (!ProductSearchViewModel.DisplayAlternateGenderButton)
            {
                return;
            }

            var storeGenderAvailabilities = App.GenderAvailabilities;

            if (storeGenderAvailabilities == null)
            {
                return;
            }
            
            var isSearch = ProductSearchViewModel.ProductSearch.Search != null;
            var eventType = isSearch ? Event.Keyword_ShowedSwitchGenderPrompt : Event.Browse_ShowedSwitchGenderPrompt;
            var searchKey = isSearch ? "search_term" : "promotion_id";
            // The cast to object lets ?? join the search string with the promotion id. The search
            // term wins when both exist.
            var searchValue = (object)ProductSearchViewModel.ProductSearch.Search 
                              ?? ProductSearchViewModel.ProductSearch.Promotion?.Id;

            var genderAvailable = new List<GenderAvailablility>();
            foreach (GenderAvailablility ga in productPage.AvailableGenders)
            {
                var availableInStore = storeGenderAvailabilities.Find(g => g.Gender == ga.Gender);
                var shouldShowGender = availableInStore?.AvailableInStore == true && 
                                       ga.Gender != ProductSearchViewModel.ProductSearch.Gender &&
                                       ga.Count > 0;
                if (shouldShowGender)
                {
                    genderAvailable.Add(ga);
                    AnalyticsConnect.LogEvent(
                        eventType,
                        parameters: new Dictionary<string, object>()
                        {
                            {searchKey, searchValue},
                            {"gender_no_results", ProductSearchViewModel.ProductSearch.Gender},
                            {"gender_with_results", ga.Gender},
                            {"other_result_count", ga.Count},
                            {"store", ProductSearchViewModel.ProductSearch.Store},
                        }
                    );
                }
            }
            // Replaced even when nothing qualified. An empty list makes HasOtherResults false.
            OtherGenderResults = genderAvailable;
        }

        /// <summary>
        /// Acts only while other-gender results are showing. IsBusy is set and cleared around the
        /// switch, which also re-evaluates the commands' CanExecute.
        /// </summary>
        public void UpdateSearchGender(Gender gender)
        {
            IsBusy = true;
            if (HasOtherResults)
            {
                AnalyticsConnect.LogEvent(
                    Event.Keyword_SelectedSwitchGenderPrompt,
                    parameters: new Dictionary<string, object> {
                        {"search_term", ProductSearchViewModel.ProductSearch.Search},
                        {"gender_with_results", gender},
                        {"gender_no_results", ProductSearchViewModel.ProductSearch.Gender}, 
                        {"store", ProductSearchViewModel.ProductSearch.Store}
                    }
                );
                ProductSearchViewModel.UpdateGenderWithCurrentFilters(gender);
                // The refresh leads to ReloadData, which sets OtherGenderResults to null, so the
                // prompt disappears until a new page reports alternatives.
                RefreshProducts();
            }
            IsBusy = false;
        }

        public StoreFavoritesViewModel StoreFavoritesViewModel =>
            Context.Resolve<StoreFavoritesViewModel>();
        public SizeFiltersViewModel SizeFiltersViewModel =>
            Context.Resolve<SizeFiltersViewModel>();

        /// <summary>
        /// Does nothing when the value already matches. A logged-out guest who turns the toggle on
        /// while not busy sees the login page first, and My Sizes is enabled only through the
        /// post-login callback.
        /// </summary>
        async Task ToggleMySizes(bool value)
        {
            if (value != SizeFiltersViewModel.MySizesEnabled)
            {
                var guest = await preferenceManager.GetGuestAsync();

                if (value && !guest.IsLoggedIn() && !IsBusy)
                {
                    IsBusy = true;

                    await LoginPage.PushLoginPage(
                        Page.Navigation,
                        "Manage My Sizes",
                        async () => await SetMySizesEnabled(true),
                        loginEvent: Event.Account_LoggedInToUseMySizes);

                    IsBusy = false;
                }
                else
                {
                    await SetMySizesEnabled(value);
                }
            }
        }

        /// <summary>
        /// Turning the toggle on with no saved sizes opens the size page and the explanation popup
        /// instead. The flag set below lets OnSizesClosed decide whether to enable the filter.
        /// </summary>
        async Task SetMySizesEnabled(bool value)
        {
            if (value && !SizeFiltersViewModel.HasSelections() && !IsBusy)
            {
                await OpenSizes();
                popupUtil.PresentFullscreen("Size Explanation Pop Up", typeof(SizeSelectionExplanationPage));
                enteredSizesFromToggle = true;
            }
            else
            {
                // The setting is written to both the size view model and the active search, so the
                // next request and the toggle display agree.
                SizeFiltersViewModel.MySizesEnabled = value;
                ProductSearchViewModel.ProductSearch.MySizesEnabled = value;
                FilterHeaders[0].UpdateToggle();
                // Scrolling to 0 moves the list to the top before the reset, because the filter
                // changes the result set.
                RefreshProducts(scrollTo: 0);

                if (value)
                {
                    AnalyticsConnect.LogEvent(
                        Event.Browse_EnabledMySizes
                    );
                }
                else
                {
                    AnalyticsConnect.LogEvent(
                        Event.Browse_DisabledMySizes
                    );
                }
            }
        }

        /// <summary>
        /// Every ViewType value, in declaration order. These are the options in the view action
        /// sheet.
        /// </summary>
        public List<ViewType> ViewTypes { get; set; } =
            Enum.GetValues(typeof(ViewType))
                .Cast<ViewType>()
                .ToList();

        /// <summary>
        /// Browse or keyword search. Sort is NewArrivals when searchTerm is null or empty,
        /// otherwise BestMatch.
        /// </summary>
        public ProductBrowseViewModel(Page page, Gender gender, string department = null, string searchTerm = null)
        {
            var productSearch = new ProductSearch()
            {
                Gender = gender,
                SuperDepartment = department,
                Search = searchTerm,
                Sort = string.IsNullOrEmpty(searchTerm) ? 
                        SortOrder.NewArrivals : 
                        SortOrder.BestMatch,
            };

            Init(page, productSearch);
        }

        public string originalSource { get; set; }
        /// <summary>
        /// Promotion browse. No sort is set here. originalSource is stored before Init, because
        /// Init passes it to ProductSearchViewModel.
        /// </summary>
        public ProductBrowseViewModel(Page page, Gender gender, Promotion promotion, string originalSource)
        {
            this.originalSource = originalSource;
            var productSearch = new ProductSearch()
            {
                Gender = gender,
                Promotion = promotion
            };

            Init(page, productSearch);
        }

        /// <summary>
        /// Shared setup for both constructors. With no saved store it logs and returns early, so
        /// nothing below runs and the product search, commands and headers are never created.
        /// </summary>
        private void Init(Page page, ProductSearch productSearch)
        {
            Page = page;
            NavigationPage.SetBackButtonTitle(page, "Browse");

            var store = preferenceManager.GetStore();
            if (store == null)
            {
                EventLogger.LogEvent("Unexpected: Guest arrived at product browse without selecting store");
                return;
            }

            // The request size matches the pagination math in ProductResults.
            productSearch.Size = PageSize;
            productSearch.Store = store.StoreNumber;
            productSearch.MySizesEnabled = SizeFiltersViewModel.MySizesEnabled;

            ProductSearchViewModel = new ProductSearchViewModel(productSearch, originalSource);
            // These handlers and the message subscriptions below are removed in CleanUp.
            ProductSearchViewModel.SortChanged += OnSortChanged;
            ProductSearchViewModel.GenderChanged += OnGenderChanged;
            ProductSearchViewModel.ClearedSearch += OnSearchCleared;

            SizeFiltersViewModel.SizesClosed += OnSizesClosed;
            
            MallName = store.MallName;
            RefreshCommand = new Command(() => ReloadData(), () => !IsRefreshing);
            SearchCommand = new Command(async () => await ViewSearchPage(), () => !IsBusy);

            SelectedProductCommand = new Command<ProductCellViewModel>(Selected, _ => !IsBusy);
            
            GenderButtonCommand = new Command<Gender>(UpdateSearchGender, _ => !IsBusy);

            // Must follow the creation of ProductSearchViewModel, because the header set depends
            // on the search gender.
            ConfigureFilterHeaders();

            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.LoginNotification, (sender, args) =>
            {
                // No refresh happens when a modal is open and the current page is this page.
                if (Page.Navigation.ModalStack.Count > 0
                    && (App.GetCurrentPage()?.Equals(Page) ?? false))
                {
                    return;
                }

                RefreshProducts(scrollTo: 0);
            });

            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.LogoutNotification, (sender, args) =>
            {
                // Restores the toggle from the stored setting only when the first header is the
                // sizes header. Kids' header lists start with Filters.
                if (FilterHeaders[0].FilterName == "Sizes")
                {
                    FilterHeaders[0].IsToggled = SettingsManager.MySizesEnabled.Get();
                }

                RefreshProducts(scrollTo: 0);
            });

            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.RefreshProducts,
                    (sender, args) =>
                    {
                        object scrollTo = null;

                        // An optional "scrollTo" entry. A missing or non-int value becomes null,
                        // and the list reloads without scrolling.
                        args?.TryGetValue("scrollTo", out scrollTo);

                        RefreshProducts(scrollTo as int?);
                    });

            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.StoreUpdate, (sender, args) =>
            {
                // A store change clears every filter selection before reloading at the top.
                ProductSearchViewModel.ResetAllSelections();
                RefreshProducts(scrollTo: 0);
            });

            messageManager.Subscribe<List<StoreGenderAvailability>>(
                this,
                MessageManager.OnGenderAvailabilityUpdate,
                (sender, sga) => HandleGenderAvailabilityUpdate(sga)
                );
        }

        /// <summary>
        /// Refreshes at the top, then logs the new sort by display name along with the search term
        /// and store.
        /// </summary>
        void OnSortChanged(object sender, EventArgs e)
        {
            RefreshProducts(scrollTo: 0);
            AnalyticsConnect.LogEvent(
                Event.Browse_ChangedSort,
                SortMethods.ToPrettyString(ProductSearchViewModel.SortOrder),
                parameters: new Dictionary<string, object> {
                    { "search_term", ProductSearchViewModel.ProductSearch.Search },
                    { "store", ProductSearchViewModel.ProductSearch.Store }
                }
            );
        }
        /// <summary>
        /// A null list is ignored. Availability is checked through App.IsGenderAvailable, not the
        /// passed list. An unavailable current gender falls back to Women and reloads.
        /// </summary>
        private void HandleGenderAvailabilityUpdate(List<StoreGenderAvailability> sga)
        {
            if (sga != null)
            {
                var isGenderAvailable = App.IsGenderAvailable(ProductSearchViewModel.ProductSearch.Gender);

                if (!isGenderAvailable)
                {
                    ProductSearchViewModel.SwitchGender(Gender.Women);
                    RefreshProducts();
                }
            }
        }

        /// <summary>
        /// Removes any SearchPage already on the stack before pushing a new one, so at most one
        /// search page stays in history. ToList copies the stack so pages can be removed during the
        /// loop.
        /// </summary>
        private async Task ViewSearchPage()
        {
            IsBusy = true;

            foreach (var page in Page.Navigation.NavigationStack.ToList()) 
            {
                if (page is SearchPage)
                {
                    Page.Navigation.RemovePage(page);
                }
            }

            await Page.Navigation.PushAsync(new SearchPage(ProductSearchViewModel));

            IsBusy = false;
        }

        /// <summary>
        /// Reads the store again on each call so a store change reaches both the search and the
        /// mall name. The scroll happens before the reset and uses the items loaded at that moment.
        /// </summary>
        public void RefreshProducts(int? scrollTo = null)
        {
            var store = preferenceManager.GetStore();
            ProductSearchViewModel.ProductSearch.Store = store.StoreNumber;

            foreach(FilterHeader filterHeader in FilterHeaders)
            {
                filterHeader.UpdateLabel();
            }

            MallName = store.MallName;

            if (scrollTo != null)
            {
                ScrollTo(scrollTo.Value);
            }

            ReloadData();
        }

        /// <summary>
        /// The position indexes rows of product pairs, not single products. Out-of-range positions,
        /// or a page without a ListView named "ProductResultsList", do nothing.
        /// </summary>
        private void ScrollTo(int position)
        {
            var item = ProductResults.Count > position ? ProductResults[position] : null;

            if (item != null)
            {
                // ListView scrolling is a UI operation, so it is posted to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Page?.FindByName<ListView>("ProductResultsList")?.ScrollTo(item, ScrollToPosition.End, false);
                });
            }
        }

        public Command RefreshCommand { get; private set; }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty(ref isRefreshing, value); }
        }

        /// <summary>
        /// On an actual change it re-evaluates CanExecute for SelectedProductCommand,
        /// GenderButtonCommand and each header's OpenCommand, which are disabled while busy.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (SetProperty(ref isBusy, value))
                {
                    SelectedProductCommand.ChangeCanExecute();
                    GenderButtonCommand.ChangeCanExecute();
                    foreach(FilterHeader filterHeader in FilterHeaders)
                    {
                        filterHeader.OpenCommand.ChangeCanExecute();
                    }
                }
            }
        }

        public bool IsEmpty
        {
            get { return isEmpty; }
            set { SetProperty(ref isEmpty, value); }
        }

        public bool IsError
        {
            get { return isError; }
            set { SetProperty(ref isError, value); }
        }

        public bool IsNoResults
        {
            get { return isNoResults; }
            set { SetProperty(ref isNoResults, value); }
        }

        /// <summary>
        /// Clears the error, no-results and alternate-gender state before asking the list to
        /// reload. The favorites refresh runs without being awaited.
        /// </summary>
        private void ReloadData()
        {
            IsNoResults = false;
            IsError = false;
            OtherGenderResults = null;

            StoreFavoritesViewModel.RefreshFavorites().ForgetOrThrow();

            // ResetAsync is not awaited. The new count arrives later through CountChanged.
            ProductResults.ResetAsync();
        }

        private ViewType selectedView;
        public ViewType SelectedView
        {
            get { return selectedView; }
            set
            {
                if (SetProperty(ref selectedView, value))
                {
                    // The view header is always last in FilterHeaders, so Last() updates its
                    // label.
                    FilterHeaders.Last().UpdateLabel();
                    AnalyticsConnect.LogEvent(
                        Event.Browse_ChangedProductView,
                        value.ToPrettyString()
                    );
                }
            }
        }

        /// <summary>
        /// Each option is shown as the enum name plus " View". Removing " View" from the choice
        /// gives back the name for Enum.Parse: for a value A, "A View" becomes "A".
        /// </summary>
        public async Task OpenViewSelection()
        {
            var choice = await Page.DisplayActionSheet(
                null,
                "Cancel",
                null,
                ViewTypes.Select(s => s + " View").ToArray()
            );

            if (choice != null && !choice.Equals("Cancel"))
            {
                SelectedView = (ViewType)Enum.Parse(typeof(ViewType), choice.Replace(" View", ""));
            }
        }

        /// <summary>
        /// A logged-out guest gets the login page with no callback. A logged-in guest gets a
        /// selections refresh that is not awaited, then the size selection modal.
        /// </summary>
        async Task OpenSizes()
        {
            IsBusy = true;

            var guest = await preferenceManager.GetGuestAsync();

            if (!guest.IsLoggedIn())
            {
                await LoginPage.PushLoginPage(Page.Navigation, "Manage My Sizes", loginEvent: Event.Account_LoggedInToUseMySizes);
            }
            else
            {
                SizeFiltersViewModel.RefreshSelections().ForgetOrThrow();
                // The await completes once the modal is pushed. Closing it is handled separately
                // by OnSizesClosed through SizesClosed.
                await Page?.Navigation?.PushModalAsync(
                    new MvvmNavigationPage(
                        new SizeSelectionPage(SizeFiltersViewModel, "Show Results")));
            }
            IsBusy = false;
        }

        /// <summary>
        /// Opens the filter selection modal, sharing the same ProductSearchViewModel so its changes
        /// apply to this search.
        /// </summary>
        public async Task OpenProductNavigation()
        {
            IsBusy = true;

            await Page?.Navigation?.PushModalAsync(
                    new MvvmNavigationPage(
                        new ProductFilterSelectionPage(ProductSearchViewModel)));

            IsBusy = false;
        }

        /// <summary>
        /// Used as the command's action, so it is async void. It opens the product detail page only
        /// for cells with a product Id, and passes the search and original_source as the event
        /// source.
        /// </summary>
        public async void Selected(ProductCellViewModel productCell)
        {
            IsBusy = true;

            if (productCell?.ProductSummary?.Id != null)
            {
                await ProductDetailPage.PushProductDetailView(
                    Page?.Navigation,
                    productCell.ProductSummary.Id,
                    productCell.ProductSummary.Sku6,
                    new GuestMobileApp.Model.EventSource(
                        nameof(ProductBrowsePage),
                        ProductSearchViewModel.ProductSearch,
                        new Dictionary<string, object>
                        {
                            {"original_source", originalSource},
                        }));
            }

            IsBusy = false;
        }

        /// <summary>
        /// Reverses every subscription made in Init. Without this, the message manager and the
        /// shared view models keep calling this instance after its page is gone.
        /// </summary>
        public override void CleanUp()
        {
            messageManager.Unsubscribe<Dictionary<string, object>>(this, MessageManager.LoginNotification);
            messageManager.Unsubscribe<Dictionary<string, object>>(this, MessageManager.LogoutNotification);
            messageManager.Unsubscribe<Dictionary<string, object>>(this, MessageManager.RefreshProducts);
            messageManager.Unsubscribe<Dictionary<string, object>>(this, MessageManager.StoreUpdate);
            messageManager.Unsubscribe<List<StoreGenderAvailability>>(this, MessageManager.OnGenderAvailabilityUpdate);
            ProductSearchViewModel.GenderChanged -= OnGenderChanged;
            ProductSearchViewModel.ClearedSearch -= OnSearchCleared;
            ProductSearchViewModel.SortChanged   -= OnSortChanged;
            SizeFiltersViewModel.SizesClosed -= OnSizesClosed;
        }

        void OnSearchCleared(object sender, EventArgs args)
        {
            RefreshProducts(scrollTo: 0);
        }

        /// <summary>
        /// Headers are rebuilt only when the gender crosses between kids and adult. For example,
        /// Women to Men changes nothing, while Men to Girls drops the sizes header.
        /// </summary>
        void OnGenderChanged(object sender, ProductSearchViewModel.GenderEventArgs args)
        {
            if (args.PreviousGender == args.NewGender)
            {
                return;
            }

            if (IsKids(args.PreviousGender))
            {
                if (!IsKids(args.NewGender))
                {
                    ConfigureFilterHeaders();
                }
            }
            else if (IsKids(args.NewGender))
            {
                ConfigureFilterHeaders();
            }
        }

        /// <summary>
        /// Runs when the size page closes. If My Sizes was on, or the page was opened from the
        /// toggle, the filter ends enabled exactly when sizes are saved.
        /// </summary>
        void OnSizesClosed(object sender, EventArgs args)
        {
            bool hasSelections = SizeFiltersViewModel.HasSelections();
            bool wasEnabled    = SizeFiltersViewModel.MySizesEnabled;

            if (wasEnabled || enteredSizesFromToggle)
            { 
                SizeFiltersViewModel.MySizesEnabled         = hasSelections;
                ProductSearchViewModel.ProductSearch.MySizesEnabled = hasSelections;
            }

            FilterHeaders[0].UpdateToggle();
            // Always refreshes at the top, even when the enabled state did not change.
            RefreshProducts(scrollTo: 0);

            // Entered Sizes from Toggle
            if(enteredSizesFromToggle & hasSelections)
            {
                AnalyticsConnect.LogEvent(Event.Browse_EnabledMySizes);
            }

            if(wasEnabled && !hasSelections)
            {
                AnalyticsConnect.LogEvent(Event.Browse_DisabledMySizes);
            }

            // Reset flag
            enteredSizesFromToggle = false;
            }

        /// <summary>
        /// Kids' genders get three headers with no sizes header. Other genders get four, with sizes
        /// first. View is last in both, which SelectedView relies on.
        /// </summary>
        void ConfigureFilterHeaders()
        {
            var gender = ProductSearchViewModel.ProductSearch.Gender;

            if (IsKids(gender))
            {
                FilterHeaders = new List<FilterHeader>() 
                                { FiltersHeader, SortHeader, ViewHeader };
            }
            else
            {
                FilterHeaders = new List<FilterHeader>() 
                                { MySizesHeader, FiltersHeader, SortHeader, ViewHeader };
            }
        }

        /// <summary>
        /// Only Girls and Boys count as kids.
        /// </summary>
        bool IsKids(Gender gender) =>
            gender == Gender.Girls ||
            gender == Gender.Boys;
    }
}
