/*
 * Formats prices for display and for screen readers. A min of 10 and max of 20 show both as
 * two-decimal currency joined by " - ", while equal values show max alone.
 */
namespace GuestMobileApp.Util
{
	public static class PriceUtil
	{
		public static string GenerateDisplayPrice(this decimal min, decimal max)
		{
			return (min < max ? $"{min:C2}" + " - " : "") + $"{max:C2}";
		}

		public static string GenerateAccessibilityPrice(string originalPrice, string salePrice, bool eventPricing)
		{
			if (!string.IsNullOrWhiteSpace(salePrice))
            {
                if (eventPricing)
                {
					return salePrice + ", After Event " + originalPrice;
                }
				return "Was " + originalPrice + ", Now " + salePrice;
			}
			return originalPrice;
		}
	}
}
