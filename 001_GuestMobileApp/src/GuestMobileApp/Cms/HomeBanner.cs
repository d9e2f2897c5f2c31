/*
 * Describes the home screen banner as read from CMS JSON. Each property maps one JSON field, and a
 * single-value converter unwraps it. A static instance supplies a locally cached image and fixed
 * button styles.
 */
using Newtonsoft.Json;

namespace GuestMobileApp.Cms
{
	public class HomeBanner
	{
		/// <summary>
		/// This is one shared instance built in code with a 1177 by 600 cached image. Changing its
		/// properties changes them for every reader of Default.
		/// </summary>
		public static readonly HomeBanner Default = new HomeBanner
		{
			BannerImage = new CmsImage
			{
				CachedImage = "home_banner",
				Width = 1177,
				Height = 600
			},
			ButtonStyle = ButtonStyle.WhiteTransparent,
			ButtonContainerStyle = ButtonContainerStyle.BlackSemitransparent
		};

		[CmsImageDefault("home_banner")]
		[JsonProperty("field_banner")]
		[JsonConverter(typeof(CmsSingleValueConverter))]
		public CmsImage BannerImage { get; set; }

		[JsonProperty("field_button_style")]
		[JsonConverter(typeof(CmsSingleValueConverter))]
		public ButtonStyle ButtonStyle { get; set; }

		[JsonProperty("field_button_container_style")]
		[JsonConverter(typeof(CmsSingleValueConverter))]
		public ButtonContainerStyle ButtonContainerStyle { get; set; }
	}
}
