/*
 * Catalog models for browsing and product detail. ProductSummary builds list-cell price labels
 * from its optional price ranges through PriceUtil. Product holds the full SKU list and derives
 * SKU lookups, option flags, price labels and a tracked web link from it. Its price labels narrow
 * SKUs through ProductOptions.Filter by store and by the chosen color, size and dimension, and
 * fall back to every SKU when that filter yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using GuestMobileApp.Configuration;
using GuestMobileApp.Util;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GuestMobileApp.Model
{
    public class ProductSummary
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public int ColorCount { get; set; }

        /// <summary>
        /// Empty unless there is more than one color; a count of 3 gives "3 COLORS".
        /// </summary>
        public string ColorCountLabel
        {
            get { return HasMultipleColors ? ColorCount + " COLORS" : ""; }
        }

        public bool HasMultipleColors => ColorCount > 1;

        public decimal Price { get; set; }

        public decimal? MinPrice { get; set; }

        public decimal? MaxPrice { get; set; }

        public decimal? MinBasePrice { get; set; }

        public decimal? MaxBasePrice { get; set; }

        public bool EventPricing { get; set; }

        public bool OnSale { get; set; }

        public bool HasSpecialOffer { get; set; }

        public Dictionary<string, ViewPath> ViewPaths { get; set; }

        public string DefaultImage { get; set; }
        public float DefaultImageWidth { get; set; }
        public float DefaultImageHeight { get; set; }

        public string Sku6 { get; set; }

        /// <summary>
        /// Passes in the original and sale strings below, so a summary that is not on sale sends a
        /// null sale price.
        /// </summary>
        public string AccessiblePriceLabel => PriceUtil.GenerateAccessibilityPrice(OriginalPriceForLabel, SalePriceForLabel, EventPricing);

        /// <summary>
        /// With all four range bounds present, the base range is shown. Otherwise a single currency
        /// value is shown, taken from MaxBasePrice or from Price when that is null, and only if
        /// MaxBasePrice exists or Price is nonzero.
        /// </summary>
        public string OriginalPriceForLabel
        {
            get
            {
                if (MinPrice != null && MaxPrice != null && MinBasePrice != null && MaxBasePrice != null)
                {
                    return PriceUtil.GenerateDisplayPrice(MinBasePrice.Value, MaxBasePrice.Value);
                }

                if (MaxBasePrice != null || Price != 0)
                {
                    // C2 formats as currency in the current culture with two decimals, e.g. 25
                    // gives $25.00 under a US culture.
                    return $"{MaxBasePrice ?? Price:C2}";
                }

                return "";
            }
        }

        public string SalePriceForLabel
        {
            get
            {
                // A sale range needs OnSale plus all four bounds, even though only MinPrice and
                // MaxPrice are displayed; anything else returns null rather than an empty string.
                if (OnSale && MinPrice.HasValue && MaxPrice.HasValue && MinBasePrice.HasValue && MaxBasePrice.HasValue)
                {
                    return PriceUtil.GenerateDisplayPrice(MinPrice.Value, MaxPrice.Value);
                }

                return null;
            }
        }
    }

    public class Setting : ResourceSupport
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class LocationSuggestion
    {
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public GeoLocation GeoLocation { get; set; }
    }

    /// <summary>
    /// Holds two product cell view models as one unit.
    /// </summary>
    public class ProductSummaryPair : System.Tuple<ViewModels.ProductBrowse.ProductCellViewModel, ViewModels.ProductBrowse.ProductCellViewModel>
    {
        public ProductSummaryPair(ViewModels.ProductBrowse.ProductCellViewModel item1, ViewModels.ProductBrowse.ProductCellViewModel item2) : base(item1, item2) { }

        /// <summary>
        /// The finalizer asks each cell that is present to clean up once the pair is collected; the
        /// garbage collector decides when that happens.
        /// </summary>
        ~ProductSummaryPair()
        {
            Item1?.CleanUp();
            Item2?.CleanUp();
        }
    }

    public class SuperDepartment
    {
        public string DepartmentName { get; set; }
        public string[] Categories { get; set; }
    }

    public class Filter
    {
        public string name;
        public string[] values;
    }

    public class Product
    {
        /// <summary>
        /// Read from the productId key rather than id.
        /// </summary>
        [JsonProperty("productId")]
        public string Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal? SalePrice { get; set; }
        public bool EventPricing { get; set; }
        public List<ColorViewPath> ColorViewPaths { get; set; }
        public List<SKU> Skus { get; set; }
        public string LongDescription { get; set; }
        public string CareInstructions { get; set; }
        public string CountryOfOrigin { get; set; }
        public int ClassId { get; set; }
        public int DepartmentId { get; set; }
        public bool AvailableOnline { get; set; }
        public string[] BrandNames { get; set; }
        public string SuperDepartment { get; set; }
        public string[] Categories { get; set; }
        public PromotionRelation[] PromotionRelations { get; set; }

        /// <summary>
        /// Builds a new ProductOptions from the SKUs and color view paths on every access, so
        /// repeated reads in one method repeat that work.
        /// </summary>
        public ProductOptions Options => new ProductOptions(Skus, ColorViewPaths);

        public SKU GetSku10(string sku10)
        {
            return Skus.FirstOrDefault(sku => sku.Sku10 == sku10);
        }

        /// <summary>
        /// A string passing IsSku6 is matched by Sku6, which can return several SKUs; any other
        /// string must equal a Sku10 exactly.
        /// </summary>
        public List<SKU> GetSkus(string sku)
        {
            if (sku.IsSku6())
            {
                return GetSku6s(sku);
            }
            return Skus.Where(s => s.Sku10 == sku).ToList();
        }

        public List<SKU> GetSku6s(string sku6)
        {
            return Skus.Where(sku => sku.Sku6 == sku6).ToList();
        }

        /// <summary>
        /// Null when no color view path has the given color code.
        /// </summary>
        public List<ViewPath> GetViewPaths(string colorCode)
        {
            return ColorViewPaths.FirstOrDefault(cvp => cvp.ColorCode == colorCode)?.ViewPaths;
        }

        /// <summary>
        /// Options exist when there are two or more colors, or when the first SKU has a size or
        /// dimension name.
        /// </summary>
        public bool HasSelections => HasMultipleColors || HasSize || HasDimension;

        public bool HasMultipleColors => ColorViewPaths != null && ColorViewPaths.Count > 1;

        /// <summary>
        /// Only the first SKU is inspected; an empty SKU list gives false.
        /// </summary>
        public bool HasSize => !string.IsNullOrWhiteSpace(Skus.FirstOrDefault()?.SizeName);

        public bool HasDimension => !string.IsNullOrWhiteSpace(Skus.FirstOrDefault()?.DimensionName);

        public string SizeName => Skus.FirstOrDefault()?.SizeName;

        public string DimensionName => Skus.FirstOrDefault()?.DimensionName;

        /// <summary>
        /// Builds the product's web URL with utm tracking parameters: source names the runtime
        /// platform, medium the department id, and term the escaped product name.
        /// </summary>
        public string GetIxdeliaDotComUrl()
        {
            var config = Configuration.Context.Resolve<IConfiguration>();
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("utm_source", $"ShopApp-{Xamarin.Forms.Device.RuntimePlatform}");
            queryParams.Add("utm_medium", DepartmentId.ToString());
            queryParams.Add("utm_term", System.Uri.EscapeDataString(Name));

            // Campaign by department id: 51 to 95 is womens, below 46 is mens, and exactly 46 or
            // 96 is kids. Ids 47 to 50 and above 96 add no campaign, and department 60 yields
            // utm_campaign=womens.
            if (DepartmentId > 50 && DepartmentId < 96)
                queryParams.Add("utm_campaign", "womens");
            else if (DepartmentId < 46)
                queryParams.Add("utm_campaign", "mens");
            else if (DepartmentId == 46 || DepartmentId == 96)
                queryParams.Add("utm_campaign", "kids");

            // Only the name was escaped above; the other values go into the query unchanged,
            // joined with &.
            var queryStrings = queryParams.Select(x => $"{x.Key}={x.Value ?? ""}");
            var utm = string.Join("&", queryStrings);
            return $@"{config.IxdeliaUrl}/prd-{Id}?{ utm }";
        }

        /// <summary>
        /// Finds the color of the first SKU with this Sku6 and returns that color's view path, or
        /// null if either lookup misses.
        /// </summary>
        public ColorViewPath GetColorViewPathBySku6(string sku6)
        {
            var sku = Skus.FirstOrDefault(s => s.Sku6 == sku6);
            if (sku == null) return null;

            return ColorViewPaths.FirstOrDefault(cvp => cvp.ColorCode == sku.ColorCode);
        }

        /// <summary>
        /// A Sku10 narrows the price to its exact color, size and dimension, while a Sku6 narrows
        /// only by its color; an unknown SKU gives an empty label.
        /// </summary>
        public string GetPriceLabelBySku(int store, string skuString)
        {
            var sku = Skus.FirstOrDefault(s => skuString.IsSku10() ? s.Sku10 == skuString : s.Sku6 == skuString);
            if (sku != null)
            {
                if (skuString.IsSku10())
                {
                    return GetPriceLabel(store, sku.ColorCode, sku.SizeCode, sku.DimensionCode);
                }
                else
                {
                    return GetPriceLabel(store, sku.ColorCode);
                }
            }
            return "";
        }

        /// <summary>
        /// Returns a sell-price range only when at least one candidate SKU is marked down;
        /// otherwise it returns an empty string.
        /// </summary>
        public string GetPriceLabel(int store, string colorCode = null, string size = null, string dimension = null)
        {
            var availableSkus = Options.Filter(store, colorCode, size, dimension).Skus;

            // An empty filter result falls back to all SKUs, so a selection that matches nothing
            // still gets a label from the whole product.
            if (availableSkus == null || availableSkus.Count == 0)
                availableSkus = Skus;

            if (availableSkus == null || availableSkus.Count == 0)
                return "";

            if (availableSkus.Any(availableSku => availableSku.BasePrice != availableSku.SellPrice))
            {
                // Example: sell prices 19.99 and 24.99 against a base of 29.99 give
                // GenerateDisplayPrice(19.99, 24.99); unmarked SKUs in the set still count toward
                // the range.
                var availableMarkdowns = availableSkus.Select(availableSku => availableSku.SellPrice);
                var maxMarkdown = availableMarkdowns.Max();
                return PriceUtil.GenerateDisplayPrice(availableMarkdowns.Min(), maxMarkdown);
            }

            return "";
        }

        public string GetOriginalPriceLabelBySku(int store, string skuString)
        {
            var sku = Skus.FirstOrDefault(s => skuString.IsSku10() ? s.Sku10 == skuString : s.Sku6 == skuString);
            if (sku != null)
            {
                if (skuString.IsSku10())
                {
                    return GetOriginalPriceLabel(store, sku.ColorCode, sku.SizeCode, sku.DimensionCode);
                }
                else
                {
                    return GetOriginalPriceLabel(store, sku.ColorCode);
                }
            }
            return "";
        }

        /// <summary>
        /// Same narrowing and fallback as GetPriceLabel, but it always ranges over base prices and
        /// uses Price for both ends when the product has no SKUs at all.
        /// </summary>
        public string GetOriginalPriceLabel(int store, string colorCode = null, string size = null, string dimension = null)
        {
            var availableSkus = Options.Filter(store, colorCode, size, dimension).Skus;

            if (availableSkus == null || availableSkus.Count == 0)
                availableSkus = Skus;

            if (availableSkus == null || availableSkus.Count == 0)
                return PriceUtil.GenerateDisplayPrice(Price, Price);

            var basePrices = availableSkus.Select(availableSku => availableSku.BasePrice);
            return PriceUtil.GenerateDisplayPrice(basePrices.Min(), basePrices.Max());
        }

        /// <summary>
        /// Uses the matching Sku10's sell price, or the product's Price when no SKU matches.
        /// </summary>
        public decimal GetPriceFromSku10(string skuString)
        {
            var sku = GetSku10(skuString);
            return (sku != null) ? sku.SellPrice : Price;
        }

        /// <summary>
        /// Each SKU decides its own stock for the store through HasInventory.
        /// </summary>
        public List<SKU> FindSkusWithInventory(int store)
        {
            return Skus.Where(sku => sku.HasInventory(store)).ToList();
        }
    }

    public class Device
    {
        public long Id { get; set; }
        string Token { get; set; }
    }
}
