/*
 * Profile page whose view model gets the page itself; every appearance is logged to analytics, and
 * each one after the first refreshes the view model without awaiting it.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels.Profile;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile
{
    public partial class ProfilePage : ContentPage
    {
        private bool hasAppeared;

        public ProfilePage()
        {
            InitializeComponent();
            BindingContext = new ProfileViewModel(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // hasAppeared is false only on the first appearance, so coming back to the page
            // refreshes it but the first showing does not.
            if (hasAppeared && BindingContext is ProfileViewModel profileViewModel)
            {
                profileViewModel.Refresh().ForgetOrThrow();
            }
            hasAppeared = true;

            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
