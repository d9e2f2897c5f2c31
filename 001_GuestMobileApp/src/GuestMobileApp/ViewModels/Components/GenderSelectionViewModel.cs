/*
 * Holds the selected gender and the list of gender tab view models built from store gender
 * availabilities. That list starts from App.GenderAvailabilities and is rebuilt whenever an
 * OnGenderAvailabilityUpdate message arrives. DisplayableGenders filters it by the ShouldDisplay
 * predicate and, when set, by GenderOptions. A handler on this object's own PropertyChanged checks
 * after every property change that the selection is still displayable and moves it to the first
 * displayable gender if not. CleanUp removes the message subscription and that handler and cleans
 * up each option.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.Components
{
    public class GenderSelectionViewModel: BaseViewModel
    {
        private readonly MessageManager messageManager = Configuration.Context.Resolve<MessageManager>();
        private List<Manager.Gender> genderOptions;
        
        public Command<Manager.Gender> SelectedGenderCommand { get; private set; }

        private string accessibilityName;
        private string accessibilityHelpText;
        private Manager.Gender selectedGender;
        private List<GenderOptionViewModel> genders;

        // Should be used by views to determine whether or not to show a specific gender option.
        private Predicate<GenderOptionViewModel> shouldDisplay = (GenderOptionViewModel go) => go.StoreGenderAvailability.AvailableInStore;

        public GenderSelectionViewModel(Manager.Gender gender, string accessibilityName, string accessibilityHelpText, Predicate<GenderOptionViewModel> predicate)
        {
            // These assignments run before DisplayableGendersChanged is attached, so the initial
            // gender is not corrected here, even if it is not displayable.
            SelectedGender = gender;
            AccessibilityName = accessibilityName;
            AccessibilityHelpText = accessibilityHelpText;
            // A null availability list leaves Genders null, which makes every gender count as
            // valid.
            SetGenders(App.GenderAvailabilities);

            // A null predicate keeps the default filter of availability in store.
            if (predicate != null)
            {
                ShouldDisplay = predicate;
            }

            // Selection through the command is also logged to analytics; direct SetSelectedGender
            // calls are not.
            SelectedGenderCommand = new Command<Manager.Gender>(UpdateGender);

            // Setup change handler that's needed to update selected gender if the
            // currently selected gender is no longer a valid option
            // (or selected gender wasn't previously a valid option)
            PropertyChanged += DisplayableGendersChanged;

            messageManager.Subscribe<List<StoreGenderAvailability>>(this, MessageManager.OnGenderAvailabilityUpdate,
                (sender, sga) =>
                {
                    SetGenders(sga);
                });
        }

        public List<Manager.Gender> GenderOptions
        {
            get => genderOptions;
            set
            {
                // The DisplayableGenders notice is raised only when the value actually changed,
                // which also triggers the selection check.
                if (SetProperty(ref genderOptions, value))
                {
                    OnPropertyChanged(nameof(DisplayableGenders));
                }
            }
        }
        
        public string AccessibilityName
        {
            get => accessibilityName;
            set => SetProperty(ref accessibilityName, value);
        }

        public string AccessibilityHelpText
        {
            get => accessibilityHelpText;
            set => SetProperty(ref accessibilityHelpText, value);
        }

        private void SetGenders(List<StoreGenderAvailability> sga)
        {
            if (sga != null)
            {
                // The old options are cleaned up first so they stop listening to this view model
                // before being replaced.
                genders?.ForEach(g => g.CleanUp());
                Genders = sga.Select(s => new GenderOptionViewModel(s, this)).ToList();
            }
        }

        private void UpdateGender(Manager.Gender gender)
        {
            SelectedGender = gender;
            AnalyticsConnect.LogEvent(Event.Browse_ChangedGender, gender.ToString());
        }

        public Manager.Gender SelectedGender
        {
            get => selectedGender; set => SetProperty(ref selectedGender, value);
        }

        public void TrySetSelectedGender(Manager.Gender gender)
        {
            // For example, with only Women displayable, a request for Men selects Women. If
            // nothing is displayable, the requested gender is kept.
            if (!IsValidOption(gender))
            {
                var validOption = ValidOption;
                if (validOption != null)
                {
                    SelectedGender = (Manager.Gender)validOption;
                    // Raised again explicitly after the corrected assignment.
                    OnPropertyChanged(nameof(SelectedGender));

                    return;
                }
            }
            SelectedGender = gender;
        }

        public bool IsValidOption(Manager.Gender gender)
        {
            var displayableGenders = DisplayableGenders;
            // A null or empty displayable list accepts any gender, so the selection is never
            // forced when there is nothing to show.
            return displayableGenders == null || displayableGenders.Count == 0 ||
                displayableGenders.Any(y => y.Gender == gender);
        }

        public Manager.Gender? ValidOption
        {
            get
            {
                var displayableGenders = DisplayableGenders;
                // The gender of the first displayable option, or null when the list is null or
                // empty.
                return displayableGenders?.FirstOrDefault()?.Gender;
            }
        }

        public List<GenderOptionViewModel> Genders
        {
            get => genders;
            set
            {
                if (SetProperty(ref genders, value))
                {
                    OnPropertyChanged(nameof(DisplayableGenders));
                }
            }
        }

        public Predicate<GenderOptionViewModel> ShouldDisplay
        {
            get => shouldDisplay;
            set
            {
                if (SetProperty(ref shouldDisplay, value))
                {
                    OnPropertyChanged(nameof(DisplayableGenders));
                }
            }
        }

        private void DisplayableGendersChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on every property change, including SelectedGender itself; the corrected value
            // is then valid, so the second pass stops.
            if (!IsValidOption(SelectedGender))
            {
                var validOption = ValidOption;
                if (validOption != null)
                {
                    SelectedGender = (Manager.Gender)validOption;
                }
            }
        }

        public List<GenderOptionViewModel> DisplayableGenders
        {
            get
            {
                // For example, Women and Men available, Kids not, and GenderOptions [Men] gives
                // only the Men option. A null GenderOptions applies no further restriction.
                var displayableGenders = Genders?.FindAll(ShouldDisplay);
                if (displayableGenders != null && GenderOptions != null)
                {
                    displayableGenders = displayableGenders.FindAll(x => GenderOptions.Contains(x.Gender));
                }

                return displayableGenders;
            }
        }

        public override void CleanUp()
        {
            MessagingCenter.Unsubscribe<object, List<StoreGenderAvailability>>(this, MessageManager.OnGenderAvailabilityUpdate);
            PropertyChanged -= DisplayableGendersChanged;
            genders?.ForEach(g => g.CleanUp());
        }
    }
}
