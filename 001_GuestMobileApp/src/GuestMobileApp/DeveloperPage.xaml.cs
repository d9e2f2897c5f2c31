/*
 * Fills a developer diagnostics page with the configured API and CMS URLs, the app version and the
 * stored guest's identifiers. The URLs are set at once in the constructor, while the guest is
 * loaded from the preference manager on a background task and its values are written to the labels
 * on the main thread.
 */
namespace GuestMobileApp
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Device = Xamarin.Forms.Device;
    using Xamarin.Forms.Xaml;

    using GuestMobileApp.Configuration;
    using GuestMobileApp.Manager;
    using GuestMobileApp.Model;
    using GuestMobileApp.ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperPage : ContentPage
    {
        public DeveloperPage()
        {
            InitializeComponent();
            BindingContext = new DeveloperViewModel(this);
           var config = Context.Resolve<IConfiguration>();
            var preferenceManager = Context.Resolve<PreferenceManager>();


           apiUrl.Text = config.GuestApiUrl;
           cmsUrl.Text = config.CmsUrl;


           // The task is not awaited, so the constructor returns at once and the guest labels are
           // filled later.
           Task.Run(async () =>
           {
               Guest guest = await preferenceManager.GetGuestAsync();

               // Labels are controls, so they are updated on the UI thread instead of the
               // background task.
               Device.BeginInvokeOnMainThread(() =>
               {
                   versionLabel.Text = "Version " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")";
                   guestId.Text = guest.Id;
                   guestToken.Text = guest.SecretToken;
                   deviceId.Text = guest.DeviceId.ToString();
                   // A guest without a customer leaves both customer labels with null text.
                   customerId.Text = guest.Customer?.Id.ToString();
                   customerEmail.Text = guest.Customer?.EmailAddress;
               });
           });


        }

    }



}
