/*
 * Drives a phone-number entry used to enroll a guest in loyalty: it restricts the Entry to digits,
 * validates the number, and sends it with the enrollment request. On success it stores the number
 * on the guest and broadcasts the returned loyalty data. It keeps the Entry it was built with and
 * hooks that Entry's Completed and TextChanged events, so pressing return fires the save button's
 * command. AlertMessage drives IsAlertAppearing, and IsBusy disables the save command during the
 * request.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Api;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using GuestMobileApp.Util;
using GuestMobileApp.Views.Components;
using GuestMobileApp.Model;

namespace GuestMobileApp.ViewModels.Loyalty
{
    public class GuestPhoneViewModel : BaseViewModel
    {
        private string alertMessage;
        private string phoneNumber;
        private bool isBusy;
        private bool isAlertAppearing;
        private bool changesSaved;
        public Command SavePhoneDetails { get; private set; }
        public Command EndEditingCommand { get; private set; }
        public Command UnfocusCommand { get; private set; }

        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        private readonly LoyaltyService loyaltyService = Context.Resolve<LoyaltyService>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();
        private IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

        private Entry phoneNumberEntry;

        public GuestPhoneViewModel(Entry Phone, ButtonWithActivityIndicator SavePhoneButton)
        {
            phoneNumberEntry = Phone;
            // Runs the button's own command rather than SavePhoneDetails, so the button's behavior
            // applies to both paths.
            Phone.Completed += (s, e) => {
                SavePhoneButton.ButtonCommand.Execute(null);
            };

            Phone.TextChanged += (s, e) => {
                if (e.NewTextValue != null)
                {
                    var entry = s as Entry;
                    // Keeps at most 10 digits. For example, "55512" stays, while "5551a" or an
                    // eleventh digit reverts to the previous text; an empty field matches {0,10}.
                    if (entry != null && !Regex.IsMatch(e.NewTextValue, "^[0-9]{0,10}$"))
                    {
                        // Restoring the old text raises TextChanged again, and the old text passes
                        // the check.
                        entry.Text = e.OldTextValue;
                    }
                }
            };

            SavePhoneDetails = new Command(async () =>
                await SavePhoneNumber(),
                () => !IsBusy);

            EndEditingCommand = new Command(EndEditing);
            UnfocusCommand = new Command(Unfocus);
        }

        private void Unfocus()
        {
            if (this.phoneNumberEntry.IsFocused)
            {
                this.phoneNumberEntry.Unfocus();
            }
        }

        private void EndEditing()
        {
            Unfocus();
            // Closing popups is part of ending edits, both here and after a successful save.
            popupUtil.CloseAll();
        }

        public string AlertMessage
        {
            get { return this.alertMessage; }
            set
            {
                if (SetProperty(ref this.alertMessage, value))
                {
                    // An empty message hides the alert and any other text shows it; this is
                    // evaluated only when the message changes.
                    if (value.Equals(""))
                    {
                        IsAlertAppearing = false;
                    }
                    else
                    {
                        IsAlertAppearing = true;
                    }
                }
            }
        }

        public string PhoneNumber
        {
            get { return this.phoneNumber; }
            set { SetProperty(ref this.phoneNumber, value); }
        }

        public bool IsBusy
        {
            get { return this.isBusy; }
            set
            {
                if (SetProperty(ref this.isBusy, value))
                {
                    SavePhoneDetails.ChangeCanExecute();
                }
            }
        }

        public bool IsAlertAppearing
        {
            get { return this.isAlertAppearing; }
            set { SetProperty(ref this.isAlertAppearing, value); }
        }

        public bool ChangesSaved
        {
            get { return this.changesSaved; }
            set { SetProperty(ref this.changesSaved, value); }
        }

        private async Task SavePhoneNumber()
        {
            // Validation order: a blank value prompts for the number, and fewer than 10 characters
            // asks for 10 digits. The TextChanged filter already caps input at 10 digits.
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                AlertMessage = "Please enter your phone number.";
                return;
            }

            if (phoneNumber.Length < 10)
            {
                AlertMessage = "Enter a 10 digit number.";
                return;
            }

            // A stale alert from an earlier attempt is cleared once the input passes.
            if (!string.IsNullOrWhiteSpace(AlertMessage))
            {
                AlertMessage = "";
            }

            // The guest is loaded before IsBusy is set, so the save command stays enabled during
            // this lookup.
            var guest = await preferenceManager.GetGuestAsync();
            IsBusy = true;
            phoneNumberEntry.Unfocus();
            var response = await loyaltyService.Enroll(guest, phoneNumber);

            // A failed response sets no alert; busy is cleared and the guest record is left
            // unchanged.
            if (response.IsSuccess)
            {
                guest.Customer.Phone = phoneNumber;
                // The updated guest is saved locally before the loyalty data is broadcast to
                // subscribers.
                await preferenceManager.SetGuestAsync(guest);
                messageManager.SendLoyaltyRefresh(this, response.Data);
                EndEditing();
            }
            IsBusy = false;
        }
    }
}
