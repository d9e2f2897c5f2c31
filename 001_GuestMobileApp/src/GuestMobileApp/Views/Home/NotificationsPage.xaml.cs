/*
 * Notifications page that passes its own Navigation to a new NotificationsViewModel as binding
 * context and logs each appearance to analytics.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Home;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Home
{
    public partial class NotificationsPage : ContentPage
    {
        public NotificationsPage()
        {
            InitializeComponent();
            BindingContext = new NotificationsViewModel(Navigation);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
