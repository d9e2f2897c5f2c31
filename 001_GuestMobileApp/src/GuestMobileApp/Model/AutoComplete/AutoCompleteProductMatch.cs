/*
 * Holds one product suggestion for an autocomplete query and derives the text shown for it.
 * MatchLabel picks a SKU label or an item-number label, and the two price properties turn the
 * nullable price range fields into display strings through PriceUtil. Equals and GetHashCode give
 * the type value equality over every stored property, so two matches with the same data count as
 * the same suggestion in hashed collections or comparisons.
 */
using System;
using System.Collections.Generic;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Util;

namespace GuestMobileApp.Model.AutoComplete
{
    public class AutoCompleteProductMatch
    {
        public string Id { get; set; }
        public string Sku6 { get; set; }
        public string Name { get; set; }
        public string Sku10 { get; set; }
        public string SearchTerm { get; set; }
        public decimal? MinPrice { get; set; }
        public decimal? MaxPrice { get; set; }
        public decimal? MinBasePrice { get; set; }
        public decimal? MaxBasePrice { get; set; }
        public bool EventPricing { get; set; }
        public bool OnSale { get; set; }
        public bool AvailableInStore { get; set; }
        public ViewPath DefaultView { get; set; }

        /// <summary>
        /// Uses an exact, case-sensitive comparison against both SKU forms; for example SearchTerm
        /// "123456" equal to Sku6 gives "Sku 123456", while a name search such as "boots" falls
        /// back to "Item # " plus Id.
        /// </summary>
        public string MatchLabel
        {
            get
            {
                if (SearchTerm != null && (SearchTerm.Equals(Sku6) || SearchTerm.Equals(Sku10)))
                {
                    return "Sku " + SearchTerm;
                }

                return "Item # " + Id;
            }
        }

        /// <summary>
        /// All four prices must be present, but only the base range is formatted; when any price is
        /// missing the result is an empty string rather than null.
        /// </summary>
        public string OriginalPriceForLabel
        {
            get
            {
                if (MinPrice != null && MaxPrice != null && MinBasePrice != null && MaxBasePrice != null)
                {
                    return PriceUtil.GenerateDisplayPrice((decimal)MinBasePrice, (decimal)MaxBasePrice);
                }

                return "";
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when the item is not on sale or any of the four
        /// prices is missing; when shown it formats the current MinPrice to MaxPrice range.
        /// </summary>
        public string SalePriceForLabel
        {
            get
            {
                if (OnSale)
                {
                    if (MinPrice != null && MaxPrice != null && MinBasePrice != null && MaxBasePrice != null)
                    {
                        return PriceUtil.GenerateDisplayPrice((decimal)MinPrice, (decimal)MaxPrice);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Compares all thirteen stored properties; the derived label properties are left out
        /// because they follow from these.
        /// </summary>
        public override bool Equals(object obj)
        {
            var match = obj as AutoCompleteProductMatch;
            return match != null &&
                   Id == match.Id &&
                   Sku6 == match.Sku6 &&
                   Name == match.Name &&
                   Sku10 == match.Sku10 &&
                   SearchTerm == match.SearchTerm &&
                   MinPrice == match.MinPrice &&
                   MaxPrice == match.MaxPrice &&
                   MinBasePrice == match.MinBasePrice &&
                   MaxBasePrice == match.MaxBasePrice &&
                   EventPricing == match.EventPricing &&
                   OnSale == match.OnSale &&
                   AvailableInStore == match.AvailableInStore &&
                   EqualityComparer<ViewPath>.Default.Equals(DefaultView, match.DefaultView);
        }

        /// <summary>
        /// Combines each property's hash by multiply-and-add in the same order Equals compares
        /// them, so any two objects Equals treats as equal produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1629445615;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Sku6);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Sku10);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SearchTerm);
            hashCode = hashCode * -1521134295 + EqualityComparer<decimal?>.Default.GetHashCode(MinPrice);
            hashCode = hashCode * -1521134295 + EqualityComparer<decimal?>.Default.GetHashCode(MaxPrice);
            hashCode = hashCode * -1521134295 + EqualityComparer<decimal?>.Default.GetHashCode(MinBasePrice);
            hashCode = hashCode * -1521134295 + EqualityComparer<decimal?>.Default.GetHashCode(MaxBasePrice);
            hashCode = hashCode * -1521134295 + EventPricing.GetHashCode();
            hashCode = hashCode * -1521134295 + OnSale.GetHashCode();
            hashCode = hashCode * -1521134295 + AvailableInStore.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<ViewPath>.Default.GetHashCode(DefaultView);
            return hashCode;
        }
    }
}
