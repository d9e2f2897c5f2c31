/*
 * Shows the login screen and connects its keyboard flow and view model. Once initial setup is
 * done, the page opens modally inside its own navigation page. Before that, it is pushed onto the
 * caller's stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.GuestProfile;
using GuestMobileApp.Manager;

namespace GuestMobileApp.Views.GuestProfile
{
    public partial class LoginPage
    {
        /// <summary>
        /// The constructor is private, so callers create the page through this method.
        /// </summary>
        public static async Task PushLoginPage(INavigation currentNavigation, string title = null, Action completedLogin = null, Action cancelledLogin = null, Event? loginEvent = null)
        {
            if (SettingsManager.CompletedInitialSetup.Get())
            {
                await currentNavigation?.PushModalAsync(new MvvmNavigationPage(new LoginPage(title, completedLogin, cancelledLogin, loginEvent)));
            }
            else
            {
                // Only the event reaches the page here; the title and both callbacks are dropped.
                await currentNavigation.PushAsync(new LoginPage(loginEvent: loginEvent));
            }
        }

        LoginPage(string title = null, Action completedLogin = null, Action cancelledLogin = null, Event? loginEvent = null)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");
            // Pressing Return in the email field moves focus to the password field, and pressing
            // Return there submits.
            EmailEntry.GetEntryField.Completed += (s, e) => PasswordEntry.GetEntryField.Focus();
            PasswordEntry.GetEntryField.Completed += (s, e) => LoginButton.ButtonCommand.Execute(null);

            BindingContext = new LoginViewModel(this, title, completedLogin, cancelledLogin, loginEvent);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Logged on every appearance, including returns from pages pushed over it.
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
