/*
 * Represents one size-preference row in the profile: it shows the filter's name and current
 * selection, and opens the size selection page for that filter when tapped. Label and Value start
 * from the PreferenceTypeViewModel passed to the constructor. The derived color and accessibility
 * text are re-announced whenever either one changes. Opening the page uses the profile view
 * model's IsBusy as a re-entry guard and hands the container's SizeFiltersViewModel to the page.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Net;
using GuestMobileApp.Views.GuestProfile;
using Xamarin.Forms;
using GuestMobileApp.ViewModels.Profile;
using GuestMobileApp.ViewModels.ProductBrowse;

namespace GuestMobileApp.ViewModels.GuestProfile
{
    public class MySizeViewModel : BaseViewModel
    {
        private readonly INavigation navigation;
        private readonly ProfileViewModel viewModel;
        private readonly SizeFiltersViewModel SizeNavigationViewModel = Context.Resolve<SizeFiltersViewModel>();
        private string label;
        private string value;

        public string SizeColor
        {
            get
            {
                // An empty or null value shows in Silver as a placeholder; any chosen size shows
                // in Black.
                return string.IsNullOrEmpty(Value)
                    ? "Silver" : "Black";
            }
        }

        public string AccessibleName
        {
            get      
            {
                // For example, a Label of "Shoes" with no value reads "Shoes, Select a size,
                // button".
                return Label + ", " + (string.IsNullOrEmpty(Value) ? "Select a size" : Value) + ", button";
            }
        }


        public Command SetSizesCommand { get; private set; }

        public MySizeViewModel(
            INavigation navigation,
            ProfileViewModel viewModel,
            PreferenceTypeViewModel filter)
        {
            this.navigation = navigation;
            this.viewModel = viewModel;
            label = filter.FilterName;
            value = filter.Label;

            SetSizesCommand = new Command(() =>
            {
                OpenOptionsView(filter).ForgetOrThrow();
            });
        }

        private async System.Threading.Tasks.Task OpenOptionsView(PreferenceTypeViewModel selectedFilter)
        {
            // Repeated taps while a page is opening return early here.
            if (viewModel.IsBusy)
            {
                return;
            }

            viewModel.IsBusy = true;

            // The shared filters view model is pointed at this row's filter before the refresh and
            // the page use it.
            SizeNavigationViewModel.SelectedProductFilter = selectedFilter;

            // This needs to run in the background.
            SizeNavigationViewModel.RefreshSelections().ForgetOrThrow();

            // Only open the page if it isn't already open.
            if (App.GetModalCount() < 1)
            {
                // The page is wrapped in its own navigation page and shown modally, with "Save"
                // passed to SizeSelectionPage.
                await navigation.PushModalAsync(new MvvmNavigationPage(
                    new SizeSelectionPage(SizeNavigationViewModel, "Save")));
            }

            // Cleared only after the push completes, or straight away when the page is already
            // open.
            viewModel.IsBusy = false;
        }

        public string Label
        {
            get { return label; }
            set
            {
                if (SetProperty(ref label, value))
                {
                    OnPropertyChanged(nameof(SizeColor));
                    OnPropertyChanged(nameof(AccessibleName));
                }
            }
        }

        public string Value
        {
            get { return value; }
            set
            {
                // this.value is the field; the bare value is the setter's incoming argument.
                if (SetProperty(ref this.value, value))
                {
                    OnPropertyChanged(nameof(SizeColor));
                    OnPropertyChanged(nameof(AccessibleName));
                }
            }
        }
    }
}
