/*
 * Wraps a ProductSearch model for the browse screen and turns user actions (search term, gender
 * switch, filter toggles, sort choice, resets) into changes to that model. Each change is followed
 * by property-change notifications and events that the view listens to. Changes to search,
 * promotion or the model itself refresh the banner through
 * SearchNoticeViewModel.UpdateSearchNotice. Changes to the search term refresh SortTypes, because
 * best-match sorting is offered only while a term is set. Filter selections live in
 * ProductSearch.Filters as lists keyed by parameter name.
 */
using GuestMobileApp.Model;
using GuestMobileApp.Model.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using GuestMobileApp.Manager;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
	public class ProductSearchViewModel : BaseViewModel
	{
		ProductFilter selectedProductFilter;
		public ProductFilter SelectedProductFilter
		{
			get { return selectedProductFilter; }
			set { SetProperty(ref selectedProductFilter, value); }
		}

		public event EventHandler ClearedSearch;
		public event EventHandler SortChanged;
		public event EventHandler<GenderEventArgs> GenderChanged;

		ProductSearch productSearch;
		public ProductSearch ProductSearch
		{
			get { return productSearch; }
			set
			{
				// The notice is refreshed only when a different ProductSearch instance is
				// assigned.
				if (SetProperty(ref productSearch, value))
				{
					SearchNoticeViewModel.UpdateSearchNotice();
				}				
			}
		}

		public SortOrder SortOrder
		{
			// An unset Sort reads as the enum's default value. The setter stores the value and
			// raises SortChanged only when it differs from the stored Sort.
			get { return ProductSearch.Sort.GetValueOrDefault(); }
			set
			{
				if (value != ProductSearch.Sort)
				{
					ProductSearch.Sort = value;
					OnPropertyChanged(nameof(SortOrder));
					SortChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public SearchNoticeViewModel SearchNoticeViewModel { get; set; }

		public class GenderEventArgs : EventArgs
		{
			public Gender PreviousGender { get; set; }
			public Gender NewGender { get; set; }
		}

		public List<SortOrder> SortTypes
		{
			get
			{
				return GetSortTypes();
			}
		}

		public bool DisplayAlternateGenderButton
		{
			get
			{
				return ProductSearch?.Search != null || ProductSearch?.Promotion != null;
			}
		}

		/// <summary>
		/// A product search
		/// </summary>
		/// <param name="productSearch">Model, should include search information</param>
		/// <param name="originalSource">The origin of the search i.e. "Newness split"</param>
		public ProductSearchViewModel(ProductSearch productSearch, string originalSource)
		{
			// This must come before the ProductSearch assignment, because that setter calls
			// UpdateSearchNotice on this object.
			SearchNoticeViewModel = new SearchNoticeViewModel(originalSource, this);
			ProductSearch = productSearch;
		}

		public bool HasFilters
		{
			get
			{
				if (ProductSearch.Filters != null)
				{
					return ProductSearch.Filters.Count > 0;
				}
				return false;
			}
		}
			
		public void SwitchGender(Gender gender)
		{
			// The previous gender is captured before it is overwritten, so GenderChanged handlers
			// receive both values.
			GenderEventArgs args = new GenderEventArgs
			{
				PreviousGender = ProductSearch.Gender,
				NewGender = gender
			};
			ProductSearch.Gender = gender;
			GenderChanged?.Invoke(this, args);
			OnPropertyChanged(nameof(HasFilters));
		}

		/// <summary>
		/// Update product search with new gender and any current filters
		/// </summary>
		/// <param name="gender"></param>
		public void UpdateGenderWithCurrentFilters(Gender gender)
		{
			// This runs while ProductSearch.Gender still holds the old gender, before SwitchGender
			// replaces it.
			ProductSearch.AddCurrentFiltersToGender(gender);
			SwitchGender(gender);
		}

		/// <summary>
		/// Label for the filter Gender + number of filters applied of all genders
		/// </summary>
		/// <returns></returns>
		public string FilterLabel()
		{
			var label = $"{ProductSearch.Gender.ToString()}";
			int filterCount = 0;

			// Sums the list sizes across every key and skips null lists. For example, two colors
			// and one size selected give the gender text followed by " (+3)", and no selections
			// give the gender text alone. Unlike HasFilters, this requires Filters to be non-null.
			foreach (var key in ProductSearch.Filters.Keys)
			{
				if (ProductSearch.Filters[key] != null)
				{
					if (ProductSearch.Filters[key].Count > 0)
					{
						filterCount += ProductSearch.Filters[key].Count;
					}

				}
			}
			if (filterCount > 0)
				label += $" (+{filterCount})";

			return label;
		}

		/// <summary>
		/// Reset all currently set filter selections for set gender
		/// </summary>
		public void ResetCurrentGenderFilterSelections()
		{
			ProductSearch.ResetCurrentGenderFilterSelections();
			OnPropertyChanged(nameof(HasFilters));
		}

		/// <summary>
		/// Resets filters for all genders, clearing search and promotion and resetting sort order
		/// </summary>
		public void ResetAllSelections()
		{
			ProductSearch.ResetAllFilterSelections();
			ProductSearch.Promotion = null;
			ProductSearch.Search = null;
			// The value goes through the property, so SortChanged fires if the order was something
			// else. SortTypes is then refreshed because clearing Search drops BestMatch from the
			// list.
			SortOrder = SortOrder.NewArrivals;
			OnPropertyChanged(nameof(SortTypes));
			SearchNoticeViewModel.UpdateSearchNotice();
			OnPropertyChanged(nameof(HasFilters));
		}

		~ProductSearchViewModel()
		{
		}

		public void UpdateFilter(FilterValue<string> filterValue)
		{
			// toggle the model
			filterValue.Selected = !filterValue.Selected;

			// update selections
			List<String> list;
			ProductSearch.Filters.TryGetValue(filterValue.ParamName, out list);
			// A missing key yields a fresh list, which the assignment below stores under the
			// parameter name.
			if (list == null) list = new List<string>();

			if (filterValue.Selected)
			{
				list.Add(filterValue.Value);
			}
			else
			{
				list.Remove(filterValue.Value);
				// Deselecting a parent also clears its selected descendants, so no child values
				// stay in the search without their parent.
				RemoveAllChildren(filterValue);
			}
				
			ProductSearch.Filters[filterValue.ParamName] = list;
			OnPropertyChanged(nameof(HasFilters));
		}


		/// <summary>
		/// Walks depth-first through selected sub-values only. A child's own children are visited
		/// only when that child's ParamName already has a list in Filters.
		/// </summary>
		private void RemoveAllChildren(FilterValue<string> filterValue)
		{
			// deselect and remove all children
			if (filterValue.SubValues != null && filterValue.SubValues.Count > 0)
			{
				foreach (var subValue in filterValue.SubValues)
				{
					if (subValue.Selected)
					{
						subValue.Selected = false;
						if (ProductSearch.Filters.ContainsKey(subValue.ParamName))
						{
							ProductSearch.Filters[subValue.ParamName].Remove(subValue.Value);
							RemoveAllChildren(subValue);
						}
					}
				}
			}
		}
		public void ClearSearchAndPromotion()
		{
			ProductSearch.Promotion = null;
			ProductSearch.Search = null;
			// Best match needs a search term, so it falls back to new arrivals. That setter raises
			// SortChanged before ClearedSearch fires.
			if (SortOrder == SortOrder.BestMatch)
			{
				SortOrder = SortOrder.NewArrivals;
			}
			OnPropertyChanged(nameof(SortTypes));
			ClearedSearch?.Invoke(this, EventArgs.Empty);
			SearchNoticeViewModel.UpdateSearchNotice();
		}

		public void SetSearch(string term, Gender gender)
		{
			ProductSearch.ResetAllFilterSelections();
			ProductSearch.Search = term;
			// Sort is written directly, bypassing the SortOrder setter, so SortChanged is not
			// raised and the property changes are raised by hand instead. Promotion is cleared
			// before SwitchGender, so GenderChanged handlers already see it gone.
			ProductSearch.Sort = SortOrder.BestMatch;
			OnPropertyChanged(nameof(SortOrder));
			OnPropertyChanged(nameof(SortTypes));
			ProductSearch.Promotion = null;
			SwitchGender(gender);
			SearchNoticeViewModel.UpdateSearchNotice();
		}

		private List<SortOrder> GetSortTypes()
		{
			var sortOrders = Enum.GetValues(typeof(SortOrder)).Cast<SortOrder>();
			// BestMatch is kept only when Search is non-empty. Every other SortOrder value is
			// listed in the order Enum.GetValues returns.
			return sortOrders.Where(s => !s.Equals(SortOrder.BestMatch) || !string.IsNullOrEmpty(ProductSearch.Search)).ToList();
		}
	}
}
