/*
 * CMS banner model whose title and image are unwrapped from single-element arrays by
 * CmsSingleValueConverter. The constructor builds a banner locally from plain values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GuestMobileApp.Cms
{
    public class GenericBanner
    {
        [JsonProperty("title"), JsonConverter(typeof(CmsSingleValueConverter))]
        public string Title { get; set; }

        [JsonProperty("field_banner"), JsonConverter(typeof(CmsSingleValueConverter))]
        public CmsImage BannerImage { get; set; }

        public GenericBanner() { }

        public GenericBanner(string title, string alt, string source, int width, int height)
        {
            Title = title;
            BannerImage = new CmsImage(alt, source, width, height);
        }

        public override string ToString()
        {
            // Serialising uses the same converter, so each of these fields appears wrapped in a
            // one-element array.
            return JsonConvert.SerializeObject(this);
        }
    }
}
