/*
 * Maps each SortOrder to a display label and to the "field,direction" value used for the "sort"
 * query parameter, and parses display labels back into a SortOrder.
 */
namespace GuestMobileApp.Model.Search
{
	internal static class SortMethods
	{
		public static string ToPrettyString(this SortOrder sortOrder)
		{
			switch (sortOrder)
			{
				case SortOrder.NewArrivals :
					return "New Arrivals";
				case SortOrder.BestMatch:
					return "Best Match";
				case SortOrder.PriceHighToLow :
					return "Price: High to Low";
				case SortOrder.PriceLowToHigh:
					return "Price: Low to High";
				// Any other enum value gives null.
				default:
					return null;
			}
		}

		public static string ToParam(this SortOrder sortOrder)
		{
			switch (sortOrder)
			{
				case SortOrder.NewArrivals :
					return "arrival,DESC";
				case SortOrder.BestMatch :
					return "relevance,DESC";
				case SortOrder.PriceHighToLow :
					return "price,DESC";
				case SortOrder.PriceLowToHigh :
					return "price,ASC";
				default:
					return null;
			}
		}

		/// <summary>
		/// Inverse of ToPrettyString for the four known labels; any other label, including null,
		/// falls back to NewArrivals.
		/// </summary>
		public static SortOrder ParseSortOrder(this string label)
		{
			switch (label)
			{
				case "New Arrivals" :
					return SortOrder.NewArrivals;
				case "Best Match" :
					return SortOrder.BestMatch;
				case "Price: High to Low" :
					return SortOrder.PriceHighToLow;
				case "Price: Low to High" :
					return SortOrder.PriceLowToHigh;
				default:
					return SortOrder.NewArrivals;
			}
		}
	}
}
