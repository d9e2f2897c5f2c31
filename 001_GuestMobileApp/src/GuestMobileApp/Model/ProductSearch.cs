/*
 * Keeps the state of a product search and turns it into query parameters. Filters are stored
 * separately for each Gender value, and the Filters property exposes only the set for the current
 * Gender, so Gender should be assigned before SuperDepartment or any filter edits. Build gathers
 * store, sort, gender, search, promotion ids, current filters, size and, when enabled, the size
 * choices from SizeFiltersViewModel into a KeyValues, then drops any excluded keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model.Search;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels.ProductBrowse;

namespace GuestMobileApp.Model
{
	public class ProductSearch
	{
		public Gender Gender { get; set; }
		public int? Store { get; set; }
		public string Search { get; set; }
		public Promotion Promotion { get; set; }
		/// <summary>
		/// Write-only: a non-null value replaces the "superDepartment" filter of the current
		/// gender, while null leaves any existing value in place.
		/// </summary>
		public string SuperDepartment { set {
			if (value != null) {
				Filters ["superDepartment"] = new List<string> { value };
			}
		} }

		/// <summary>
		/// Built with one empty filter dictionary per Gender enum value, so each gender keeps its
		/// own selections when the user switches.
		/// </summary>
		private Dictionary<Gender, Dictionary<string, List<string>>> GenderFilters { get; set; } = Enum.GetValues (typeof (Gender)).Cast<Gender> ().ToDictionary (gender => gender, gender => new Dictionary<string, List<string>> ());
		public Dictionary<string, List<string>> Filters { get {
			if (!GenderFilters.TryGetValue (Gender, out Dictionary<string, List<string>> filters)) {
				return null;
			}
			return filters;
		} }

		/// <summary>
		/// Replaces the target gender's whole filter set with a copy of the current one; ToList
		/// copies each value list so later edits to one gender do not show up in the other.
		/// </summary>
		public void AddCurrentFiltersToGender (Gender gender)
		{
			if (GenderFilters.ContainsKey(gender)) {
				GenderFilters [gender] = Filters.ToDictionary (entry => entry.Key, entry => entry.Value.ToList());
			}
		}

		public void ResetCurrentGenderFilterSelections (){
			Filters.Clear ();
		}

		/// <summary>
		/// Clears every gender's filters, unlike ResetCurrentGenderFilterSelections, which clears
		/// only the current gender's.
		/// </summary>
		public void ResetAllFilterSelections (){
			foreach (var genderFilter in GenderFilters.Values) {
				genderFilter.Clear ();
			}
		}
		public SortOrder? Sort { get; set; }
		public int? Size { get; set; }

		public bool MySizesEnabled { get; set; }


		public KeyValues Build (params string[] excluded)
		{
			var keyValues = new KeyValues ();

			if (Store.HasValue) {
				keyValues.Add ("store", Store);
			}

			if (Sort.HasValue) {
				keyValues.Add ("sort", Sort.Value.ToParam ());
			}

			// Gender is always added and is written as the enum member name through ToString.
			keyValues.Add ("gender", Gender);

			if (Search != null){
				keyValues.Add ("search", Search);
			}

			if (Promotion?.PromotionServiceIds != null){
				foreach (var promoServiceId in Promotion?.PromotionServiceIds){
					keyValues.Add ("promotionServiceIds", promoServiceId.ToString());
				}
			}

			// Keys with empty value lists are skipped, so they never appear in the query.
			if (Filters != null && Filters.Count > 0){
				foreach (var key in Filters.Keys){
					var keyValueItems = Filters[key];
					if (keyValueItems != null && keyValueItems.Count > 0){
						foreach (string val in Filters[key]){
							keyValues.Add (key, val);
						}
					}
				}
			}


			if (Size.HasValue)
			{
				keyValues.Add ("size", Size.Value);
			}
            // The "gender" entry from the size choices is skipped because gender was already added
            // above, and Add would otherwise append a second value.
            if (MySizesEnabled)
			{
				var sizes = Context.Resolve<SizeFiltersViewModel>().SizesAsParams(false);
				foreach (var size in sizes )
				{
					if (size.Key == "gender")
						continue;
					if (size.Value == null || size.Value.Count <= 0)
						continue;
					keyValues.Add( size.Key, size.Value.ToArray() );
				}
			}

			// Exclusion runs last, so an excluded key is removed whichever step added it; for
			// example Build("size") drops both Size and any "size" filter values.
			if (excluded != null) {
				foreach (string exclude in excluded) {
					keyValues.Remove (exclude);
				}
			}
			return keyValues;
		}
	}
}
