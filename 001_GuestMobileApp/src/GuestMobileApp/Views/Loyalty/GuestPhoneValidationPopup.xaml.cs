/*
 * Wires the popup's phone entry field and save button into a GuestPhoneViewModel binding context,
 * and logs an analytics screen view each time the popup appears.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels.Loyalty;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Loyalty
{
    public partial class GuestPhoneValidationPopup
    {
        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();

        public GuestPhoneValidationPopup()
        {
            InitializeComponent();
            // InitializeComponent must run first so that PhoneNumberEntry and
            // SavePhoneNumberButton exist before they are handed to the view model.
            BindingContext = new GuestPhoneViewModel(PhoneNumberEntry.GetEntryField, SavePhoneNumberButton);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
