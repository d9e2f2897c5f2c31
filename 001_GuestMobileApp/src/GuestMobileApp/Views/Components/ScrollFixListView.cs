using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    /// <summary>
    /// A list view whose platform renderer keeps pull-to-refresh from fighting the list's own scrolling.
    /// </summary>
    public class ScrollFixListView : ListView
    {
        public ScrollFixListView()
        {
        }

        public ScrollFixListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }
    }
}
