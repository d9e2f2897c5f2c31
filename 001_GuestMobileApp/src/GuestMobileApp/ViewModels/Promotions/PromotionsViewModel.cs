/*
 * Loads the list of promotions, wraps each one in a PromotionViewModel, and opens a promotion's
 * detail modal when it is tapped. RefreshPromotions runs at construction and from RefreshCommand.
 * It clears the flags and the list first, then either fills Promotions and sets IsEmpty, or sets
 * an empty list with IsError. IsBusy is true during a load or a tap and disables
 * TappedPromotionCommand; RefreshCommand has no can-execute check, so it can start while a load is
 * running.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Net;
using Xamarin.Forms;
using static GuestMobileApp.App;

namespace GuestMobileApp.ViewModels.Promotions
{
    public class PromotionsViewModel: BaseViewModel
    {
        private readonly INavigation Navigation;
        private readonly PromotionService promotionService = Context.Resolve<PromotionService>();
        public Command RefreshCommand { get; set; }
        public Command<Cms.Model.Promotion> TappedPromotionCommand { get; set; }
        private bool isRefreshing;
        private bool isBusy;
        private bool isError;
        private bool isEmpty;
        private List<PromotionViewModel> promotions;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (SetProperty(ref isBusy, value))
                {
                    // Calls into both commands, which is why the constructor creates them before
                    // the first refresh sets IsBusy.
                    RefreshCommand.ChangeCanExecute();
                    TappedPromotionCommand.ChangeCanExecute();
                }
            }
        }

        public bool IsError
        {
            get => isError;
            set
            {
                if (SetProperty(ref isError, value))
                {
                    OnPropertyChanged(nameof(IsPlaceholderVisible));
                }
            }
        }

        public bool IsEmpty
        {
            get => isEmpty;
            set
            {
                if(SetProperty(ref isEmpty, value))
                {
                    OnPropertyChanged(nameof(IsPlaceholderVisible));
                }
            }
        }

        /// <summary>
        /// A single placeholder covers both the no-results and the failed-load cases.
        /// </summary>
        public bool IsPlaceholderVisible => IsEmpty || IsError;

        public List<PromotionViewModel> Promotions
        {
            get => promotions;
            set => SetProperty(ref promotions, value);
        }

        public PromotionsViewModel(INavigation navigation)
        {
            Navigation = navigation;
            // Has no can-execute delegate, so ChangeCanExecute in IsBusy does not block a refresh.
            RefreshCommand = new Command(async arg => await RefreshPromotions());
            TappedPromotionCommand = new Command<Cms.Model.Promotion>(async p => await TappedPromotion(p), args => IsBusy == false);
            // Started without awaiting; the list and flags update when the call completes.
            RefreshPromotions().ForgetOrThrow();
        }

        private async Task TappedPromotion(Cms.Model.Promotion promotion)
        {
            IsBusy = true;

            // A null promotion just clears IsBusy with no navigation or logging.
            if (promotion != null)
            {
                LogPromotionSelection(promotion);
                // "PromotionsPage" is passed as the source label for the detail view's analytics
                // and browse navigation.
                await Views.Promotions.PromotionDetailPage.PushModal(promotion.Id, "PromotionsPage");
            }

            IsBusy = false;
        }

        private async Task RefreshPromotions()
        {
            IsBusy = true;
            IsError = false;
            IsEmpty = false;
            // Clearing the list first removes stale tiles while the new request is running.
            Promotions = null;
            ServiceResponse<List<Cms.Model.Promotion>> response = await promotionService.FindAll();
            if (response.IsSuccess)
            {
                Promotions = response.Data.Select(x => new PromotionViewModel(x)).ToList();
                // An empty but successful response shows the placeholder, with IsError left false.
                IsEmpty = Promotions == null || Promotions.Count == 0;
            }
            else
            {
                // An empty list plus IsError shows the placeholder instead of leaving Promotions
                // null.
                Promotions = new List<PromotionViewModel>();
                IsError = true;
            }
            // Reset on both paths, so a pull-to-refresh indicator stops whether the load succeeded
            // or failed.
            IsRefreshing = false;
            IsBusy = false;
        }

        private void LogPromotionSelection(Cms.Model.Promotion promotion)
        {
            // ShortName is preferred as the event label, with Title used when it is null.
            AnalyticsConnect.LogEvent(Configuration.Event.Promotion_ViewedPromotionDetails, promotion.ShortName ?? promotion.Title, promotion.ReportingParams);
        }
    }
}
