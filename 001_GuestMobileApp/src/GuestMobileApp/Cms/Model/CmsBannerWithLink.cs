/*
 * Banner that also carries a link read from the field_link array. The local constructor sets only
 * the link's Uri and leaves its Title null.
 */
using Newtonsoft.Json;

namespace GuestMobileApp.Cms.Model
{
    public class CmsBannerWithLink : GenericBanner
    {
        [JsonProperty("field_link"), JsonConverter(typeof(CmsSingleValueConverter))]
        public CmsLink Link { get; set; }

        public CmsBannerWithLink() { }

        public CmsBannerWithLink(string url, string title, string alt, string source, int width, int height) : base(title, alt, source, width, height)
        {
            Link = new CmsLink() { Uri = url };
        }
    }
}
