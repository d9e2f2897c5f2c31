/*
 * Sets up the contact form page: it builds a view model holding a reference back to the page,
 * moves focus down the form as each field is completed, binds the view model, and logs the screen
 * each time the page appears.
 */
using GuestMobileApp.ViewModels.Menu;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace GuestMobileApp.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : ContentPage
    {
        public ContactUsPage()
        {
            InitializeComponent();

            var viewModel = new ContactUsViewModel();
            viewModel.ContentPage = this;

            // Completing first name, then last name, then email moves focus to the next field,
            // ending at the message editor.
            FirstNameEntry.GetEntryField.Completed += (s, e) => {
                LastNameEntry.GetEntryField.Focus();
            };
            LastNameEntry.GetEntryField.Completed += (s, e) => {
                EmailEntry.GetEntryField.Focus();
            };
            EmailEntry.GetEntryField.Completed += (s, e) => {
                MessageEditor.Focus();
            };
            
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Configuration.AnalyticsConnect.LogAppScreen(this, null);
        }
    }
}
