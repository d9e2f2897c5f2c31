/*
 * Builds the notifications reprompt popup from XAML, gives it a new
 * NotificationsRepromptPopupViewModel as binding context, and logs each appearance to analytics.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.GuestProfile;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile
{
    public partial class NotificationsRepromptPopup : ContentPage
    {
        public NotificationsRepromptPopup()
        {
            InitializeComponent();
            BindingContext = new NotificationsRepromptPopupViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
