/*
 * Drives the login policy popup, which offers two exits: go on to login or return to the main
 * tabs. Both exits clear the ShouldSeeLoginPolicy setting and close every open popup. The login
 * exit then pushes the login page onto the application's main page navigation rather than through
 * the stored Page.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Views.GuestProfile;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.Home
{
    class LoginPolicyPageViewModel : BaseViewModel
    {
        private bool isBusy;
        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }
        public Command LoginCommand { get; private set; }
        public Command MainTabCommand { get; private set; }

        private readonly Page Page;
        private readonly Util.IPopupUtil popupUtil = Context.Resolve<Util.IPopupUtil>();

        public LoginPolicyPageViewModel(Page page)
        {
            Page = page;

            LoginCommand = new Command(async () => await PushLoginScreen(), () => !IsBusy);
            MainTabCommand = new Command(ExitModal);

        }

        private void ExitModal()
        {
            SettingsManager.ShouldSeeLoginPolicy.Set(false);
            popupUtil.CloseAll();
        }

        private async Task PushLoginScreen()
        {
            // The flag is cleared and the popups are closed before the push, so the login page is
            // pushed onto the main navigation after the popup is gone.
            await SettingsManager.ShouldSeeLoginPolicy.Set(false);
            popupUtil.CloseAll();
            await LoginPage.PushLoginPage(Application.Current.MainPage.Navigation);
        }
    }
}
