/*
 * Feedback page that gives its view model a reference to the page and logs a screen view to
 * analytics each time it appears.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Menu;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Menu
{
    public partial class FeedbackPage : ContentPage
    {
        public FeedbackPage()
        {
            InitializeComponent();
            // The object initializer sets ContentPage only after the view model's constructor has
            // run, so the page cannot be used inside that constructor.
            BindingContext = new FeedbackViewModel { ContentPage = this };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
