/*
 * Renderer for ScrollFixListView that, once the native list exists, turns off its fast scrolling
 * and, on API 21 and later, its nested scrolling.
 */
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using ListViewRenderer = Xamarin.Forms.Platform.Android.ListViewRenderer;
using ListView = Xamarin.Forms.ListView;
using Xamarin.Forms;
using Java.Lang.Reflect;

[assembly: ExportRenderer(typeof(GuestMobileApp.Views.Components.ScrollFixListView), typeof(GuestMobileApp.Droid.Renderers.ScrollFixListViewRenderer))]
namespace GuestMobileApp.Droid.Renderers
{
    /// <summary>
    /// contains a fix for the jump when scrolling issue with listviews and scrollview on an android device
    /// </summary>
    public class ScrollFixListViewRenderer : ListViewRenderer
    {
        public ScrollFixListViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // Control is null when the base created no native list, and nothing is changed then.
            if (Control == null) return;

            Control.FastScrollEnabled = false;
            // NestedScrollingEnabled was added in API 21, hence the check; with it off, the list
            // does not pass scroll deltas to an enclosing nested-scrolling parent.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                Control.NestedScrollingEnabled = false;
        }
    }
}
