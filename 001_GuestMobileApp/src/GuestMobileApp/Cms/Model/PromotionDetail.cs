/*
 * One promotion returned by PromotionService, with its title, URL and a page of its products.
 */
namespace GuestMobileApp.Cms.Model
{
	public class PromotionDetail
	{
		public Promotion Promotion
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public GuestMobileApp.Model.ProductPage<GuestMobileApp.Model.ProductSummary> Products
		{
			get;
			set;
		}
	}
}
