/*
 * Represents one selectable choice (a label and a value) bound to the UI through BaseViewModel's
 * change notifications. Setting Label, Enabled or Selected also raises change events for the
 * derived AccessibleName and Style, so bound views refresh them. The nested comparer treats
 * options with the same label and value as duplicates for Distinct and Contains.
 */
using GuestMobileApp.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Model
{
	public class Option : BaseViewModel
	{
		private bool enabled;
		private bool selected;
        private string label;
        private string optionValue;

        public string Label
        {
            get { return label; }
            set
            {
                label = value;
                OnPropertyChanged("Label");
                OnPropertyChanged("AccessibleName");
            }
        }
        public string Value {
            get { return optionValue; }
            set 
            {
                optionValue = value;
                OnPropertyChanged("Value");
            }
        }
		public bool Enabled {
			get { return enabled; }
			set { 
				enabled = value;
				OnPropertyChanged("Enabled");
				OnPropertyChanged("Style");
                OnPropertyChanged("AccessibleName");
            }
		}
		public bool Selected {
			get { return selected; }
			set { 
				selected = value;
				OnPropertyChanged("Selected");
				OnPropertyChanged("Style");
                OnPropertyChanged("AccessibleName");
			}
		}
        public string AccessibleName
        {
            // Example: selected, label "M" and disabled gives "Selected, M, Not Available,
            // button".
            get { return (Selected ? "Selected, " : "") + Label + ( Enabled ? ", Available" : ", Not Available" ) + ", button"; }
        }
        public string Style {
			get {
				// Picks one of four style keys from the two flags; the final return covers the
				// unselected and disabled case.
				if (Selected && Enabled) {
					return "option_selected_enabled";
				}
				if (!Selected && Enabled) {
					return "option_unselected_enabled";	
				}
				if (Selected && !Enabled) {
					return "option_selected_disabled";
				}
				return "option_unselected_disabled";	
			}
		}

		public Option()
		{
			// Setting through the properties raises change events even during construction.
			Selected = false;
			Enabled = true;
		}

		public Option(string label, string value, bool enabled = true, bool selected = false)
        {
            Label = label;
            Value = value;
            Enabled = enabled;
            Selected = selected;
        }

		public class EqualityComparer : IEqualityComparer<Option> {
			public bool Equals(Option x, Option y)
			{
				// Ignores Enabled and Selected, so a disabled and an enabled copy of the same
				// choice count as equal.
				return x.Label == y.Label && x.Value == y.Value;
			}

			public int GetHashCode(Option obj)
			{
				// Hashes the label, or the value when the label is null. Equal options share both
				// label and value, so they always hash alike.
				return obj.Label?.GetHashCode() ?? obj.Value?.GetHashCode() ?? 0;
			}
		}
	}
}
