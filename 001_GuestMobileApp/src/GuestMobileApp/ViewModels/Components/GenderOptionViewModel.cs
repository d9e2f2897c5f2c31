/*
 * Presents one tab of a gender selector by wrapping a store gender availability and reading the
 * selection from the shared GenderSelectionViewModel. It subscribes to that parent's
 * PropertyChanged when it is constructed and re-raises its own derived properties: selection,
 * background colour and accessibility texts. CleanUp must be called before the option is discarded
 * so that the parent no longer holds the handler.
 */
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using Xamarin.Forms;
using System.ComponentModel;

namespace GuestMobileApp.ViewModels.Components
{
    public class GenderOptionViewModel: BaseViewModel
    {
        private readonly GenderSelectionViewModel genderSelectionViewModel;
        private StoreGenderAvailability storeGenderAvailability;

        public GenderOptionViewModel(StoreGenderAvailability storeGenderAvailability, GenderSelectionViewModel genderSelectionViewModel)
        {
            this.storeGenderAvailability = storeGenderAvailability;
            this.genderSelectionViewModel = genderSelectionViewModel;
            this.genderSelectionViewModel.PropertyChanged += ViewModelPropertyChanged;
        }


        public string GenderAccessibilityName
        {
            get
            {
                // AccessibilityName is used as a format string with the gender name as {0}; for
                // example, "{0}" for Women while selected gives "Women, tab active". A null format
                // makes string.Format throw.
                return string.Format(genderSelectionViewModel.AccessibilityName, storeGenderAvailability.Gender.ToString())
                    + (Selected ? ", tab active" : ", tab inactive");
            }
        }

        public string GenderAccessibilityHelpText
        {
            get
            {
                // Without a help-text format, no help text is exposed.
                if (genderSelectionViewModel.AccessibilityHelpText == null)
                {
                    return null;
                }

                return string.Format(genderSelectionViewModel.AccessibilityHelpText, storeGenderAvailability.Gender.ToString());
            }
        }

        public Color ButtonBackground
        {
            get
            {
                // Unselected tabs are light grey and the selected tab is opaque white.
                if (!Selected)
                {
                    return Color.FromHex("#E6E6E6");
                }
                return Color.FromRgba(255, 255, 255, 255);
            }
        }

        public bool Selected
        {
            // Evaluated on every read, so it depends on the change notices forwarded below.
            get => genderSelectionViewModel.SelectedGender == Gender;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cases match the parent's property names as literal strings; renaming a parent
            // property silently stops these updates.
            switch (e.PropertyName)
            {
                case "SelectedGender":
                    OnPropertyChanged(nameof(Selected));
                    OnPropertyChanged(nameof(ButtonBackground));
                    OnPropertyChanged(nameof(GenderAccessibilityName));
                    break;
                case "AccessibilityHelpText":
                    OnPropertyChanged(nameof(GenderAccessibilityHelpText));
                    break;
                case "AccessibilityName":
                    OnPropertyChanged(nameof(GenderAccessibilityName));
                    break;
            }
        }

        public string GenderLabel
        {
            // The enum name in upper case, for example "WOMEN".
            get => storeGenderAvailability.Gender.ToString().ToUpper();
        }

        public Gender Gender { get => storeGenderAvailability.Gender; }
        public StoreGenderAvailability StoreGenderAvailability
        {
            get => storeGenderAvailability;
            set => SetProperty(ref storeGenderAvailability, value);
        }

        public override void CleanUp()
        {
            this.genderSelectionViewModel.PropertyChanged -= ViewModelPropertyChanged;
        }
    }

}
