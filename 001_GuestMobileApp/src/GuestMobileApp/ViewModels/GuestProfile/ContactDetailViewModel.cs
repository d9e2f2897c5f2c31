/*
 * Backs a contact-details form made of three Entry controls. It fills first name, last name and
 * phone from the stored guest, checks them, and passes them to
 * PreferenceManager.UpdateCustomerContactDetails. The constructor wires the entries so that
 * Completed moves focus down the form and, on the phone entry, runs the save button's command; it
 * also limits the phone entry to at most ten digits. IsBusy disables SaveContactDetailsCommand
 * while a save runs, and AlertMessage and AlertStyle drive an error label. After a successful
 * save, ChangesSaved is raised for three seconds before the caller's success action runs.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Util;
using GuestMobileApp.Api.Exceptions;
using GuestMobileApp.Configuration;
using GuestMobileApp.Net;
using GuestMobileApp.Views.Components;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GuestMobileApp.ViewModels.GuestProfile
{
    public class ContactDetailViewModel : BaseViewModel
    {
        private string firstName;
        private string lastName;
        private string phone;
        private bool isBusy;
        private bool isAlertAppearing;
        private bool changesSaved;
        private string alertMessage;
        private Style labelStyle;
        private Action<ServiceResponse<Customer>> success;
        
        private PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        
        private Entry firstNameEntry;
        private Entry lastNameEntry;
        private Entry phoneEntry;

        public Command SaveContactDetailsCommand { get; private set; }
        public Command EndEditingCommand { get; private set; }
        public Command UnfocusCommand { get; private set; }
        
        private IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

        private Style labelDanger = (Style) Application.Current.Resources["label_danger"];
        private Style labelSuccess = (Style) Application.Current.Resources["label_success"];


        /// <summary>
        /// The entries are kept so that Unfocus and a save can dismiss them. The button is used
        /// only through its ButtonCommand, which runs when the phone entry completes.
        /// </summary>
        public ContactDetailViewModel(Entry FirstNameEntry, Entry LastNameEntry, Entry PhoneEntry, ButtonWithActivityIndicator SaveDetailsButton, Action<ServiceResponse<Customer>> success = null)
        {
            firstNameEntry = FirstNameEntry;
            lastNameEntry = LastNameEntry;
            phoneEntry = PhoneEntry;
            
            FirstNameEntry.Completed += (s, e) => LastNameEntry.Focus();
            LastNameEntry.Completed += (s, e) => PhoneEntry.Focus();
            PhoneEntry.Completed += (s, e) => SaveDetailsButton.ButtonCommand.Execute(null);
            
            // Any edit that makes the text longer than ten characters or adds a non-digit is
            // undone by restoring the previous text. For example, typing 'a' after '555' gives
            // '555a', which fails the pattern and returns to '555'. A null new value is let
            // through.
            PhoneEntry.TextChanged += (sender, e) =>
            {
                if (e.NewTextValue != null)
                {
                    if (sender is Entry entry)
                    {
                        if (e.NewTextValue.Length > 10 || !Regex.IsMatch(e.NewTextValue, "^[0-9]*$"))
                        {
                            entry.Text = e.OldTextValue;
                        }
                    }   
                }
            };

            this.success = success;
            // The can-execute test is read again whenever IsBusy changes, so a second tap during a
            // save does nothing.
            SaveContactDetailsCommand = new Command(async () => await SaveContactdetails(), () => !IsBusy);
            EndEditingCommand = new Command(EndEditing);
            UnfocusCommand = new Command(Unfocus);
            
            // Loads the stored guest off the UI thread and sets the bound properties back on the
            // main thread; if the guest has no customer, the fields stay null.
            Task.Run(async () =>
            {
                Guest guest = await preferenceManager.GetGuestAsync();
                if (guest.Customer != null) 
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FirstName = guest.Customer.FirstName;
                        LastName = guest.Customer.LastName;
                        Phone = guest.Customer.Phone;
                    });
                }
            });
        }

        private void Unfocus()
        {
            firstNameEntry.Unfocus();
            lastNameEntry.Unfocus();
            phoneEntry.Unfocus();
        }

        /// <summary>
        /// Closes every popup shown through IPopupUtil.
        /// </summary>
        private void EndEditing()
        {
            popupUtil.CloseAll();
        }
        
        public string FirstName
        {
            get => firstName;
            set => SetProperty(ref firstName, value);
        }
        
        public string LastName
        {
            get => lastName;
            set => SetProperty(ref lastName, value);
        }
        
        public string Phone
        {
            get => phone;
            set => SetProperty(ref phone, value);
        }

        public bool IsAlertAppearing
        {
            get => isAlertAppearing;
            set => SetProperty(ref isAlertAppearing, value);
        }
        
        public bool ChangesSaved
        {
            get => changesSaved;
            set => SetProperty(ref changesSaved, value);
        }

        /// <summary>
        /// Only a changed value toggles IsAlertAppearing: an empty string hides the label and any
        /// other text shows it.
        /// </summary>
        public string AlertMessage
        {
            get => alertMessage;
            set
            {
                if (SetProperty(ref alertMessage, value))
                {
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

        public Style AlertStyle
        {
            get => labelStyle;
            set => SetProperty(ref labelStyle, value);
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if(SetProperty(ref isBusy, value))
                {
                    SaveContactDetailsCommand.ChangeCanExecute();
                }
            }

        }

        /// <summary>
        /// Checks the fields in order and shows only the first failure, in the danger style. The
        /// phone entry already caps input at ten digits, so this length check means a save needs
        /// exactly ten; a 9-digit number stops at 'Enter a 10 digit number.'
        /// </summary>
        private async Task SaveContactdetails()
        {
            Guest guest = await preferenceManager.GetGuestAsync();
            
            AlertStyle = labelDanger;
            
            if(string.IsNullOrWhiteSpace(firstName))
            {
                AlertMessage = "Please enter your first name.";
            }
            else if (string.IsNullOrWhiteSpace(lastName))
            {
                AlertMessage = "Please enter your last name.";
            }
            else if (string.IsNullOrWhiteSpace(phone))
            {
                AlertMessage = "Please enter your phone number.";
            }
            else if (phone.Length < 10)
            {
                AlertMessage = "Enter a 10 digit number.";
            }
            else
            {
                // Setting IsBusy first disables the command, and clearing the message hides any
                // earlier error before the request.
                IsBusy = true;
                AlertMessage = "";
                
                firstNameEntry.Unfocus();
                lastNameEntry.Unfocus();
                phoneEntry.Unfocus();

                // The first callback shows the saved state and only then forwards the response to
                // the caller's action. The third callback only clears IsBusy.
                await preferenceManager.UpdateCustomerContactDetails(guest, firstName, lastName, phone, async (response) =>
                    {
                        await SaveSuccess();
                        success?.Invoke(response);
                    }, 
                    null, 
                    (response) =>
                    {
                        IsBusy = false;
                    });
            }
        }
        
        /// <summary>
        /// ChangesSaved stays true for the three-second delay in DisplayMessage and is then reset,
        /// so a binding can show a brief confirmation.
        /// </summary>
        private async Task SaveSuccess()
        {
            IsBusy = false;
            ChangesSaved = true;
            await DisplayMessage();
            ChangesSaved = false;
        }
        
        private async Task DisplayMessage()
        {
            await Task.Delay(TimeSpan.FromSeconds(3));
        }
    }
}
