/*
 * Describes where an event came from: the page name, an optional product search and a dictionary
 * of extra parameters.
 */
using System.Collections.Generic;
using GuestMobileApp.Cms.Model;

namespace GuestMobileApp.Model
{
    public class EventSource
    {
		public EventSource(string page, ProductSearch productSearch = null, Dictionary<string, object> parameters = null)
        {
            this.PageSource = page;
            this.ProductSearch = productSearch;
			if (parameters != null)
			{
				this.Parameters = parameters;
			}
		}

		/// <summary>
		/// The initializer runs before the constructor body, so Parameters is an empty dictionary
		/// unless a non-null one is passed in.
		/// </summary>
		public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

		public string PageSource { get; set; }
		public ProductSearch ProductSearch { get; set; }
    }
}
