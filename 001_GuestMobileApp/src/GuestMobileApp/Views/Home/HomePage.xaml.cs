/*
 * Home screen that binds itself to a HomeViewModel and logs an analytics screen view each time it
 * appears. DisplayProductBrowse opens product browsing for an explicit gender, or otherwise for
 * the first stored "gender" preference.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.ViewModels.Home;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Home
{
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
            // The view model receives this page instance as its constructor argument.
            BindingContext = new HomeViewModel(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this, null);
        }

        public async Task DisplayProductBrowse(string originalSource, 
            Gender? gender = null)
        {
            // An exact type comparison, so a subclass of HomeViewModel also makes this method
            // return without browsing.
            if (BindingContext.GetType() != typeof(HomeViewModel))
                return;

            HomeViewModel viewModel = BindingContext as HomeViewModel;

            // Select product by gender
            if (gender != null)
            {
                // Browse selected product
                await viewModel.ViewProductBrowsePage((Gender) gender, originalSource);
                // An explicit gender takes precedence, so the stored preference is never read.
                return;
            }

            // Get currently selected gender
            var preference = Context.Resolve<IPreferenceStorageManager>()
                .GetPreference(new Model.PreferenceType { Name = "gender"})
                ?.FirstOrDefault();

            Gender parsedGender;
            // The stored text is matched to a Gender name ignoring case.
            Enum.TryParse(preference?.Value, true, out parsedGender);

            // Invalid gender
            if (preference?.Value == null)
                return;

            // Browse selected product
            await viewModel.ViewProductBrowsePage(parsedGender, originalSource);
        }
    }
}
