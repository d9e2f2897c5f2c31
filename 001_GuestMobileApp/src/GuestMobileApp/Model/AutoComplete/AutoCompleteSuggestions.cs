/*
 * Pairs the suggested search strings for an autocomplete query with an optional single product
 * match.
 */
using System.Collections.Generic;
using GuestMobileApp.Cms.Model;

namespace GuestMobileApp.Model.AutoComplete
{
    public class AutoCompleteSuggestions
    {
        public List<string> Suggestions { get; set; }
        public AutoCompleteProductMatch ProductMatch { get; set; }
    }
}
