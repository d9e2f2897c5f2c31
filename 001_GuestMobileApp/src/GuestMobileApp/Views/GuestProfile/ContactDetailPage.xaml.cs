/*
 * Builds the contact page from XAML, hands the inner entries of the first name, last name and
 * phone fields plus the save button to a new ContactDetailViewModel as binding context, and logs
 * each appearance to analytics.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.GuestProfile;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile
{
    public partial class ContactDetailPage : ContentPage
    {
        public ContactDetailPage()
        {
            InitializeComponent();
            BindingContext = new ContactDetailViewModel(FirstNameEntry.GetEntryField, LastNameEntry.GetEntryField, PhoneEntry.GetEntryField, SaveDetailsButton);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
