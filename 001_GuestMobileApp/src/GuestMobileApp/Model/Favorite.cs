/*
 * Represents a favorite saved for a store, identified by product id and SKU codes; the
 * constructors accept a full product, a product summary, or raw ids.
 */
using Newtonsoft.Json;
using System.Linq;
using Xamarin.Forms;

namespace GuestMobileApp.Model
{
	public class Favorite : ResourceSupport
	{
		public Favorite() { }

		public Favorite(int store, Product product, string colorCode, string sku10 = null)
		{
			Store = store;
			ProductId = product.Id;
			// Takes the Sku6 of the first SKU with that color; a null colorCode leaves the list
			// unfiltered, and when no SKU matches, FirstOrDefault yields null and reading Sku6
			// throws.
			Sku6 = product.Options.FilterByColorCode(colorCode).Skus.FirstOrDefault().Sku6;
			Sku10 = sku10;
		}

		public Favorite(int store, ProductSummary productSummary)
		{
			Store = store;
			ProductId = productSummary.Id;
			Sku6 = productSummary.Sku6;
		}

		public Favorite(int store, string productId, string sku6, string sku10 = null)
		{
			Store = store;
			ProductId = productId;
			Sku6 = sku6;
			Sku10 = sku10;
		}

		public int Id { set; get; }

		public string ProductId { set; get; }

		public string Sku6 { set; get; }

		public string Sku10 { set; get; }

		public int Store { set; get; }
	}
}
