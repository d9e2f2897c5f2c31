/*
 * Shows an informational page with a fixed notification message and a Close command that calls the
 * popup utility's CloseAll, with both exposed to the XAML through the binding context.
 */
using GuestMobileApp.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GuestMobileApp.Configuration;

namespace GuestMobileApp.Views.Intro
{
    public class NotificationInfoPageViewModel
    {
        // Private Member Variables
        private readonly IPopupUtil popupUtil = GuestMobileApp.Configuration.Context.Resolve<IPopupUtil>();
        public Command Close { get; set; }
        public string Message
        {
            get => "Stylehaven will notify you when:\n\n• New products arrive at your store.\n\n• New promotions begin.\n\n• Your reservations are ready\n   for pickup.";
        }

        public NotificationInfoPageViewModel()
        {
            Close = new Command(() => popupUtil.CloseAll());
        }
    }

    public partial class NotificationInfoPage : ContentPage
    {
        public NotificationInfoPage()
        {
            InitializeComponent();

            AnalyticsConnect.LogAppScreen(this, null);

            // XAML bindings read Message and Close from this view model.
            BindingContext = new NotificationInfoPageViewModel();
        }
    }
}
