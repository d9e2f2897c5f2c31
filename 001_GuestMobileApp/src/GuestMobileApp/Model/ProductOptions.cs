/*
 * Narrows a product's SKUs by store stock, color, size and dimension, and turns the result into
 * selectable options and color swatches. Every filter returns a new ProductOptions that keeps the
 * original SKU list and the color image data and replaces only the filtered list, so filters chain
 * while the full list stays available. Size and dimension lists are built from all original SKUs,
 * and each option is enabled only if some filtered SKU still has it; the lists are sorted
 * numerically or by a letter-size scale. The list properties build new objects on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Model
{
	public class ProductOptions
	{
		/// <summary>
		/// originalSkus is carried unchanged through every filter; filteredSkus is the current
		/// subset.
		/// </summary>
		private readonly List<SKU> originalSkus;
		private readonly List<SKU> filteredSkus;

		public List<ColorViewPath> ColorViewPaths { get; private set; }
		public bool IsColorValid { get; private set; }
		public bool IsSizeValid { get; private set; }
		public bool IsDimensionValid { get; private set; }

		public ProductOptions(List<SKU> skus, List<ColorViewPath> colorViewPaths)
		{
			IsColorValid = true;
			IsSizeValid = true;
			IsDimensionValid = true;
			originalSkus = skus;
			// Both fields start as the same list instance.
			filteredSkus = skus;
			ColorViewPaths = colorViewPaths;
		}

		/// <summary>
		/// Used by Filter to carry over the shared data and validity flags while swapping in the
		/// narrowed list.
		/// </summary>
		public ProductOptions(ProductOptions productOptions, List<SKU> skus)
		{
			IsColorValid = productOptions.IsColorValid;
			IsSizeValid = productOptions.IsSizeValid;
			IsDimensionValid = productOptions.IsDimensionValid;
			originalSkus = productOptions.originalSkus;
			filteredSkus = skus;
			ColorViewPaths = productOptions.ColorViewPaths;
		}

		public List<SKU> Skus { get { return filteredSkus; } }

		/// <summary>
		/// Tests only SKUs in the current filtered list and keeps their order, so successive
		/// filters narrow further and never widen.
		/// </summary>
		public ProductOptions Filter(Func<SKU, bool> matches)
		{
			List<SKU> filteredOptions = new List<SKU>();
			foreach (SKU sku in filteredSkus)
			{
				if (matches(sku))
				{
					filteredOptions.Add(sku);
				}
			}

			return new ProductOptions(this, filteredOptions);
		}

		public ProductOptions FilterByStoreInventory(int store) {
			// Keeps SKUs with a recorded positive count for the store; SKUs without an entry for
			// that store are dropped.
			return Filter((sku) => { return sku.GetInventory(store) != null && sku.GetInventory(store) > 0; });
		}

		/// <summary>
		/// A null argument, here and in the other single-value filters, means no constraint and
		/// returns this same instance.
		/// </summary>
		public ProductOptions FilterByColorCode(string colorCode) {
			if (colorCode != null) {
				return Filter((sku) => { return sku.ColorCode == colorCode; });	
			}
			else {
				return this;
			}
		}

        public ProductOptions FilterBySizeName(List<string> sizeNames)
        {
            if (sizeNames != null)
            {
                // A SKU matches when either its size description or its size value is in the list.
                return Filter((sku) => { return sizeNames.Contains(sku.SizeDescription) || sizeNames.Contains(sku.Size); });
            }
            else
            {
                return this;
            }
        }

        public ProductOptions FilterByDimensions(List<string> dimensions)
        {
            if (dimensions != null)
            {
                return Filter((sku) => { return dimensions.Contains(sku.DimensionDescription) || dimensions.Contains(sku.DimensionCode); });
            }
            else
            {
                return this;
            }
        }

        public ProductOptions FilterBySizeCode(string sizeCode) {
			if (sizeCode != null) {
				return Filter((sku) => { return sku.SizeCode == sizeCode; });	
			}
			else {
				return this;
			}
		}

		public ProductOptions FilterByDimension(string dimension) {
			if (dimension != null) {
				return Filter((sku) => { return sku.DimensionCode == dimension; });	
			}
			else {
				return this;
			}
		}

		public ProductOptions Filter(int store, string colorCode = null, string sizeCode = null, string dimension = null) {
			// Applies store stock first, then color, size and dimension; null arguments skip their
			// steps. The ?. steps never see null, because each filter returns an instance.
			return FilterByStoreInventory(store)?.FilterByColorCode(colorCode)?.FilterBySizeCode(sizeCode)?.FilterByDimension(dimension);
		}

		public List<Option> ColorOptions {
			get {
				// Only colors with an entry in ColorViewPaths are offered. Entries with the same
				// description and code collapse to the first one, in SKU order.
				return filteredSkus.Where(sku =>
					 ColorViewPaths.Any(cvp => cvp.ColorCode == sku.ColorCode)
				).Select(sku => new Option(sku.ColorDescription, sku.ColorCode)).Distinct(new Option.EqualityComparer()).ToList();
			}
		}

		public List<Option> SizeOptions
		{
			get
			{
				List<Option> filteredOptions = filteredSkus.Select(sku => new Option(sku.SizeDescription, sku.SizeCode)).Distinct().ToList();
				// Builds one option per distinct label and value across all original SKUs and
				// enables it only if a filtered SKU has the same pair. Sizes with no match
				// therefore stay in the list but are disabled.
				List<Option> allOptions = originalSkus.Select(sku => new Option(sku.SizeDescription, sku.SizeCode)).Distinct(new Option.EqualityComparer()).Select(option =>
				{
					option.Enabled = filteredOptions.Contains(option, new Option.EqualityComparer());
					return option;
				}).ToList();

				// sorting option sizes
				allOptions.Sort(delegate (Option a, Option b)
				{
					return CompareOptions(a, b);
                });

				return allOptions;
			}
		}

		public List<Option> DimensionOptions
		{
			get
			{
				List<Option> filteredOptions = filteredSkus.Select(sku => new Option(sku.DimensionDescription, sku.DimensionCode)).Distinct().ToList();
				// Same approach as SizeOptions, using the dimension description and code.
				List<Option> allOptions = originalSkus.Select(sku => new Option(sku.DimensionDescription, sku.DimensionCode)).Distinct(new Option.EqualityComparer()).Select(option =>
				{
					option.Enabled = filteredOptions.Contains(option, new Option.EqualityComparer());
					return option;
				}).ToList();

				// sorting option dimensions
				allOptions.Sort(delegate (Option a, Option b)
				{
					return CompareOptions(a, b);
				});

				return allOptions;
			}
		}

		private int CompareOptions(Option first, Option second)
		{
			int firstSize, secondSize;

			// Integer labels compare by value, so "10" sorts after "8". If either label is not an
			// integer, both are ranked by GetWeight: "8" against "Small" compares 0 with 4, so "8"
			// comes first.
			if (int.TryParse(first.Label, out firstSize) && int.TryParse(second.Label, out secondSize))
			{
				return firstSize.CompareTo(secondSize);
			}
			else
			{
				return GetWeight(first).CompareTo(GetWeight(second));
			}
		}

		/// <summary>
		/// Returns the position on the letter-size scale, from 0 for 4X-Small to 10 for 4X-Large.
		/// Unknown or null labels also get 0, so they sort with the smallest.
		/// </summary>
		private int GetWeight(Option option)
		{
			Dictionary<string, int> alphaSizeOrder = new Dictionary<string, int>
			{
				{ "4X-Small", 0 },
				{ "XXX-Small", 1 },
				{ "XX-Small", 2 },
				{ "X-Small", 3 },
				{ "Small", 4 },
				{ "Medium", 5 },
				{ "Large", 6 },
				{ "X-Large", 7 },
				{ "XX-Large", 8 },
				{ "XXX-Large", 9 },
				{ "4X-Large", 10 }
			};

			if (option?.Label != null && alphaSizeOrder.ContainsKey(option.Label))
			{
				return alphaSizeOrder[option.Label];
			}

			return 0;
		}

		/// <summary>
		/// Counts the SKUs left after filtering.
		/// </summary>
		public int Count { get { return filteredSkus.Count; } }

		public string Sku10
		{
			get
			{
				// Reports a SKU10 only when filtering has narrowed the list to exactly one SKU;
				// with zero or several left, the result is null.
				if(filteredSkus.Count == 1)
				{
					return filteredSkus.FirstOrDefault()?.Sku10;
				}
				else
				{
					return null;
				}
			}
		}

        public List<ColorSwatch> ColorSwatches
        {
            get
            {
                List<ColorSwatch> allSwatches = new List<ColorSwatch>();
                foreach (var colorViewPath in ColorViewPaths)
                {
                    // Gives one swatch per color view path, in that order; ViewPath is null when
                    // no SWATCH view exists. Available is true when any filtered SKU has that
                    // color, so it depends on the filters that produced this instance.
                    var swatchViewPath = colorViewPath.ViewPaths.FirstOrDefault(vp => vp.View == "SWATCH");
                    var swatch = new ColorSwatch
                    {
                        ColorCode = colorViewPath.ColorCode,
                        ColorDescription = colorViewPath.ColorDescription,
                        ViewPath = swatchViewPath,
                        Available = filteredSkus.Any(sku => sku.ColorCode == colorViewPath.ColorCode)
                    };
                    allSwatches.Add(swatch);
                }
                return allSwatches;
            }
        }

        /// <summary>
        /// Returns null when the color or its SWATCH image is unknown. Without a store the swatch
        /// is marked available. With a store, this instance is filtered again by that store and
        /// color, and the swatch is available only if a SKU remains.
        /// </summary>
        public ColorSwatch GetColorSwatch(string colorCode, int? storeNumber = null)
        {
            var colorViewPath = ColorViewPaths.FirstOrDefault(cvp => cvp.ColorCode == colorCode);
            if (colorViewPath == null)
                return null;

            var swatchViewPath = colorViewPath.ViewPaths.FirstOrDefault(vp => vp.View == "SWATCH");
            if (swatchViewPath == null)
                return null;

            var swatch = new ColorSwatch
            {
                ColorCode = colorViewPath.ColorCode,
                ColorDescription = colorViewPath.ColorDescription,
                ViewPath = swatchViewPath,
                Available = true
            };

            if (storeNumber != null)
            {
                swatch.Available = Filter(storeNumber.Value, colorCode).Count > 0;
            }

            return swatch;
        }
        /// <summary>
        /// Builds new swatches and marks the first one with the given color as selected; an unknown
        /// or null code leaves none selected.
        /// </summary>
        public List<ColorSwatch> GetColorSwatches(string colorCode)
        {
            List<ColorSwatch> allSwatches = ColorSwatches;
            ColorSwatch selectedSwatch = allSwatches.FirstOrDefault(swatch => swatch.ColorCode == colorCode);
            if (selectedSwatch != null)
            {
                selectedSwatch.Selected = true;
            }
            return allSwatches;
        }

		/// <summary>
		/// Marks the first size option whose value equals the given code; an unknown code leaves
		/// all options unselected. SizeOptions builds a new list on each read, so the mark exists
		/// only in the returned list.
		/// </summary>
		public List<Option> GetSizeOptions(string selectedSizeCode)
		{
			List<Option> filteredOptions = SizeOptions;

			if(filteredOptions.Any(option => option.Value == selectedSizeCode))
			{
				filteredOptions.First(option => option.Value == selectedSizeCode).Selected = true;
			}

			return filteredOptions;
		}

		public List<Option> GetDimensionOptions(string selectedDimensionOption)
		{
			List<Option> filteredOptions = DimensionOptions;

			if (filteredOptions.Any(option => option.Value == selectedDimensionOption))
			{
				filteredOptions.First(option => option.Value == selectedDimensionOption).Selected = true;
			}

			return filteredOptions;
		}
	}
}
