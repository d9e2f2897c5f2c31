/*
 * Drives the home screen for one selected shopping gender: it picks the matching hero banner,
 * decides which promotional and kids banners apply, and refreshes them together with a carousel
 * and a department view model. The gender comes from saved settings at construction and changes
 * through a debounced tab selection that saves the choice and reruns RefreshBanners. Store gender
 * availability arrives through a messaging-center message and the App helpers; a change for the
 * kids gender currently on screen refreshes the banners again. A shared IsBusy flag, also true
 * during pull-to-refresh, gates the navigation commands so a second tap cannot push another page
 * while one push is in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Cms;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Configuration;
using GuestMobileApp.Views.Components.Banner;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels.Components;
using GuestMobileApp.Views;
using GuestMobileApp.Views.Home;
using GuestMobileApp.Views.ProductBrowse;
using GuestMobileApp.Views.Promotions;
using GuestMobileApp.Views.Search;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.Home
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Hosting page; every pushed page goes onto its Navigation stack.
        /// </summary>
        private readonly Page page;
        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

        public Command SearchCommand { get; private set; }
        public Command MenuCommand { get; private set; }
        public Command ShopCommand { get; private set; }
        public Command<Gender> SelectedGenderCommand { get; private set; }
        public Command RefreshCommand { get; private set; }

        /// <summary>
        /// Currently shown gender, read by every availability flag below and by
        /// ConfigureGenderBanners, so after changing it RefreshBanners must run for bound views to
        /// update.
        /// </summary>
        public Gender Gender { get; set; }

        private bool girlsAvailable;
        public bool GirlsAvailable
        {
            get { return girlsAvailable; }
            set
            {
                // Refreshes only when the flag really changed and the Girls tab is on screen; for
                // example, girls becoming unavailable while on the Girls tab swaps the girls
                // banners for the unavailable banner.
                if (SetProperty(ref girlsAvailable, value) && Gender == Gender.Girls)
                {
                    RefreshBanners().ForgetOrThrow();
                }
            }
        }

        private bool boysAvailable;
        public bool BoysAvailable
        {
            get { return boysAvailable; }
            set
            {
                // Same rule as GirlsAvailable, applied to the Boys tab.
                if (SetProperty(ref boysAvailable, value) && Gender == Gender.Boys)
                {
                    RefreshBanners().ForgetOrThrow();
                }
            }
        }
        
        /// <summary>
        /// Accepts every gender option, so none is hidden.
        /// </summary>
        public Predicate<GenderOptionViewModel> GenderDisplayPredicate { get; } =
            go => true;

        private readonly Banner womensBanner;
        private readonly Banner mensBanner;
        private readonly Banner girlsBanner;
        private readonly Banner boysBanner;
		private readonly BannerWithLink girlsUnavailableBanner;
		private readonly BannerWithLink boysUnavailableBanner;

		/// <summary>
		/// Built-in fallback content, handed to the matching Banner in the constructor.
		/// </summary>
		private readonly GenericBanner womensFallbackBanner =
            new GenericBanner("Women's Banner Fallback", "New and now. Tap to shop Women's.", "womens_evergreen_banner", 1177, 700);
        private readonly GenericBanner mensFallbackBanner =
            new GenericBanner("Men's Banner Fallback", "New and now. Tap to shop Men's.", "mens_evergreen_banner", 1177, 700);
        private readonly GenericBanner girlsFallbackBanner =
            new GenericBanner("Girls Banner Fallback", "New arrivals. Get new and exclusive girls' styles. Shop now.", "girls_evergreen_banner", 1177, 700);
        private readonly GenericBanner boysFallbackBanner =
            new GenericBanner("Boys Banner Fallback", "New arrivals. Get new and exclusive boys' styles. Shop now.", "boys_evergreen_banner", 1177, 700);
        /// <summary>
        /// The unavailable fallbacks carry a link read from configuration, one per kids gender.
        /// </summary>
        private readonly CmsBannerWithLink girlsUnavailableFallbackBanner =
            new CmsBannerWithLink(Context.Resolve<IConfiguration>().GirlsUrl, "Girls Unavailable Fallback", "The store you are currently shopping does not have a full selection of girls' product. Shop our full girls' selection at shop.example. Visit shop.example.", "girls_unavailable_banner", 1177, 1400);
        private readonly CmsBannerWithLink boysUnavailableFallbackBanner =
            new CmsBannerWithLink(Context.Resolve<IConfiguration>().BoysUrl, "Boys Unavailable Fallback", "The store you are currently shopping does not have a full selection of boys' product. Shop our full boys' selection at shop.example. Visit shop.example.", "boys_unavailable_banner", 1177, 1400);

        /// <summary>
        /// Holds one of the four gender banners, chosen by ConfigureGenderBanners.
        /// </summary>
        private Banner genderBanner;
        public Banner GenderBanner
        {
            get => genderBanner;
            set => SetProperty(ref genderBanner, value);
        }

        private Banner ixdeliaCardBanner;
        public Banner IxdeliaCardBanner
        {
            get => ixdeliaCardBanner;
            set => SetProperty(ref ixdeliaCardBanner, value);
        }

        private BannerWithLink kidsBanner;
        public BannerWithLink KidsBanner
        {
            get => kidsBanner;
            set => SetProperty(ref kidsBanner, value);
        }

        private UncachedBanner promotionsBanner;
        public UncachedBanner PromotionsBanner
        {
            get => promotionsBanner;
            set => SetProperty(ref promotionsBanner, value);
        }
        
        /// <summary>
        /// Source for the pending tab switch; SetActiveTab swaps in a new one and cancels the
        /// previous one.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public HomeCarouselViewModel CarouselViewModel { get; private set; }

        public DepartmentViewModel DepartmentViewModel { get; private set; }

        public HomeViewModel(HomePage homePage)
        {
            page = homePage;
            NavigationPage.SetBackButtonTitle(page, "Home");

            Gender = SettingsManager.HomeGender.Get();

            // ShopCommand must exist before the four gender banners, which take it as their tap
            // command.
            ShopCommand = new Command(async () => await TappedShop(), () => !IsBusy);
            womensBanner = new Banner("Womens", "/banner/womens-banner", womensFallbackBanner, ShopCommand);
            mensBanner = new Banner("Mens", "/banner/mens-banner", mensFallbackBanner, ShopCommand);
            girlsBanner = new Banner("Girls", "/banner/girls-banner", girlsFallbackBanner, ShopCommand);
            boysBanner = new Banner("Boys", "/banner/boys-banner", boysFallbackBanner, ShopCommand);
            girlsUnavailableBanner = new BannerWithLink("Girls Unavailable", "/banner/girls-unavailable-banner", girlsUnavailableFallbackBanner, () => !IsBusy);
            boysUnavailableBanner = new BannerWithLink("Boys Unavailable", "/banner/boys-unavailable-banner", boysUnavailableFallbackBanner, () => !IsBusy);

            // Refreshes all six gender-specific banners in the background, not only the one for
            // the current gender.
            LoadBanners().ForgetOrThrow();

            PromotionsBanner = new UncachedBanner("Promotions", "/banner/promotions-banner", new Command(async () => await ViewPromotionPage(), () => !IsBusy));

            IxdeliaCardBanner = new Banner("Ixdelia Card", "/banner/ixdelia-card-banner", new Command(async () => await ViewIxdeliaCardPage(), () => !IsBusy));

            KidsBanner = new BannerWithLink("Kids", "/banner/kids-banner", () => !IsBusy);

            ConfigureGenderBanners();

            SearchCommand = new Command(async () => await ViewSearchPage(), () => !IsBusy);
            MenuCommand = new Command(async () => await ViewMenu(), () => !IsBusy);
            // Tab taps go through the debounce in SetActiveTab rather than straight to LoadTab.
            SelectedGenderCommand = new Command<Gender>(SetActiveTab);
            // Gated on its own flag rather than IsBusy, because IsBusy is also true while pulling.
            RefreshCommand = new Command(async () => await PullToRefresh(), () => !IsPullingToRefresh);
            
            // Runs after the commands exist, because setting IsBusy calls ChangeCanExecute on
            // ShopCommand, MenuCommand and SelectedGenderCommand.
            CheckIfExemptFromLogin();

            // Both child view models must exist before ResetGenderAvailability, since an
            // availability change on a kids tab calls RefreshBanners, which refreshes them.
            CarouselViewModel = new HomeCarouselViewModel(homePage.Navigation, Gender);
            DepartmentViewModel = new DepartmentViewModel(homePage.Navigation, Gender);

            ResetGenderAvailability(null, App.GenderAvailabilities);
            
            RefreshBanners().ForgetOrThrow();
            MessagingCenter.Subscribe<object>(this, MessageManager.HomeRefresh, async _ => await RefreshBanners());
            MessagingCenter.Subscribe<object, List<StoreGenderAvailability>>(this, MessageManager.OnGenderAvailabilityUpdate, ResetGenderAvailability);
        }

        /// <summary>
        /// The list is only checked for null; availability for each kids gender is then read
        /// through App.IsGenderAvailable.
        /// </summary>
        private void ResetGenderAvailability(object sender, List<StoreGenderAvailability> sga)
        {
            if (sga != null)
            {
                BoysAvailable = App.IsGenderAvailable(Gender.Boys);
                GirlsAvailable = App.IsGenderAvailable(Gender.Girls);
            }
        }

        private async Task PullToRefresh()
        {
            // Setting this also makes IsBusy true and disables RefreshCommand until the refresh
            // finishes.
            IsPullingToRefresh = true;
            await RefreshBanners();
            IsPullingToRefresh = false;
        }

        public bool IsGenderAvailable =>
            IsShoppingAdults || IsShoppingKids;

        public bool IsShoppingAdults =>
            Gender == Gender.Men
            || Gender == Gender.Women;

        /// <summary>
        /// Example: on the Boys tab with BoysAvailable false this is false and IsKidsUnavailable is
        /// true, so only the unavailable banner is refreshed.
        /// </summary>
        public bool IsShoppingKids =>
            Gender == Gender.Boys && BoysAvailable
            || Gender == Gender.Girls && GirlsAvailable;

        public bool IsKidsUnavailable =>
            Gender == Gender.Boys && !BoysAvailable
            || Gender == Gender.Girls && !GirlsAvailable;

        /// <summary>
        /// Any gender other than Girls yields the boys banner; the value matters only while
        /// IsKidsUnavailable is true.
        /// </summary>
        public BannerWithLink KidsUnavailableBanner =>
            Gender == Gender.Girls
                ? girlsUnavailableBanner
                : boysUnavailableBanner;

        public bool IsKidsGender =>
            Gender == Gender.Girls
            || Gender == Gender.Boys;

        private void CheckIfExemptFromLogin()
        {
            var showLoginPolicy = SettingsManager.ShouldSeeLoginPolicy.Get();
            if (showLoginPolicy)
            {
                // IsBusy is true only for the synchronous call that presents the popup.
                IsBusy = true;
                popupUtil.PresentFullscreen("Login Policy Pop Up", typeof(LoginPolicyPage));
                IsBusy = false;
            }
        }

        private void SetActiveTab(Gender selectedGender)
        {
            // Cancelling the previous source drops a tab switch still waiting out its delay, so
            // taps within 0.15 seconds of each other load only the last selected gender.
            Interlocked
                .Exchange(ref cancellationTokenSource, new CancellationTokenSource())
                .Cancel();
            // The token read here belongs to the new source; the continuation runs on the UI
            // synchronization context, and only if the delay completed without cancellation.
            Task.Delay(TimeSpan.FromSeconds(.15), cancellationTokenSource.Token)
                .ContinueWith(obj => LoadTab(selectedGender),
                    cancellationTokenSource.Token,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void LoadTab(Gender gender)
        {
            IsBusy = true;

            // The gender is passed to both child view models and saved, so the next construction
            // starts on this tab.
            Gender = gender;
            CarouselViewModel.CurrentGender = gender;
            DepartmentViewModel.CurrentGender = gender;

            SettingsManager.HomeGender.Set(gender);

            RefreshBanners().ForgetOrThrow();

            IsBusy = false;
        }

        private bool isBusy;
        public bool IsBusy
        {
            // Pull-to-refresh counts as busy, so the navigation commands stay disabled during it.
            get { return isBusy || isPullingToRefresh; }
            set
            {
                // Command states are re-evaluated only when the backing flag really changes.
                if (SetProperty(ref isBusy, value))
                {
                    ShopCommand.ChangeCanExecute();
                    MenuCommand.ChangeCanExecute();
                    SelectedGenderCommand.ChangeCanExecute();
                }
            }
        }

        private bool isPullingToRefresh;
        public bool IsPullingToRefresh
        {
            get { return isPullingToRefresh; }
            set
            {
                if (SetProperty(ref isPullingToRefresh, value))
                {
                    // IsBusy depends on this flag, so its change is announced too.
                    OnPropertyChanged(nameof(IsBusy));
                    RefreshCommand.ChangeCanExecute();
                }
            }
        }

        private async Task TappedShop()
        {
            IsBusy = true;

            LogShopSelection(Gender);

            await page.Navigation.PushAsync(new ProductBrowsePage(Gender));

            IsBusy = false;
        }

        public async Task ViewProductBrowsePage(Gender gender, string originalSource)
        {
            // Pushes product browse for any gender with a source label, without touching IsBusy.
            await page.Navigation.PushAsync(new ProductBrowsePage(gender, (Promotion)null, originalSource));
        }

        private async Task ViewPromotionPage()
        {
            IsBusy = true;

            await page.Navigation.PushAsync(new PromotionsPage());

            IsBusy = false;
        }

        private async Task ViewIxdeliaCardPage()
        {
            IsBusy = true;

            await page.Navigation.PushAsync(new IxdeliaCardMenuPage());

            IsBusy = false;
        }

        private async Task ViewMenu()
        {
            IsBusy = true;

            await page.Navigation.PushAsync(new MainMenuPage());

            IsBusy = false;
        }

        private async Task ViewSearchPage()
        {
            IsBusy = true;
            await page.Navigation.PushAsync(new SearchPage(Gender));
            IsBusy = false;
        }
        
        private void LogShopSelection(Gender gender)
        {
            EventLogger.LogEvent("Selected Shop Gender - " + gender, new Dictionary<string, string> { { "Category", gender.ToString() } });
            AnalyticsConnect.LogEvent(Event.Browse_ShopGender, gender.ToString());
        }

        /// <summary>
        /// A gender outside these four cases leaves GenderBanner unchanged.
        /// </summary>
        private void ConfigureGenderBanners()
        {
            switch (Gender)
            {
                case Gender.Men:
                    GenderBanner = mensBanner;
                    break;

                case Gender.Women:
                    GenderBanner = womensBanner;
                    break;

                case Gender.Girls:
                    GenderBanner = girlsBanner;
                    break;

                case Gender.Boys:
                    GenderBanner = boysBanner;
                    break;
            }
        }

        private async Task LoadBanners()
        {
            await Task.WhenAll(
                womensBanner.Refresh(),
                mensBanner.Refresh(),
                girlsBanner.Refresh(),
                boysBanner.Refresh(),
                girlsUnavailableBanner.Refresh(),
                boysUnavailableBanner.Refresh()
            );
        }

        private async Task RefreshBanners()
        {
            // The banner is chosen and the derived flags announced first, since they depend on a
            // Gender or availability that may have changed.
            ConfigureGenderBanners();
            OnPropertyChanged(nameof(IsShoppingAdults));
            OnPropertyChanged(nameof(IsShoppingKids));
            OnPropertyChanged(nameof(IsGenderAvailable));
            OnPropertyChanged(nameof(IsKidsUnavailable));

            var tasks = new List<Task>();

            // Gender availability is reloaded on every refresh, even when no banner applies.
            tasks.Add(App.ReloadGenderAvailability());
            // Example: on the Women tab the list gets the availability reload, gender banner,
            // carousel, department, promotions and card banner; on an available Girls tab the kids
            // banner takes the place of the last two.
            if (IsGenderAvailable)
            {
                tasks.Add(GenderBanner.Refresh());
                tasks.Add(CarouselViewModel.Refresh());
                tasks.Add(DepartmentViewModel.Refresh());

                if (IsShoppingAdults)
                {
                    tasks.Add(PromotionsBanner.Refresh());
                    tasks.Add(IxdeliaCardBanner.Refresh());
                }

                if (IsShoppingKids)
                {
                    tasks.Add(KidsBanner.Refresh());
                }
            }

            if (IsKidsUnavailable)
            {
                // Announced so the view binds to the banner for the current kids gender before it
                // refreshes.
                OnPropertyChanged(nameof(KidsUnavailableBanner));
                tasks.Add(KidsUnavailableBanner.Refresh());
            }

            // Awaits all gathered refreshes together, so a fault in any of them surfaces here.
            await Task.WhenAll(tasks);
        }

        public override void CleanUp()
        {
            // Removes both subscriptions made in the constructor, so later messages no longer
            // reach this instance.
            MessagingCenter.Unsubscribe<object>(this, MessageManager.HomeRefresh);
            MessagingCenter.Unsubscribe<object, List<StoreGenderAvailability>>(this, MessageManager.OnGenderAvailabilityUpdate);
        }
    }
}
