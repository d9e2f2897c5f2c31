/*
 * Represents one remembered search entry and builds the label shown for it, adding the matched
 * product name when the search resolved to a product.
 */
using System;
namespace GuestMobileApp.Model.AutoComplete
{
    public class AutoCompleteRecentSearch
    {
        public string Search { get; set; }
        public string ProductName { get; set; }
        public bool ProductMatch { get; set; }
        public string SuggestionLabel
        {
            get
            {
                // For example Search "boots" with ProductMatch true and ProductName "Hiker" gives
                // "boots - (Hiker)"; with an empty name only "boots" is shown.
                if (ProductMatch && !String.IsNullOrEmpty(ProductName))
                {
                    return String.Format("{0} - ({1})", Search, ProductName);
                }
                else
                {
                    return Search;
                }
            }
        }

        public override string ToString()
        {
            return Search;
        }

        /// <summary>
        /// Two entries are equal when both Search and ProductMatch agree; ProductName is not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (Search.Equals(((AutoCompleteRecentSearch)obj).Search))
            {
                return ProductMatch.Equals(((AutoCompleteRecentSearch)obj).ProductMatch);
            }
            return false;
        }
    }
}
