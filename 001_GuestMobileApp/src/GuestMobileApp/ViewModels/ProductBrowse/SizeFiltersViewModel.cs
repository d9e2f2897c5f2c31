using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels.GuestProfile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
    /// <summary>
    /// Edits the guest's My Sizes selections. Changes live in each PreferenceTypeViewModel's
    /// SelectedSizes until ExitModal saves them.
    /// </summary>
    public class SizeFiltersViewModel : FilterSelectionViewModel<PreferenceTypeViewModel, Preference>
    {
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();

        private readonly PreferenceService preferenceService = Context.Resolve<PreferenceService>();

        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        private readonly CustomerPreferenceManager customerPreferenceManager = Context.Resolve<CustomerPreferenceManager>();

        /// <summary>
        /// Whether any sizes have been changed on this page
        /// </summary>
        private bool hasChanges;

        private PreferenceTypeViewModel selectedProductFilter;

        private FilterValue<Preference> selectedValue;

        private bool isBusy;

        private bool isSaving;

        private bool mySizesEnabled;

        /// <summary>
        /// The page from which this ViewModel was created (generally this is set after construction)
        /// </summary>
        public Page Page { get; set; }

        public Command OnSelection { get; private set; }

        /// <summary>
        /// Fired when this view model is done and has closed its view
        /// </summary>
        
        public event EventHandler SizesClosed;

        public SizeFiltersViewModel(Page page = null)
        {
            Page = page;
            MySizesEnabled = SettingsManager.MySizesEnabled.Get();
            // Loading is not awaited, so Filters stays null until the response arrives. That is
            // why several members fall back to customerPreferenceManager when Filters is null.
            SetFilters().ForgetOrThrow();

            // Close is disabled while IsBusy, so ExitModal cannot run twice at once.
            CloseCommand = new Command(async () => await ExitModal(), () => !IsBusy);

            OnSelection = new Command<FilterValue<Preference>>(OnSelected);

            Title = "My Sizes";
            FinishedText = "Show Results";

            MenuCommand = CloseCommand;

            // Listen to logout notifications
            messageManager.Subscribe<Dictionary<string, object>>(this, MessageManager.LogoutNotification, (sender, args) =>
            {
                // The setting can change on logout, so it is re-read here.
                MySizesEnabled = SettingsManager.MySizesEnabled.Get();
            });
        }

        /// <summary>
        /// Label displayed in entry for how many sizes are selected for this filter
        /// </summary>
        public string SizeLabel()
        {
            return MySizesEnabled ? "My Sizes" : "All";
        }

        /// <summary>
        /// Get All the sizes Available for the search that are applicable to the MySizes filter
        /// Set them as a filter value for use on this page.
        /// </summary>
        private async Task SetFilters()
        {
            await preferenceService.GetPreferenceTypes("MY_SIZES", response =>
            {
                Filters = response.Data.Content
                     .FindAll(pref => pref.Name != "gender") // this searchkey is not desired for now... but could change if needed
                    .Select(prefType => new PreferenceTypeViewModel(prefType))
                    .ToList();

                // Assigning through the setter marks the first type selected and builds its
                // FilterValues.
                SelectedProductFilter = Filters?[0]; // update sizes based on preferences
                OnPropertyChanged("Filters");
            });
        }

        /// <summary>
        /// Returns selected sizes for a given preference type
        /// </summary>
        public List<Preference> SizePreferences(string typeName)
        {
            // if produce filter set yet
            if (Filters != null)
            {
                // Once Filters is loaded, the in-page selection wins even if it is unsaved.
                // Otherwise the stored preferences are used.
                var foundType = Filters.FirstOrDefault(f => f.PreferenceType.Name == typeName);
                if (foundType?.SelectedSizes != null)
                {
                    return foundType.SelectedSizes.ToList();
                }
            }
            return customerPreferenceManager.GetPreferences()
                .Where(i => i.Key == typeName)
                .SelectMany(i => i.Value)
                .ToList();
        }

        /// <summary>
        /// Determine if this guest has any selections made for this screen
        /// </summary>
        public bool HasSelections()
        {
            if (Filters != null)
            {
                return Filters.Where(pref => pref.SelectedSizes != null && pref.SelectedSizes.Count > 0).Count() > 0;
            }

            // The stored-preference fallback skips the "gender" key and counts only entries in the
            // MY_SIZES category.
            return customerPreferenceManager.GetPreferences()
                .Where(pref => pref.Key != "gender" &&                  // don't include Gender searchkey in filter list on MySizes page
                               pref.Value.Filter(category: "MY_SIZES").Count > 0)
                .Count() > 0;
        }

        /// <summary>
        /// Retrieve the latest sizes and selections
        /// </summary>
        public async Task RefreshSelections()
        {
            // if for some reason filters are not set yet, set them just as a fall back....
            if (Filters == null)
            {
                // Set available size filters
                await SetFilters();
                // If set fails.... for now do not continue
                if (Filters == null)
                {
                    return;
                }
            }

            var guest = await preferenceManager.GetGuestAsync();
            // Get logged in guest preferences, if a guest is logged in
            if (guest.IsLoggedIn())
            {
                await customerPreferenceManager.UpdatePreferences(
                    guest,
                    response =>
                    {
                        UpdateSelectedFilters();
                        UpdateFilterValues();
                    },
                    response =>
                    {
                        UpdateSelectedFilters();
                        UpdateFilterValues();
                    });
            }
            else
            {
                UpdateSelectedFilters();
            }
        }

        /// <summary>
        /// Delete all locally stored size preferences
        /// </summary>
        public void DeleteLocalPreferences()
        {
            customerPreferenceManager.DeleteLocalPreferences();
            UpdateSelectedFilters();
        }

        /// <summary>
        /// Update filters to match the state of our CustomerPreference map
        /// </summary>
        public void UpdateSelectedFilters()
        {
            if (Filters != null)
            {
                foreach (var filter in Filters)
                {
                    filter.UpdateSelectedSizes();
                }
            }
        }

        public void UpdateFilterValues()
        {
            // Reset first, so FilterValues stays null when no type is selected or the type has no
            // values.
            FilterValues = null;
            if (SelectedProductFilter != null)
            {
                // Each value starts selected when it is already in the type's SelectedSizes.
                FilterValues = SelectedProductFilter.PreferenceType.Values?.Select(val => new FilterValue<Preference>(val, SelectedProductFilter.SelectedSizes?.Contains(val) ?? false) { FilterName = SelectedProductFilter.FilterName }).ToList();
            }
        }

        /// <summary>
        /// Invert the selection state of a size, and keep track of the list of sizes for this product type
        /// </summary>
        /// <param name="filterValue"></param>
        public void OnSelected(FilterValue<Preference> filterValue)
        {
            if (filterValue == null)
            {
                return;
            }
            // Any toggle marks the page dirty, even one that is toggled back, so a save is still
            // sent on exit.
            hasChanges = true;
            filterValue.Selected = !filterValue.Selected;
            // Update the Mapping of preferences in our CustomerPreferenceManager
            if (filterValue.Selected)
            {
                SelectedProductFilter.SelectedSizes.Add(filterValue.Value);
            }
            else
            {
                SelectedProductFilter.SelectedSizes.Remove(filterValue.Value);
            }
        }

        /// <summary>
        /// Save changes, popmodal, etc
        /// </summary>
        public async Task ExitModal()
        {
            IsBusy = true;
            // The product refresh message goes out only when a save was issued. SizesClosed fires
            // before the modal is popped, and IsBusy keeps Close disabled until the pop finishes.
            if (await SaveChanges())
            {
                Context.Resolve<MessageManager>().SendProductRefresh(this, true);
            }
            SizesClosed?.Invoke(this, EventArgs.Empty);
            await Page.Navigation.PopModalAsync();
            IsBusy = false;
        }

        /// <summary>
        /// Send the selected sizes to the product search modal
        /// </summary>
        ///
        /// <param name="includeEmpty">whether to send null selections - necessary when updating preferences on single/first view</param>
        public KeyValues SizesAsParams(bool includeEmpty = false)
        {
            // If the SizeFilterViewModel has not had the OnAppearing event fire, then Filters has not been set... but there might be sizes in the CustomerPreferenceManager
            // if this is the case, return those preferences as keyvalues
            if (Filters != null)
            {
                KeyValues kv = new KeyValues();
                // With includeEmpty, a type with no sizes is sent as a single empty string instead
                // of an empty array. For example, a type with no sizes becomes {""} rather than
                // {}.
                Filters.ForEach(f =>
                    kv.Add(f.PreferenceType.Name, f.SelectedSizes.Count == 0 && includeEmpty ? new string[] { "" } : f.SelectedSizes.Select(pref => pref.Value).ToArray())
                );
                return kv;
            }
            else
            {
                return customerPreferenceManager.GetPreferencesAsParameters(categoryFilter: "MY_SIZES");
            }
        }

        /// <summary>Whether we are currently saving changes</summary>
        public bool IsSaving
        {
            get => isSaving;
            set => SetProperty(ref isSaving, value);
        }

        /// <summary>
        /// Save changed selections to our server
        /// </summary>
        private async Task<bool> SaveChanges()
        {
            if (hasChanges)
            {
                IsSaving = true;
                // The flag is cleared before awaiting, so a repeated call does not resend.
                // IsSaving is reset only inside the last callback passed.
                hasChanges = false;
                var guest = await preferenceManager.GetGuestAsync();
                await customerPreferenceManager.SetMultiplePreferences(guest, SizesAsParams(includeEmpty: true), null, null, response =>
                {
                    UpdateSelectedFilters();
                    IsSaving = false;
                });
                // Returns true once the request has been issued, whatever its outcome.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary> The single selected filter. Updates the corresponding <see cref="FilterValues"/> list when updated.</summary>
        public override PreferenceTypeViewModel SelectedProductFilter
        {
            get => selectedProductFilter;
            set
            {
                // The value must not be null, because it is dereferenced before the assignment.
                // The previous type is unmarked first, so only one type is marked Selected at a
                // time.
                if (selectedProductFilter != null)
                {
                    selectedProductFilter.Selected = false;
                }
                value.Selected = true;
                if (SetProperty(ref selectedProductFilter, value))
                {
                    UpdateFilterValues();
                }
            }
        }

        /// <summary> Toggles the selection state of this filter value and updates the containing filter</summary>
        public override FilterValue<Preference> SelectedValue
        {
            get => selectedValue;
            set
            {
                if (value != null)
                {
                    OnSelection.Execute(value);
                    // remove last selected value so further selection deselects it
                    selectedValue = null;
                    // FilterValues is rebuilt so each row reflects the toggled state. The
                    // notification then tells the view that SelectedValue is null again.
                    UpdateFilterValues();

                    OnPropertyChanged();
                }
            }
        }

        /// <summary> Whether actions are locked due to overlapping busy actions</summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (SetProperty(ref isBusy, value))
                {
                    // Re-evaluates whether Close may run, since its can-execute reads IsBusy.
                    CloseCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary> Whether the My Sizes are enabled or disabled </summary>
        public bool MySizesEnabled
        {
            get => mySizesEnabled;
            set
            {
                if (SetProperty(ref mySizesEnabled, value))
                {
                    // The setting is persisted only when the value actually changes.
                    SettingsManager.MySizesEnabled.Set(value);
                }
            }
        }
    }
}
