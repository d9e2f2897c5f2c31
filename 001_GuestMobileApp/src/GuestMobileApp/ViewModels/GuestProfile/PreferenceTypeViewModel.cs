/*
 * Represents one preference type as a selectable filter tab that lists the customer's stored
 * preferences of that type. UpdateSelectedSizes refills SelectedSizes from
 * CustomerPreferenceManager, and changes to that collection refresh Label, SizeColor and
 * AccessibleName.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.ViewModels.ProductBrowse;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.GuestProfile
{
    public class PreferenceTypeViewModel : BaseViewModel, ISelectionFilter
    {
        private CustomerPreferenceManager customerPreferenceManager = Context.Resolve<CustomerPreferenceManager>();

        public PreferenceType PreferenceType { get; set; }
        public ObservableCollection<Preference> SelectedSizes { get; } = new ObservableCollection<Preference>();
        private bool selected;

        /// <summary>
        /// Array.Sort reorders the type's Values array in place. The change handler is attached
        /// after the first fill, so building the list raises no Label or SizeColor notifications.
        /// </summary>
        public PreferenceTypeViewModel(PreferenceType preferenceType)
        {
            PreferenceType = preferenceType;
            Array.Sort(PreferenceType.Values);
            UpdateSelectedSizes();
            SelectedSizes.CollectionChanged += UpdateSelectedProperties;
        }

        /// <summary>
        /// Once the handler is attached, Clear and each Add fire it, so a refill raises
        /// notifications for every item. A null group leaves the list empty.
        /// </summary>
        public void UpdateSelectedSizes()
        {
            SelectedSizes.Clear();
            var prefGroup = customerPreferenceManager.GetPreference(PreferenceType);

            if (prefGroup != null)
            {
                prefGroup.ForEach(pref => { SelectedSizes.Add(pref); } );
            }
            
            OnPropertyChanged(nameof(AccessibleName));
        }

        private void UpdateSelectedProperties(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Label));
            OnPropertyChanged(nameof(SizeColor));
            OnPropertyChanged(nameof(AccessibleName));
        }

        /// <summary>
        /// Returns 'All' when nothing is selected, otherwise the labels joined by commas; two
        /// selections labelled S and M give 'S, M'.
        /// </summary>
        public string SelectedLabel()
        {
            return SelectedSizes.Count == 0 ? "All" : String.Join(", ", SelectedSizes.Select(pref => pref.Label));
        }

        public string SizeColor
        {
            get => SelectedSizes.Count == 0 ? "Silver" : "Black";
        }

        public string FilterName
        {
            get => PreferenceType.Label;
        }

        public string Label
        {
            get => SelectedLabel();
        }

        public bool Selected
        {
            get => selected;
            set
            {
                if (SetProperty(ref selected, value))
                {
                    OnPropertyChanged(nameof(AccessibleName));
                }
            }
        }

        /// <summary>
        /// Combines filter name, label and tab state, for example 'Size, All, tab inactive'.
        /// </summary>
        public string AccessibleName
        {
            get => "" + FilterName + ", " + Label + ", tab " + (selected ? "active" : "inactive");
        }
    }
}
