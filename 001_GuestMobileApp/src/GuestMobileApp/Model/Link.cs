/*
 * Target of one entry in a resource's _links map, with a flag read alongside it from JSON.
 */
namespace GuestMobileApp.Model
{
    public class Link
    {
        public string Href { get; set; }
        public bool Templated { get; set; }

        public Link()
        {
        }

        public Link(string href, bool templated)
        {
            Href = href;
            Templated = templated;
        }
    }
}
