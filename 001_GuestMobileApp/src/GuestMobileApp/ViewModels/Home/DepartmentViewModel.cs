/*
 * Holds the department entries for one gender and reloads them from the product service. Refresh
 * reads the gender from settings, clears the entries, then asks for the store's super departments.
 * PopulateDepartments turns each returned department into a DepartmentCellViewModel that shares
 * this object's navigation and busy flag. The last callback then clears IsBusy.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Views.ProductBrowse;
using GuestMobileApp.ViewModels.Components;

namespace GuestMobileApp.ViewModels.Home
{
    public class DepartmentViewModel:AbstractGenderedViewModel
    {
        private readonly ProductService productService = Context.Resolve<ProductService>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        private ObservableCollection<DepartmentCellViewModel> departmentValues;

        public ObservableCollection<DepartmentCellViewModel> DepartmentValues
        {
            get => departmentValues;
            set => SetProperty(ref departmentValues, value);
        }

        private readonly INavigation Navigation;

        public DepartmentViewModel(INavigation navigation, GuestMobileApp.Manager.Gender gender)
        {
            CurrentGender = gender;
            this.Title = "CATEGORIES";

            this.Navigation = navigation;

            // The first load starts without being awaited. The CurrentGender set above is replaced
            // inside Refresh by the saved home gender.
            this.Refresh().ForgetOrThrow();
        }

        public async Task PushProductBrowsePage(string name)
        {
            // This uses the same guard as the entry command: it returns while a push is in
            // progress, and it keeps IsBusy set for 300 ms afterwards.
            if (IsBusy)
                return;

            IsBusy = true;

            await Navigation.PushAsync(new ProductBrowsePage(CurrentGender, name));
            await System.Threading.Tasks.Task.Delay(300);

            IsBusy = false;
        }

        private void PopulateDepartments(ServiceResponse<SuperDepartment[]> response)
        {
            // Each department's DepartmentName becomes the entry's Name, which is later passed to
            // ProductBrowsePage. A new collection replaces the old one rather than being added to
            // it.
            var departments = response.Data.Select(s =>
                new DepartmentCellViewModel(this, Navigation, s.DepartmentName, CurrentGender))
                .ToList();
            DepartmentValues = new ObservableCollection<DepartmentCellViewModel>(departments);
        }

        public override async Task Refresh()
        {
            IsBusy = true;

            CurrentGender = Manager.SettingsManager.HomeGender.Get();
            // The null-conditional covers the first Refresh from the constructor, when no
            // collection exists yet.
            DepartmentValues?.Clear();

            await productService.GetStoreSuperDepartments(new ProductSearch()
                {
                    Gender = CurrentGender,
                    Store = preferenceManager.GetStore().StoreNumber
                }, PopulateDepartments, null,
            response =>
                {
                    // This callback is the only step in Refresh that sets IsBusy back to false.
                    IsBusy = false;
                });
        }

    }
}
