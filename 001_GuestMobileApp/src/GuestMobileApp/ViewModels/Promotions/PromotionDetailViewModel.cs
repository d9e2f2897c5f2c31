/*
 * Backs a modal promotion detail screen: it loads a PromotionDetail by alias or by id, decides
 * whether the product carousel and gender tabs show, and drives an embedded
 * PromotionCarouselViewModel. Each constructor builds the carousel first, sets Gender (which the
 * setter copies to the carousel), creates the commands, and then starts the load without awaiting
 * it. SetupPromotionDetail stores the result, hands the promotion to the carousel, and refreshes
 * the carousel only when the current gender is among the offered options. IsBusy disables
 * ShowAllCommand and ToggleCarouselCommand while Shop All runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using Newtonsoft.Json.Linq;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels.Components;
using GuestMobileApp.Views.Components;
using GuestMobileApp.Views.ProductBrowse;
using Xamarin.Forms;
using static GuestMobileApp.App;
using Event = GuestMobileApp.Configuration.Event;

namespace GuestMobileApp.ViewModels.Promotions
{
    public class PromotionDetailViewModel: BaseViewModel
    {
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        private readonly PromotionService promotionService = Context.Resolve<PromotionService>();
        public Command CloseCommand { get; private set; }
        public Command ToggleCarouselCommand { get; set; }
        public Command SelectedGenderCommand { get; set; }
        public Command ShowAllCommand { get; set; }
        private PromotionDetail promotionDetail;
        private bool isBusy;
        private Manager.Gender gender;
        private bool isCarouselVisible;
        /// <summary>
        /// Starts expanded, so the toggle first shows "ic_down" and the hide help text.
        /// </summary>
        private bool carouselExpanded = true;
        private string source { get; set; }

        #region Observables
        
        public PromotionCarouselViewModel CarouselViewModel { get; }
        
        public INavigation Navigation { get; }

        public string CarouselStateImage => CarouselExpanded ? "ic_down" : "ic_up";

        public string CarouselToggleName => CarouselExpanded ? "Product Carousel visible" : "Product Carousel hidden";

        public string CarouselToggleHelpText => CarouselExpanded ? "Tap to hide carousel" : "Tap to show Carousel";

        public PromotionDetail PromotionDetail
        {
            get => promotionDetail;
            set
            {
                // Every new detail recomputes carousel visibility: there must be a Promotion and
                // at least one available gender.
                if (SetProperty(ref promotionDetail, value))
                {
                    IsCarouselVisible = PromotionDetail?.Promotion != null && HasValidResults();
                    OnPropertyChanged(nameof(IsGenderSelectionVisible));
                    OnPropertyChanged(nameof(GenderOptions));
                }
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (SetProperty(ref isBusy, value))
                {
                    // Calls into both commands, so IsBusy must not be set before CreateCommands
                    // has run.
                    ShowAllCommand.ChangeCanExecute();
                    ToggleCarouselCommand.ChangeCanExecute();
                }
            }
        }

        public Manager.Gender Gender
        {
            get => gender;
            set
            {
                // SetProperty reports no change when the value equals the current field, so the
                // constructors also assign CurrentGender directly to make sure the carousel gets
                // the first value.
                if(SetProperty(ref gender, value))
                {
                    CarouselViewModel.CurrentGender = gender;
                }
            }
        }

        public bool IsGenderSelectionVisible => PromotionDetail?.Promotion != null && HasMultipleResults();

        /// <summary>
        /// Counts genders that pass IsGenderAvailable; for example, two passing genders give 2 &gt;
        /// 1, which is true, and one gives false. Throws if PromotionDetail is null, so
        /// IsGenderSelectionVisible checks Promotion first.
        /// </summary>
        public bool HasMultipleResults()
        {
            return (PromotionDetail.Products?.Genders?.FindAll(x => IsGenderAvailable(x)).Count ?? 0) > 1;
        }

        /// <summary>
        /// Same count with a threshold of zero: a single available gender is enough for the
        /// carousel to show.
        /// </summary>
        public bool HasValidResults()
        {
            return (PromotionDetail.Products?.Genders?.FindAll(x => IsGenderAvailable(x)).Count ?? 0) > 0;
        }

        /// <summary>
        /// Unlike the two counts above, this list is not filtered by IsGenderAvailable; it falls
        /// back to an empty list when products or genders are missing.
        /// </summary>
        public List<Manager.Gender> GenderOptions => PromotionDetail?.Products?.Genders ?? new List<Manager.Gender>();

        public bool IsCarouselVisible
        {
            get => isCarouselVisible;
            set
            {
                if (SetProperty(ref isCarouselVisible, value))
                {
                    OnPropertyChanged(nameof(IsCarouselVisiblyExpanded));
                }
            }
        }

        public bool IsCarouselVisiblyExpanded => IsCarouselVisible && CarouselExpanded;

        public bool CarouselExpanded
        {
            get => carouselExpanded;
            set
            {
                if (SetProperty(ref carouselExpanded, value))
                {
                    OnPropertyChanged(nameof(CarouselStateImage));
                    OnPropertyChanged(nameof(CarouselToggleName));
                    OnPropertyChanged(nameof(CarouselToggleHelpText));
                    OnPropertyChanged(nameof(IsCarouselVisiblyExpanded));
                }
            }
        }

        #endregion 

        public PromotionDetailViewModel(string alias, INavigation navigation, string source)
        {
            this.source = source;
            CarouselViewModel = new PromotionCarouselViewModel(navigation, source);
            // The setter also copies the value to the carousel when it changes.
            Gender = SettingsManager.HomeGender.Get();
            CarouselViewModel.CurrentGender = Gender;
            Navigation = navigation;
            CreateCommands();
            // The load runs in the background; PromotionDetail and the carousel fill in when it
            // completes.
            GetPromotionDetailByAlias(alias).ForgetOrThrow();
        }

        public PromotionDetailViewModel(long promotionId, INavigation navigation, string source, Manager.Gender? gender = null)
        {
            this.source = source;
            CarouselViewModel = new PromotionCarouselViewModel(navigation, source);
            // An explicit gender from the caller takes precedence over the stored home gender.
            Gender = gender ?? SettingsManager.HomeGender.Get();
            CarouselViewModel.CurrentGender = Gender;
            Navigation = navigation;
            CreateCommands();
            GetPromotionDetailById(promotionId).ForgetOrThrow();
        }

        private async Task GetPromotionDetailById(long promotionId)
        {
            // Uses Gender as it stands when the request starts, which is the value set in the
            // constructor.
            var response = await promotionService.FindById(promotionId, preferenceManager.GetStore().StoreNumber, Gender, 0, 10);
 
            await SetupPromotionDetail(response);
        }

        private async Task GetPromotionDetailByAlias(string alias)
        {
            var response = await promotionService.FindByAlias(alias, preferenceManager.GetStore().StoreNumber, Gender, 0, 10);

            await SetupPromotionDetail(response);
        }

        private async Task SetupPromotionDetail(ServiceResponse<PromotionDetail> response)
        {
            // A failure other than NotFound clears the backing field without raising a change
            // notification; a NotFound response goes on to the Data check.
            if (response.IsFailure && System.Net.HttpStatusCode.NotFound != response.StatusCode)
            {
                promotionDetail = null;
                return;               
            }

            if (response.Data == null)
            {
                return;
            }

            PromotionDetail = response.Data;

            // Without products, the carousel never receives the promotion, so its Refresh stays a
            // no-op.
            if (PromotionDetail.Products == null)
            {
                return;
            }

            CarouselViewModel.Promotion = PromotionDetail.Promotion;

            // If the current gender is not among the options, the carousel is left unloaded until
            // a tab is chosen.
            if (GenderOptions.Contains(Gender))
            {
                await CarouselViewModel.Refresh();
            }
        }

        private void CreateCommands()
        {
            CloseCommand = new Command(ExitModal);
            // Choosing a tab changes only the carousel's gender and reloads it; the Gender
            // property here is not updated.
            SelectedGenderCommand = new Command<Manager.Gender>(async gender => await LoadTab(gender));
            ShowAllCommand = new Command(async () => await ShowAll(), () => !IsBusy);
            ToggleCarouselCommand = new Command(ToggleCarousel, () => !IsBusy);
        }

        private void ToggleCarousel()
        {
            CarouselExpanded = !CarouselExpanded;
        }

        private async Task LoadTab(Manager.Gender selectedGender)
        {
            CarouselViewModel.CurrentGender = selectedGender;
            await CarouselViewModel.Refresh();
        }

        private async Task ShowAll()
        {
            // Disables ShowAllCommand and ToggleCarouselCommand until ShowMore completes.
            IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Promotion_TappedShopAllOnPromotion, PromotionDetail?.Title, PromotionDetail?.Promotion?.ReportingParams);
            await CarouselViewModel.ShowMore();
            IsBusy = false;
        }

        private void ExitModal()
        {
            // The pop is started but not awaited.
            Navigation.PopModalAsync();
        }
    }
}
