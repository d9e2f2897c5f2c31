/*
 * Menu page that sets its title, binds a view model built from its Navigation, and logs an
 * analytics screen view every time it appears.
 */
using GuestMobileApp.ViewModels.Home;
using GuestMobileApp.Configuration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Home {
    public class MainMenuPage : MenuPage {

        public MainMenuPage () : base () {
            Title = "Menu";

            BindingContext = new MainMenuViewModel (Navigation);
        }

        protected override void OnAppearing () {
            base.OnAppearing ();
            AnalyticsConnect.LogAppScreen (this, null);
        }
    }
}
