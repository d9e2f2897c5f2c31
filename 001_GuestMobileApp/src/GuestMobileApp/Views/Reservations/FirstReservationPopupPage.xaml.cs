/*
 * Builds a popup page whose OK button calls CloseAll on the IPopupUtil resolved from Context, and
 * logs the screen to analytics when constructed.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Reservations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstReservationPopupPage : ContentPage
    {
        public FirstReservationPopupPage()
        {
            InitializeComponent();

            // IPopupUtil is resolved anew on every click, not stored when the page is built.
            okButton.Clicked += (s, args) =>
            {
                Context.Resolve<IPopupUtil>().CloseAll();
            };

            AnalyticsConnect.LogAppScreen(this, null);
        }
    }
}
