/*
 * Backs one department entry in the home list. Its command opens a product browse page for the
 * department name. It borrows the navigation and the busy flag from the parent DepartmentViewModel
 * that created it. Because the flag lives on the parent, a push started from any entry blocks taps
 * on every other entry until it clears.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Views.ProductBrowse;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.Home
{
    public class DepartmentCellViewModel:BaseViewModel
    {
        private readonly DepartmentViewModel departmentViewModel;
        private readonly INavigation navigation;

        public DepartmentCellViewModel(DepartmentViewModel departmentViewModel,
            INavigation navigation, string name, Manager.Gender gender)
        {
            this.departmentViewModel = departmentViewModel;
            this.navigation = navigation;
            this.Name = name;
            this.Gender = gender;

            // The command handler does not await the navigation task; it starts it and returns at
            // once.
            BrowseDepartmentCommand = new Command(() => PushProductBrowsePage().ForgetOrThrow());
        }

        public string Name { get; set; }
        public GuestMobileApp.Manager.Gender Gender { get; set; }

        public Command BrowseDepartmentCommand { get; private set; }

        private async Task PushProductBrowsePage()
        {
            if (departmentViewModel.IsBusy)
                return;

            departmentViewModel.IsBusy = true;

            // The browse page gets the parent's current gender, not this entry's Gender property.
            await navigation.PushAsync(new ProductBrowsePage(departmentViewModel.CurrentGender, Name));
            // Keeping the flag set for 300 ms after the push finishes means taps that arrive
            // during the page transition are still dropped.
            await System.Threading.Tasks.Task.Delay(300);

            departmentViewModel.IsBusy = false;
        }

    }
}
