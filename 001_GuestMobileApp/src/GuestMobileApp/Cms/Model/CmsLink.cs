/*
 * Link target and display text carried by a CMS banner.
 */
namespace GuestMobileApp.Cms.Model
{
    public class CmsLink
    {
        public string Uri { get; set; }
        public string Title { get; set; }
    }
}
