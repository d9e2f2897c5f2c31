/*
 * Describes one purchasable variant of a product: its codes, color, size, dimension, prices and
 * per-store stock. Prices arrive from JSON as integer cents in private fields and are exposed
 * divided by 100. Inventory is keyed by "store_" plus the store number, and both stock lookups
 * read that key. Details and SizeDetails build display text from the descriptive fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GuestMobileApp.Model
{
	public static class SkuStringExtension
	{
		/// <summary>
		/// Classifies a SKU string only by its length, 6 or 10 characters; a null string throws.
		/// </summary>
		public static bool IsSku6 (this string skuString)
		{
			return skuString.Length == 6;
		}

		public static bool IsSku10(this string skuString)
		{
			return skuString.Length == 10;
		}
	}

	public class SKU
    {
		public string Sku6 { get; set; }
		public string Sku10 { get; set; }
        public string ColorCode { get; set; }
        public string ColorDescription { get; set; }
        public string SizeCode { get; set; }
        public string SizeDescription { get; set; }
        public string Size { get; set; }
        public string SizeName { get; set; }
        public string DimensionCode { get; set; }
        public string DimensionName { get; set; }
        public string DimensionDescription { get; set; }

        /// <summary>
        /// The JsonProperty attributes let JSON fill these private fields; sellPrice is read from
        /// the "price" key.
        /// </summary>
        [JsonProperty]
        decimal basePrice;

        [JsonProperty("price")]
        decimal sellPrice;

        /// <summary>
        /// Example: a stored 1999 becomes 19.99.
        /// </summary>
        public decimal BasePrice { get { return basePrice / 100m; } }
        public decimal SellPrice { get { return sellPrice / 100m; } }
        public bool EventPricing { get; set; }

        public Dictionary<string, int> Inventory { get; set; }

        public string Details
        {
            get
            {
                // Size text is added only when a size name or description is present; otherwise
                // only the color is shown.
                if (!(String.IsNullOrWhiteSpace(SizeName)) || !(String.IsNullOrWhiteSpace(SizeDescription)))
                {
                    return ColorDescription + "\n" + SizeDetails;
                }
                else
                {
                    return ColorDescription;
                }
            }
        }
        public string SizeDetails
        {

            get
            {
                if (!(String.IsNullOrWhiteSpace(SizeName)) || !(String.IsNullOrWhiteSpace(SizeDescription)))
                {
                    if (String.IsNullOrWhiteSpace(DimensionName))
                        return string.Format("{1}: {2}", ColorDescription, SizeName, SizeDescription);
                    else
                        return string.Format("{1}: {2}\n{3}: {4}", ColorDescription, SizeName, SizeDescription, DimensionName, DimensionDescription);
                }
                else
                {
                    return "";
                }
            }
        }
		public SKU()
		{
			// Starts with an empty map, so the stock lookups have a dictionary to read before any
			// inventory is filled in.
			Inventory = new Dictionary<string, int>();
		}

		public bool HasInventory(int store)
		{
			// Example: store 123 reads the key "store_123"; a missing key or a count of zero gives
			// false.
			return Inventory.ContainsKey("store_" + store) && Inventory["store_" + store] > 0;
		}

		public int? GetInventory(int store)
		{
			// Returns null for a store with no entry, unlike a recorded zero, which comes back as
			// 0.
			if(Inventory.ContainsKey("store_" + store)) {
				return Inventory["store_" + store];
			}
			return null;
		}
	}
}
