/*
 * Compiled XAML page whose constructor builds its controls, logs a screen view, then binds a view
 * model that is handed the page itself.
 */
using GuestMobileApp.ViewModels.Home;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GuestMobileApp.Configuration;

namespace GuestMobileApp.Views.Home {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class LoginPolicyPage : ContentPage {
        public LoginPolicyPage () {
            InitializeComponent ();
            // Logged once per page instance, not again when the page reappears.
            AnalyticsConnect.LogAppScreen(this, null);
            BindingContext = new LoginPolicyPageViewModel (this);
        }

    }
}
