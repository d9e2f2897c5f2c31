/*
 * Holds an image's CMS metadata plus CachedImage, the local source the UI shows, which CmsService
 * fills in from its image cache.
 */
namespace GuestMobileApp.Cms
{
    public class CmsImage
    {
        public CmsImage() { }

        public CmsImage(string alt, string source, int width, int height)
        {
            Alt = alt;
            // An image built here has no Url, so CmsService keeps this source and does not
            // download anything.
            CachedImage = source;
            Width = width;
            Height = height;
        }

        public string Alt { get; set; }

        public string Title { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Uses double division, so 400 wide by 200 high gives 0.5 here and 2.0 below, and a zero
        /// divisor gives infinity or NaN rather than an exception.
        /// </summary>
        public double HeightToWidthAspect => (double)Height / Width;

        public double WidthToHeightAspect => (double)Width / Height;

        public string CachedImage { get; set; }
    }
}
