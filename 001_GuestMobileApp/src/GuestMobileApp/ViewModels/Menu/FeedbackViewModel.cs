/*
 * Backs a feedback form. SendFeedbackCommand reads the stored guest, sends the email and message
 * with the guest's id and store through GuestService, and then either shows a thank-you state or
 * runs the default error handling. IsBusy gates the send command and is cleared on each callback
 * path. The thank-you toggles move screen-reader focus to named views on ContentPage, which the
 * page must set first.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.Menu
{
    public class FeedbackViewModel : BaseViewModel
    {
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        private readonly GuestService guestService = Context.Resolve<GuestService>();

        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

        private readonly IAccessibility accessibility = Context.Resolve<IAccessibility>();

        public Xamarin.Forms.ContentPage ContentPage { get; set; }

        public Command SendFeedbackCommand { get; set; }

        public Command HideThankYouCommand { get; set; }

        private bool isBusy;

        private bool isThankYouVisible;

        private string email;

        private string message;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // SetProperty reports whether the value changed, so the command predicate is
                // re-evaluated only on a real transition.
                if (SetProperty(ref isBusy, value))
                {
                    SendFeedbackCommand.ChangeCanExecute();
                }
            }
        }

        public bool IsThankYouVisible
        {
            get { return isThankYouVisible; }
            set
            {
                SetProperty(ref isThankYouVisible, value);
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                OnPropertyChanged("Email");
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        public FeedbackViewModel()
        {
            SendFeedbackCommand = new Command(async () => await SendFeedback(), () => !IsBusy);
            HideThankYouCommand = new Command(HideThankYou);
        }

        public async Task SendFeedback()
        {
            IsBusy = true;
            // IsBusy is raised before the guest read, so the send command is disabled during the
            // whole exchange, not just the service call.
            Guest guest = await preferenceManager.GetGuestAsync();
            // A guest with no store passes the default value of the store type. The first callback
            // clears IsBusy inside ShowThankYou; the other two clear it and hand the response to
            // DefaultErrorHandling.
            guestService.Feedback(Email, Message, guest.Id, guest.Store.GetValueOrDefault(),
                response =>
                {
                    ShowThankYou();
                },
                response =>
                {
                    IsBusy = false;
                    response.DefaultErrorHandling();
                },
                response =>
                {
                    IsBusy = false;
                    response.DefaultErrorHandling();
                }).ForgetOrThrow();
        }

        private void HideThankYou()
        {
            IsThankYouVisible = false;

            accessibility.ScreenChanged(ContentPage.FindByName<View>("feedbackFormInstructions"));
        }

        private void ShowThankYou()
        {
            IsThankYouVisible = true;

            // Only the message is cleared, so the email stays filled for a later send.
            Message = "";
            IsBusy = false;

            accessibility.ScreenChanged(ContentPage.FindByName<View>("thankYouLabel"));
        }
    }
}
