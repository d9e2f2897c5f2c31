/*
 * Models a filter tab and its tree of selectable values for the product filters screen.
 * ProcessedValues flattens the tree into one list, descending only into branches the user has
 * selected. While it flattens, it stamps each value with its depth and a display name built from
 * its selected ancestors. Depth sets each value's indent and icon size, and Selected sets its
 * opacity and spoken text, each raising change notifications for the dependent properties.
 * SetLabel summarises which top-level values a ProductSearch contains, and FilterValueComparer
 * matches values by value, selection and depth.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using GuestMobileApp.Model;
using System;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
	public class ProductFilter : BaseViewModel, ISelectionFilter
	{
		[JsonProperty("name")]
		public string FilterName { get; set; }

		private string label;
		public string Label
		{
			get
			{
				return label;
			}
			set
			{
				if (SetProperty(ref label, value))
				{
					OnPropertyChanged(nameof(AccessibleName));
				}
			}
		}

		public List<FilterValue<string>> Values;

		/// <summary>
		/// Builds a new list on every read, and each read also rewrites FilterLevel and FilterName
		/// on the values it visits.
		/// </summary>
		public List<FilterValue<string>> ProcessedValues
		{
			get
			{
				List<FilterValue<string>> flat = new List<FilterValue<string>>();
				addValuesOrSelectedAndChildrenToList(flat, Values);
				return flat;
			}
		}

		bool selected;

		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				if (SetProperty(ref selected, value))
				{
					OnPropertyChanged(nameof(AccessibleName));
				}
			}
		}

		/// <summary>
		/// Handles one level of the tree. If any value here is selected and has children, only the
		/// selected values are added, each followed by its own subtree; otherwise every value at
		/// this level is added and the walk stops. superValues holds selected ancestor names,
		/// nearest first: under a selected Shoes, children get "Shoes, " plus this filter's name,
		/// and one level further under Boots they get "Boots Shoes, " plus it.
		/// </summary>
		public void addValuesOrSelectedAndChildrenToList(List<FilterValue<string>> flat, List<FilterValue<string>> values, int level = 0, string superValues = null)
		{
			// A null list, such as a leaf's SubValues, adds nothing and ends the recursion.
			if(values != null)
			{
				if(values.Any(v => v.Selected == true && v.SubValues?.Count > 0))
				{
					foreach (var value in values.FindAll((v) => v.Selected == true))
					{
						value.FilterLevel = level;
						value.FilterName = (superValues != null) ? superValues + ", " + FilterName : FilterName;

						flat.Add(value);
						addValuesOrSelectedAndChildrenToList(flat, value.SubValues, level + 1, value.StringValue + ((superValues != null) ? " " + superValues : ""));
					}
				}
				else
				{
					foreach (var value in values)
					{
						value.FilterLevel = level;
						value.FilterName = (superValues != null) ? superValues + ", " + FilterName : FilterName;
						flat.Add(value);
					}
				}
			}
		}

		public string AccessibleName
		{
			get
			{
				// For example, Color labelled Red and selected gives "Color, Red, filters tab
				// active ".
				return FilterName + ", " + Label + ", filters tab " + (selected ? "active" : "inactive") + " ";
			}
		}

		public Func<string> GenerateLabel { private get; set; }

		/// <summary>
		/// The label is computed once here; UpdateLabel recomputes it, and a null delegate leaves
		/// Label null.
		/// </summary>
		public ProductFilter(Func<string> generateLabel)
		{
			GenerateLabel = generateLabel;
			UpdateLabel();
		}

		public void UpdateLabel()
		{
			Label = GenerateLabel?.Invoke();
		}

		/// <summary>
		/// Checks top-level values only. A value matches when the search has an entry under its
		/// ParamName that contains it; matches are joined in list order, as in "Red, Blue", and no
		/// match gives "All".
		/// </summary>
		public void SetLabel(ProductSearch productSearch)
		{
			string newLabel = "";
			foreach(FilterValue<string> value in Values)
			{
				if (productSearch.Filters.ContainsKey(value.ParamName) && productSearch.Filters[value.ParamName].Contains(value.Value))
				{
					newLabel += value.Value + ", ";
				}
			}

			if(newLabel.Length > 0 && newLabel.EndsWith(", "))
			{
				newLabel = newLabel.Remove(newLabel.Length-2);
			}
			else
			{
				newLabel = "All";
			}

			Label = newLabel;
		}
	}

	public class FilterValue<T> : BaseViewModel
	{
		public FilterValue()
		{

		}

		public FilterValue(T val, bool selected = false)
		{
			Value = val;
			this.selected = selected;
		}

		public T Value { get; set; }
		public string ParamName { get; set; }

		public List<FilterValue<T>> SubValues { get; set; }

		public string StringValue
		{
			get
			{
				return Value?.ToString();
			}
		}

		bool selected;
		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				if (SetProperty(ref selected, value))
				{
					OnPropertyChanged(nameof(Opacity));
					OnPropertyChanged(nameof(AccessibleName));
					OnPropertyChanged(nameof(IsSuperSelected));
				}
			}
		}

		public int filterLevel = 0;
		public int FilterLevel
		{
			get
			{
				return filterLevel;
			}
			set
			{
				if (SetProperty(ref filterLevel, value))
				{
					OnPropertyChanged(nameof(SelectedImageHeight));
					OnPropertyChanged(nameof(Margin));
				}
			}
		}

		/// <summary>
		/// True for a selected value with children, that is, one whose subtree ProcessedValues
		/// expands.
		/// </summary>
		public bool IsSuperSelected
		{
			get
			{
				return Selected && SubValues?.Count > 0;
			}
		}

		public double Opacity
		{
			get
			{
				return (!Selected) ? 0.1 : 1;
			}
		}

		public string AccessibleName
		{
			get
			{
				return (Selected ? "Selected, " : "") + StringValue + " option, " + FilterName;
			}
		}

		public double SelectedImageHeight
		{
			get
			{
				// Shrinks by 4 per level: 24 at depth 0, 20 at depth 1, 16 at depth 2.
				return 24 - (4 * FilterLevel);
			}
		}

		public Thickness Margin
		{
			get
			{
				// Horizontal margin grows by 10 per level (10, 20, 30) with a vertical margin of
				// 5.
				return new Thickness(10 + 10 * FilterLevel, 5);
			}
		}

		/// <summary>
		/// Set by ProductFilter while flattening, so it stays null until ProcessedValues has been
		/// read.
		/// </summary>
		public string FilterName { get; internal set; }
	}

	/// <summary>
	/// Equality uses Value, Selected and FilterLevel and ignores ParamName, SubValues and
	/// FilterName; the hash XORs the same three fields, so equal values hash alike.
	/// </summary>
	public class FilterValueComparer : IEqualityComparer<FilterValue<string>>
	{
		public bool Equals(FilterValue<string> x, FilterValue<string> y)
		{
			if (Object.ReferenceEquals(x, y)) return true;

			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
				return false;

			return Object.Equals(x.Value, y.Value) && x.Selected.Equals(y.Selected) && x.FilterLevel.Equals(y.FilterLevel);
		}

		public int GetHashCode(FilterValue<string> obj)
		{
			int hashValue = (obj.Value == null) ? 0 : obj.Value.GetHashCode();
			int hashLevel = obj.FilterLevel.GetHashCode();
			int hashSelected = obj.Selected.GetHashCode();

			return hashValue ^ hashLevel ^ hashSelected;
		}
	}
}
