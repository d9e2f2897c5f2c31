using GuestMobileApp.Manager;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
    /// <summary>
    /// Shared state for a filter picker page. T is the filter type and U is the value type.
    /// Subclasses define how selection works and assign the commands.
    /// </summary>
    public abstract class FilterSelectionViewModel<T, U> : BaseViewModel where T:ISelectionFilter
    {
        /// <summary>The selected filter. Updates the corresponding <see cref="FilterValues"/> when updating.</summary>
        /// <value>The selected filter.</value>
        public abstract T SelectedProductFilter { get; set; }

        /// <summary>List of possible filters that can be set.</summary>
        /// <value>The filters.</value>
        public List<T> Filters
        {
            get { return filters; }
            // Changing the list in place does not go through this setter, so no change is raised.
            // Assign a new list to refresh bindings.
            set { SetProperty(ref filters, value); }
        }

        /// <summary>List of possible filter values that can be set on the selected filter.</summary>
        /// <value>The filter values.</value>
        public List<FilterValue<U>> FilterValues
        {
            get => filterValues;
            set => SetProperty(ref filterValues, value);
        }

        /// <summary>Whether this filter is visible</summary>
        /// <value>The filters visible.</value>
        public bool FiltersVisible
        {
            get => filtersVisible;
            set => SetProperty(ref filtersVisible, value);
        }

        /// <summary>Toggles the selection state of this filter value and updates the containing filter</summary>
        public abstract FilterValue<U> SelectedValue { get; set; }

        /// <summary>Label showing in the menu icon</summary>
        public string MenuIcon { get; set; } = "ic_x";

        /// <summary>Label showing in the menu button</summary>
        public string MenuLabel { get; set; } = "Close";

        /// <summary>Text to be displayed after a page is finished</summary>
        public string FinishedText { get; set; }

        /// <summary>Command to show when menu button is tapped</summary>
        public Command MenuCommand { get; protected set; }

        /// <summary>Command to close this filter</summary>
        public Command CloseCommand { get; protected set; }

        /// <summary>Command to reset the currently selected filter</summary>
        public Command ResetCommand { get; protected set; }

        /// <summary>Title to show at the top of this page</summary>
        public string Title { get; set; }

        /// <summary>
        /// Filters start visible unless a subclass hides them.
        /// </summary>
        private bool filtersVisible = true;
        private List<T> filters;
        private List<FilterValue<U>> filterValues;

        /// <summary>Whether the underlying ResetCommand is set</summary>
        public bool HasResetCommand => ResetCommand != null;
    }
}
