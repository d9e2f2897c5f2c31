/*
 * Size filter page: the constructor binds the given view model and links it back to the page, each
 * appearance refreshes filter values and logs the screen, and the back button runs the view
 * model's close command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GuestMobileApp.Views.Components;
using GuestMobileApp.Configuration;

namespace GuestMobileApp.Views.GuestProfile
{
    public class SizeSelectionPage : FilterSelectionPage
    {
        public SizeSelectionPage(ViewModels.ProductBrowse.SizeFiltersViewModel filterSelectionViewModel, string finishedText = "Save")
        {
            filterSelectionViewModel.Page = this;
            filterSelectionViewModel.FinishedText = finishedText;

            BindingContext = filterSelectionViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is ViewModels.ProductBrowse.SizeFiltersViewModel sizeFilterViewModel)
            {
                if (sizeFilterViewModel.CloseCommand.CanExecute(true))
                    sizeFilterViewModel.CloseCommand.Execute(true);

                // Returning true consumes the back press even when the close command cannot
                // execute, so default navigation is skipped.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this.BindingContext is ViewModels.ProductBrowse.SizeFiltersViewModel sizeFilterViewModel)
            {
                // Runs on every appearance, not just the first.
                sizeFilterViewModel.UpdateFilterValues();

                AnalyticsConnect.LogAppScreen(this, "SizeFilterSelectionPage");
            }
        }
    }
}
