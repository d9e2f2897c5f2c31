using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Profile;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile
{
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
            BindingContext = new ProfileViewModel(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
