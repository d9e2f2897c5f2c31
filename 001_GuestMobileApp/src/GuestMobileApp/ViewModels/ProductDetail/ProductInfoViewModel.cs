/*
 * Wraps one product for an info page. It exposes flags for which text sections have content, plus
 * formatted origin and item-number lines. Its commands close the modal page or open the product's
 * web address in a browser service taken from the container.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Util;
using System;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.ProductDetail
{
    public class ProductInfoViewModel
    {
        Product product;
        INavigation navigation;

        public ProductInfoViewModel(Product product, INavigation navigation)
        {
            this.product = product;
            this.navigation = navigation;

            BackCommand = new Command(Back);
            ViewOnIxdeliaDotComCommand = new Command(ViewOnIxdeliaDotCom);
        }

        public Product Product { get { return product; } }
        public Command BackCommand { get; set; }
        public Command ViewOnIxdeliaDotComCommand { get; set; }

        /// <summary>
        /// Text that is null, empty or only whitespace counts as absent.
        /// </summary>
        public bool HasLongDescription { get { return !String.IsNullOrWhiteSpace(product.LongDescription); } }
        public bool HasCareInstructions { get { return !String.IsNullOrWhiteSpace(product.CareInstructions); } }
        public bool HasCountryOfOrigin { get { return !String.IsNullOrWhiteSpace(product.CountryOfOrigin); } }
        /// <summary>
        /// Only the exact string "United States" gives the USA line. Any other value, including
        /// null, gives "Imported".
        /// </summary>
        public string CountryOfOrigin { get { return product.CountryOfOrigin == "United States" ? "• Made in the USA" : "• Imported"; } }
        public string ItemNumber { get { return $"Item # {product.Id}"; } }

        private void Back()
        {
            // Does nothing when no navigation was passed.
            navigation?.PopModalAsync();
        }

        private void ViewOnIxdeliaDotCom()
        {
            // The browser service is resolved on each tap rather than held in a field.
            var browserUtil = Context.Resolve<IBrowserUtil>();
            browserUtil.OpenUri(new Uri(product.GetIxdeliaDotComUrl()));
        }
    }
}
