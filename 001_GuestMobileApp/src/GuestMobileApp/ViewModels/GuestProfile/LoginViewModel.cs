/*
 * Runs the account login screen. It checks that email and password are filled in, calls
 * PreferenceManager.Login, and then either closes the modal or, during first-run setup, replaces
 * the application's main page. Whether initial setup is complete decides the toolbar: a Close item
 * when it is, and a Skip item with no back button when it is not. Two busy flags gate the
 * commands: IsLoginBusy for login and IsButtonBusy for the other buttons, and both disable Close.
 * Account-creation messages arrive through MessagingCenter and appear in the alert label; CleanUp
 * drops those subscriptions and reports a cancelled login.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GuestMobileApp.Api.Exceptions;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Views.GuestProfile;
using GuestMobileApp.Views.GuestProfile.StoreLocator;
using GuestMobileApp.Views.Intro;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GuestMobileApp.ViewModels.GuestProfile
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly Page page;

        private string email;
        private string password;
        private string alertMessage;
        private bool isLoginBusy;
        private bool isButtonBusy;
        private bool isAlertAppearing;
        private Style labelStyle;
        private PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        /// <summary>
        /// Passed unchanged to PreferenceManager.Login.
        /// </summary>
        private readonly Event? loginEvent;

        public string Title { get; set; } = "Account Login";

        /// <summary>
        /// The owner must set this before Close is used or before a login after setup succeeds,
        /// since both pop a modal through it.
        /// </summary>
        public INavigation Navigation { get; set; }

        public Command ExitCommand { get; set; }
        public Command LoginCommand { get; set; }
        public Command ForgotPasswordCommand { get; set; }
        public Command CreateAccountCommand { get; set; }
        public Command SkipLoginCommand { get; set; }
        public Command ShowPasswordCommand { get; set; }

        /// <summary>
        /// Run by CleanUp. It is kept only when setup is complete and is cleared by a successful
        /// login, so it fires only when the screen is dismissed without logging in.
        /// </summary>
        public Action CancelledLogin { get; set; }
        public Action CompletedLogin { get; set; }

        protected readonly IConfiguration config = Context.Resolve<IConfiguration>();

        private bool passwordHidden = true;

        private Style labelDanger = (Style)Application.Current.Resources["label_danger"];
        private Style labelSuccess = (Style)Application.Current.Resources["label_success"];

        private readonly IAccessibility accessibility = Context.Resolve<IAccessibility>();

        /// <summary>
        /// A null title keeps the default "Account Login". The cancel action and the Close item
        /// exist only after initial setup, so ExitCommand may be null and is used with ?.
        /// everywhere else.
        /// </summary>
        public LoginViewModel(Page page, string title = null, Action completedLogin = null, Action cancelledLogin = null, Event? loginEvent = null)
        {
            if (title != null)
            {
                Title = title;    
            }

            this.loginEvent = loginEvent;
            CompletedLogin = completedLogin;

            if (SettingsManager.CompletedInitialSetup.Get())
            {
                CancelledLogin = cancelledLogin;

                ExitCommand = new Command(async () => await ExitModal(), () => (!IsLoginBusy && !IsButtonBusy));
                ToolbarItem exitButton = new ToolbarItem { Text = "Close", IconImageSource = "ic_x", Command = ExitCommand }; 
                if (Device.RuntimePlatform == Device.iOS)
                {
                    AutomationProperties.SetName(exitButton, "Close");    
                }
                page.ToolbarItems.Add(exitButton);   
            }
            
            // Fills Email from the stored guest in the background; a missing guest or customer
            // leaves it empty.
            Task.Run(async () =>
            {
                var guest = await preferenceManager.GetGuestAsync();
                if (guest?.Customer != null)
                {
                    Email = guest.Customer.EmailAddress;
                }
            });
            
            this.page = page;
            LoginCommand = new Command(async () => await Login(), () => !IsLoginBusy);
            ForgotPasswordCommand = new Command(ForgotPassword, () => !IsButtonBusy);
            CreateAccountCommand = new Command(CreateAccount, () => !IsButtonBusy);
            SkipLoginCommand = new Command(SkipLogin, () => !IsButtonBusy);
            ShowPasswordCommand = new Command(TogglePasswordVisibility, () => !IsButtonBusy);

            // The alert starts in the danger style, which Login also sets before each check.
            AlertStyle = labelDanger;
            
            if (!SettingsManager.CompletedInitialSetup.Get())
            { 
                SetupInitialRun();
            }
            
            // Account-creation results reported elsewhere switch the label to the success or
            // danger style. Both subscriptions are removed in CleanUp.
            MessagingCenter.Subscribe<object, Dictionary<string, object>>(this, MessageManager.CreatedIxdeliaAccount, (sender, args) =>
                {
                    AlertStyle = labelSuccess;
                    AlertMessage = "Your account has been created. Please log in.";
                }
            );

            MessagingCenter.Subscribe<object, Dictionary<string, object>>(this, MessageManager.FailedToCreateIxdeliaAccount, (sender, args) =>
                {
                    AlertStyle = labelDanger;
                    AlertMessage = "Your account failed to be created. Please check your connection and try again.";
                }
            );
        }
        
        private async Task ExitModal()
        {
            IsButtonBusy = true;
            await Navigation.PopModalAsync();
            IsButtonBusy = false;
        }
        
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        /// <summary>
        /// A plain field with no change notification; Login reads the value.
        /// </summary>
        public string Password
        {
            get => password;
            set => password = value;
        }

        /// <summary>
        /// Raises change for the three derived icon and accessibility properties, which read
        /// passwordHidden directly.
        /// </summary>
        public bool PasswordHidden
        {
            get => passwordHidden;
            set
            {
                if (SetProperty(ref passwordHidden, value))
                {
                    OnPropertyChanged(nameof(ShowPasswordImageSrc));
                    OnPropertyChanged(nameof(ShowPasswordAccessibility));
                    OnPropertyChanged(nameof(ShowPasswordHelpText));
                }
            }
        }

        /// <summary>
        /// While the password is hidden the icon offers to show it, and the other way round.
        /// </summary>
        public String ShowPasswordImageSrc
        {
            get => !passwordHidden ? "ic_hide.png" : "ic_show.png";
        }

        public String ShowPasswordAccessibility
        {
            get => !passwordHidden ? "Password Visible" : "Password Hidden";
        }
        
        public String ShowPasswordHelpText
        {
            get => !passwordHidden ? "Tap to hide password" : "Tap to show password";
        }

        /// <summary>
        /// Visibility changes only when the text changes. However, any non-empty text is passed to
        /// accessibility.ScreenChanged every time it is set, even when unchanged, together with the
        /// view named LoginButton.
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
                
                if (!value.Equals(""))
                {
                    accessibility.ScreenChanged(alertMessage, page.FindByName<View>("LoginButton"));
                }
            }
        }

        /// <summary>
        /// Re-evaluates LoginCommand and Close so that neither can run while a login is in
        /// progress.
        /// </summary>
        public bool IsLoginBusy
        {
            get => isLoginBusy;
            set
            {
                if (SetProperty(ref isLoginBusy, value))
                {
                    LoginCommand.ChangeCanExecute();
                    ExitCommand?.ChangeCanExecute();
                }
            }
        }

        public bool IsButtonBusy
        {
            get => isButtonBusy;
            set
            {
                if (SetProperty(ref isButtonBusy, value))
                {
                    ForgotPasswordCommand.ChangeCanExecute();
                    CreateAccountCommand.ChangeCanExecute();
                    SkipLoginCommand.ChangeCanExecute();
                    ShowPasswordCommand.ChangeCanExecute();
                    ExitCommand?.ChangeCanExecute();
                }
            }
        }

        public bool IsAlertAppearing
        {
            get => isAlertAppearing;
            set => SetProperty(ref isAlertAppearing, value);
        }

        public Style AlertStyle
        {
            get => labelStyle;
            set => SetProperty(ref labelStyle, value);
        }

        /// <summary>
        /// The empty checks run in order and show one message; input made only of spaces passes
        /// them.
        /// </summary>
        private async Task Login()
        {
            AlertStyle = labelDanger;
            if (email == null || email.Equals(""))
            {
                AlertMessage = "Email is required.";
            }
            else if (password == null || password.Equals(""))
            {
                AlertMessage = "Password is required.";
            }
            else
            {
                try
                {
                    IsLoginBusy = true;
                    AlertMessage = "";
                    await preferenceManager.Login(email, password, loginEvent);
                    // Clearing the cancel action stops CleanUp from reporting a cancel after a
                    // successful login.
                    CancelledLogin = null;

                    // After setup, the login screen is a modal and is popped; during first run it
                    // is replaced through GetPage. CompletedLogin runs after either path.
                    if (SettingsManager.CompletedInitialSetup.Get())
                    {
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        Application.Current.MainPage = GetPage();
                    }
                    
                    CompletedLogin?.Invoke();
                }
                catch (LoginFailedException e)
                {
                    AlertMessage = e.Message;
                }
                finally
                {
                    IsLoginBusy = false;
                }
            }
        }

        private void ForgotPassword()
        {
            IsButtonBusy = true;
            Device.OpenUri(new Uri(config.RegistrationForgotPasswordUrl));
            IsButtonBusy = false;
        }

        /// <summary>
        /// Clears any alert before opening the registration page and keeps the other buttons
        /// disabled until the push completes.
        /// </summary>
        private async void CreateAccount()
        {
            IsButtonBusy = true;
            AlertMessage = "";
            await Navigation?.PushAsync(new CreateAccountPage());
            IsButtonBusy = false;
        }

        /// <summary>
        /// Logs that setup was skipped, then moves on the same way a first-run login would.
        /// </summary>
        private void SkipLogin()
        {
            IsButtonBusy = true;
            AnalyticsConnect.LogEvent(Event.Account_SkippedDuringSetup);
            Application.Current.MainPage = GetPage();
            IsButtonBusy = false;
        }

        public void TogglePasswordVisibility()
        {
            PasswordHidden = !PasswordHidden;
        }

        /// <summary>
        /// During first run the back button is hidden and a Skip item is added that calls
        /// SkipLogin.
        /// </summary>
        private void SetupInitialRun()
        {
            NavigationPage.SetHasBackButton(page, false);
            ToolbarItem skipButton = new ToolbarItem { Text = "Skip", Order = ToolbarItemOrder.Primary, Command = new Command(() =>
            {
                SkipLogin();
            }) };  

            page.ToolbarItems.Add(skipButton);
        }

        /// <summary>
        /// Chooses where first run continues: the notifications setup page when setup is unfinished
        /// and a store is stored, otherwise the store locator tabs. For example, with no stored
        /// store it goes to the store locator.
        /// </summary>
        private Page GetPage()
        {
            if (!SettingsManager.CompletedInitialSetup.Get() && preferenceManager.GetStore() != null)
            {
                return new SetupNotificationsPage();
            }

            return new StoreLocatorTabbedPage();
        }
        
        /// <summary>
        /// Runs the cancel action if one is still set, then removes both MessagingCenter
        /// subscriptions made in the constructor.
        /// </summary>
        public override void CleanUp()
        {
            CancelledLogin?.Invoke();
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.CreatedIxdeliaAccount);
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.FailedToCreateIxdeliaAccount);
        }
    }
}
