/*
 * The same contact form shown as a popup page; besides the three entries and the save button, its
 * view model gets a callback that, on a response, closes every popup and then sends the
 * completed-contact-details message. The popup utility and message manager are resolved from the
 * app's container when the page is created.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels.GuestProfile;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile
{
    public partial class ContactDetailPopup : ContentPage
    {
        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();

        public ContactDetailPopup()
        {
            InitializeComponent();
            BindingContext = new ContactDetailViewModel(FirstNameEntry.GetEntryField, LastNameEntry.GetEntryField, PhoneEntry.GetEntryField, SaveDetailsButton, response =>
            {
                popupUtil.CloseAll();
                // The message is queued on the main thread, so it goes out after CloseAll has
                // returned.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => messageManager.SendCompletedContactDetailsPopup());
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
