/*
 * Shows the signed-in guest's loyalty status: it fetches the loyalty record and a rewards
 * description from LoyaltyService, turns the tier into display text, and offers enroll, refresh
 * and link-opening commands. Loading starts in the constructor without being awaited. Updates can
 * also arrive through the RefreshLoyalty message, which sets LoyaltyResponse and the tier text the
 * same way a fetch does. IsEnrolling gates both the enroll and refresh commands, IsBusy reflects
 * an in-progress refresh, and visibility follows the response's LoyaltyHidden flag.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Manager;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using GuestMobileApp.Net;

namespace GuestMobileApp.ViewModels.GuestProfile
{
    public class LoyaltyViewModel : BaseViewModel
    {
        private readonly IConfiguration config = Context.Resolve<IConfiguration>();
        private readonly LoyaltyService loyaltyService = Context.Resolve<LoyaltyService>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();

        private bool isBusy;
        private bool isEnrolling;
        private bool isErrorVisible;
        private string tierSnippet;
        private LoyaltyResponse loyaltyResponse;
        private string loyaltySnippet;
        private bool isVisible = true;

        public Command InfoCommand { get; private set; }
        public Command TermsAndConditionsCommand { get; private set; }
        public Command EnrollCommand { get; private set; }
        public Command TapRefreshCommand { get; private set; }

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public bool IsEnrolling
        {
            get { return isEnrolling; }
            set
            {
                if (SetProperty(ref isEnrolling, value))
                {
                    EnrollCommand.ChangeCanExecute();
                }
            }
        }

        public bool IsErrorVisible
        {
            get { return isErrorVisible; }
            set { SetProperty(ref isErrorVisible, value); }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        public string TierSnippet
        {
            get { return tierSnippet; }
            set { SetProperty(ref tierSnippet, value); }
        }

        public LoyaltyResponse LoyaltyResponse
        {
            get { return loyaltyResponse; }
            set
            {
                // A hidden response hides the view even when SetProperty reports no change, such
                // as when the same response is assigned again.
                if (value?.LoyaltyHidden == true)
                {
                    IsVisible = false;
                }

                if (SetProperty(ref loyaltyResponse, value))
                {
                    OnPropertyChanged(nameof(Enrolled));
                    OnPropertyChanged(nameof(CanEnroll));
                    // Recomputed only on a change; a null response gives null ?? false, so the
                    // view becomes visible again.
                    IsVisible = !(value?.LoyaltyHidden ?? false);
                }
            }
        }

        public bool Enrolled
        {
            // Both Enrolled and CanEnroll are false when there is no response, so a logged-out
            // guest sees neither state.
            get { return LoyaltyResponse?.Enrolled == true; }
        }

        public bool CanEnroll
        {
            get { return LoyaltyResponse?.Enrolled == false; }
        }

        public string LoyaltySnippet
        {
            get { return loyaltySnippet; }
            set { SetProperty(ref loyaltySnippet, value); }
        }

        public LoyaltyViewModel(Page page)
        {
            InfoCommand = new Command(() =>
            {
                Device.OpenUri(new Uri(config.LoyaltyInfoUrl));
            });

            TermsAndConditionsCommand = new Command(OpenTermsAndConditions);
            // Refresh is also blocked while enrolling, so an enrollment result cannot be
            // overwritten mid-request.
            EnrollCommand = new Command(async () => await EnrollCustomer(), () => !IsEnrolling);
            TapRefreshCommand = new Command(async () => await RefreshLoyalty(), () => !IsEnrolling);

            // Fire-and-forget, so the constructor returns before any data arrives.
            RefreshLoyalty().ForgetOrThrow();

            messageManager.Subscribe(this, MessageManager.RefreshLoyalty, (object sender, LoyaltyResponse loyalty) =>
            {
                LoyaltyResponse = loyalty;
                SetTierSnippet(loyalty?.LoyaltyTier);
            });
        }

        public async Task RefreshLoyalty()
        {
            IsBusy = true;
            // The rewards description is fetched only while it is still null, and it runs
            // alongside the response fetch without being awaited, so IsBusy may clear before it
            // arrives.
            if (loyaltySnippet == null)
            {
                RefreshLoyaltySnippet().ForgetOrThrow();
            }

            await GetLoyaltyResponse();

            IsBusy = false;
        }

        private async Task GetLoyaltyResponse()
        {
            IsErrorVisible = false;

            var guest = await preferenceManager.GetGuestAsync();

            // For a logged-out guest no request is made; the response is cleared instead.
            if (guest.IsLoggedIn())
            {
                var response = await loyaltyService.GetLoyaltyResponse(guest);

                // The success and failure checks are separate, so a null response sets neither and
                // the error stays hidden.
                if (response?.IsSuccess == true)
                {
                    LoyaltyResponse = response.Data;
                    if (LoyaltyResponse != null)
                    { 
                        SetTierSnippet(LoyaltyResponse.LoyaltyTier);
                    }  
                }

                if (response?.IsFailure == true)
                {
                    IsErrorVisible = true;
                }
            }
            else
            {
                LoyaltyResponse = null;
            }
        }

        private async Task RefreshLoyaltySnippet()
        {
            var response = await loyaltyService.GetLoyaltySnippet();

            if (response?.IsSuccess == true)
            {
                LoyaltySnippet = response.Data.RewardsDescription;
            }
        }

        private void OpenTermsAndConditions(object obj)
        {
            Device.OpenUri(new Uri(config.LoyaltyTermsUrl));
        }

        private async Task EnrollCustomer()
        {
            // Setting IsEnrolling disables both the enroll and refresh commands through its
            // setter. On failure, the existing response is kept and no error is shown.
            IsEnrolling = true;
            var guest = await preferenceManager.GetGuestAsync();
            var response = await loyaltyService.Enroll(guest);
            if (response?.IsSuccess == true)
            {
                LoyaltyResponse = response.Data;
                SetTierSnippet(LoyaltyResponse?.LoyaltyTier);
            }
            IsEnrolling = false;
        }

        private void SetTierSnippet(Enumerations.Tier? tier)
        {
            // Maps the tier to display text. For example, PREMIER gives "YOU ARE A PREMIER MEMBER"
            // and null gives an empty string; any other value leaves the previous text in place.
            var snippet = "YOU ARE A";

            if (tier == null)
            {
                TierSnippet = "";
            }

            if (tier == Enumerations.Tier.MEMBER)
            {
                TierSnippet = $"{snippet} MEMBER";
            }
            else if (tier == Enumerations.Tier.PREMIER)
            {
                TierSnippet = $"{snippet} PREMIER MEMBER";
            }
            else if (tier == Enumerations.Tier.PREMIER_PLUS)
            {
                TierSnippet = $"{snippet} PREMIER+ MEMBER";
            }
        }
    }
}
