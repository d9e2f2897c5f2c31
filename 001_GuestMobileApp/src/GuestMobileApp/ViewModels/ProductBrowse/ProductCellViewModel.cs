/*
 * Backs one product tile in a browse grid: it extends the favorite-button view model in its small
 * style, holds the product summary, builds spoken accessibility text from it and picks the tile
 * image through the image service. The constructor that takes a summary selects the front view at
 * once. The parameterless one leaves the summary null, so both accessibility strings are empty and
 * no image is set until a summary and a SetViewPath call are supplied.
 */
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.ViewModels.Favorites;
using GuestMobileApp.Util;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using GuestMobileApp.LocalSettings;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
	/// <summary>
	/// A Product viewmodel that does not keep track of favorites.
	/// </summary>
	public class ProductCellViewModel : FavoriteButtonViewModel
	{
		string displayImage;
		readonly ImageService imageService = Context.Resolve<ImageService>();
		/// <summary>
		/// On iOS the favorite status is spoken inside this label, while other platforms get an
		/// empty slot there; with a summary present the text ends with ", button".
		/// </summary>
		public string ImageAccessibility
		{
			get
			{
				return (ProductSummary != null) ? ProductSummary.ColorCountLabel + ", "     +
					   (ProductSummary.HasSpecialOffer ? "Special Offer, " : "") + " " +
					ProductSummary.Name + ", " +
					(Device.RuntimePlatform.Equals("iOS") ? FavoriteCurrentStatus : "") + ", button" : "";
			}
		}		

		/// <summary>
		/// Uses the same pieces as ImageAccessibility plus the spoken price, and has no button
		/// suffix.
		/// </summary>
		public string FullAccessibility
		{
			get
			{
				return (ProductSummary != null) ? ProductSummary.ColorCountLabel + ", " +
					(ProductSummary.HasSpecialOffer ? "Special Offer, " : "") + " " +
					ProductSummary.Name + ", " +
					ProductSummary.AccessiblePriceLabel + ", " +
					(Device.RuntimePlatform.Equals("iOS") ? FavoriteCurrentStatus : "") : "";
			}
		}

		public string DisplayImage
		{
			get { return displayImage; }
			set { SetProperty(ref displayImage, value); }
		}

		public bool IsPlaceholder { get; set; }
		public bool IsEmpty { get; set; }
		public bool Failed { get; set; }

		public bool HasResult
		{
			get { return !IsPlaceholder && !IsEmpty && !Failed; }
		}

		public ProductSummary ProductSummary { get; set; }      

		public ProductCellViewModel(ProductSummary productSummary)
			: base(productSummary, FavoriteButtonViewModel.Style.Small)
		{
			ProductSummary = productSummary;
			if (ProductSummary != null)
			{
				SetViewPath(ViewType.Front);
			}
		}

		public ProductCellViewModel() : base(FavoriteButtonViewModel.Style.Small)
        {
		}

		public void SetViewPath(ViewType viewType)
		{
			var desiredView = "";

            if (viewType == ViewType.Front)
			{
				desiredView = "FRONT";
			}
            else if (viewType == ViewType.Back)
            {
				desiredView = "BACK";
            }
            else if (viewType == ViewType.Pocket)
            {
				desiredView = "BACK_POCKET";
            }

            if (ProductSummary?.ViewPaths != null && ProductSummary.ViewPaths.ContainsKey(desiredView))
            { 
				var viewPath = ProductSummary.ViewPaths[desiredView];
				// The requested width is half the screen less a 4-dip gutter, so a 360-dip screen
				// asks for 178. When no view-path entry matches, DisplayImage keeps its previous
				// value.
				DisplayImage = imageService.ImageUri(viewPath.Path, viewPath.Height, (DeviceScreenUtil.ScreenWidthDip - 4) / 2, 0.8f);
			}
		}
	}    
}
