/*
 * Walkthrough screen: hides the navigation bar, binds to a TutorialViewModel that is given this
 * page, and logs a screen view through AnalyticsConnect on each appearance.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels;
using Xamarin.Forms;

namespace GuestMobileApp.Views
{
    /// <summary>
    /// Tutorial Page to show the Walkthrough
    /// </summary>
    public partial class TutorialPage : ContentPage
    {
        public TutorialPage()
        {
            InitializeComponent();
            BindingContext = new TutorialViewModel(this);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, not just the first, so returning to the page logs the
            // screen again.
            AnalyticsConnect.LogAppScreen(this, null);
        }
    }
}
