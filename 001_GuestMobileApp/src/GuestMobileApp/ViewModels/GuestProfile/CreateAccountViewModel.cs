/*
 * Exposes the configured registration address as Url for the create-account page to bind to. The
 * page passed in is only stored, and Url has no change notification, so later assignments are not
 * pushed to bindings.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Views.GuestProfile.StoreLocator;
using Xamarin.Forms;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.ViewModels.GuestProfile
{
    public class CreateAccountViewModel : BaseViewModel
    {
        private readonly Page page;

        private string url;

        protected readonly IConfiguration config = Context.Resolve<IConfiguration>();

        public CreateAccountViewModel(Page page)
        {
            this.page = page;
            Url = config.RegistrationUrl;
        }

        public string Url
        {
            get => url;
            set => url = value;
        }
    }
}
