using GuestMobileApp.Net;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
    public class FilterHeader : BaseViewModel
    {
        private string label;

        public string FilterName { get; set; }

        public bool HasFilterName => FilterName != null;

        public string Label
        {
            get => label;
            set
            {
                // AccessibleName is built from Label, so it is re-announced only when Label
                // actually changes. FilterName has no change notification of its own.
                if (SetProperty(ref label, value))
                {
                    OnPropertyChanged(nameof(AccessibleName));
                }
            }
        }

        /// <summary>
        /// For example, FilterName "Size" and Label "M" give "Size, M". A null FilterName gives
        /// just "M".
        /// </summary>
        public string AccessibleName => (HasFilterName ? FilterName + ", " : "") + Label;

        public Func<string> GenerateLabel { private get; set; }

        public Command OpenCommand { get; set; }

        public FilterHeader(Func<string> generateLabel)
        {
            GenerateLabel = generateLabel;

            // Fills Label right away. A null generator leaves Label null.
            UpdateLabel();
        }

        /// <summary>Invoked whenever the toggled state is changed</summary>
        public Func<bool, Task> ToggleFilter { get; set; }

        /// <summary>The toggled state of the filter</summary>
        public Func<bool> Toggled { get; set; }

        /// <summary>Whether this header shows a toggle component to the right</summary>
        public bool IsToggle => Toggled != null && ToggleFilter != null;

        /// <summary>Whether the toggle is currently set</summary>
        public bool IsToggled
        {
            get { return Toggled?.Invoke() ?? false; }
            set
            {
                // The toggle runs without being awaited. IsToggled keeps reporting the old Toggled
                // value until ToggleValue raises its change.
                ToggleValue(value).ForgetOrThrow();
            }
        }

        private async Task ToggleValue(bool value)
        {
            if (ToggleFilter != null)
            {
                await ToggleFilter(value);
            }
            // The label is regenerated only after the toggle callback finishes, so it reflects the
            // new state.
            UpdateLabel();
            OnPropertyChanged(nameof(IsToggled));
        }

        /// <summary>
        /// Updates the internal representation of the toggle state
        /// </summary>
        public void UpdateToggle()
        {
            OnPropertyChanged(nameof(IsToggled));
        }

        /// <summary>
        /// Triggers the regeneration of the label for this header.
        /// </summary>
        public void UpdateLabel()
        {
            Label = GenerateLabel?.Invoke();
        }
    }
}
