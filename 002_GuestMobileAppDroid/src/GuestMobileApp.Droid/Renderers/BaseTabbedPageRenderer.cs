/*
 * Tabbed page renderer registered for every TabbedPage that restyles the native tab titles each
 * time a view becomes visible. It finds the sliding_tabs TabLayout under the changed view and
 * walks the tab views inside the layout's first child. It sets each AppCompatTextView it meets
 * there to a typeface built from the default Label font family at the Small named size, with
 * Normal style.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using GuestMobileApp.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using static Android.Support.Design.Widget.BottomNavigationView;
using ATabLayout = Android.Support.Design.Widget.TabLayout;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(TabbedPage), typeof(GuestMobileApp.Droid.Renderers.BaseTabbedPageRenderer))]
namespace GuestMobileApp.Droid.Renderers
{
    public class BaseTabbedPageRenderer : TabbedPageRenderer
    {
        public BaseTabbedPageRenderer(Context context) : base(context)
        {

        }

        protected override void DispatchDraw(Android.Graphics.Canvas canvas)
        {
            base.DispatchDraw(canvas);
        }


        protected override void OnVisibilityChanged(AView changedView, [GeneratedEnum] ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);

            // Visibility events can arrive for any view in the tree; only a visible one is
            // searched for the tab layout.
            if (changedView == null)
                return;

            if (visibility == ViewStates.Visible)
            {
                // A missing or empty TabLayout leaves the tabs unstyled.
                var tabLayout = changedView.FindViewById<ATabLayout>(Resource.Id.sliding_tabs);
                if (tabLayout != null && tabLayout.ChildCount > 0)
                {
                    // The TabLayout's first child holds one ViewGroup per tab, and each tab's
                    // title text view is one of that group's children.
                    ViewGroup slidingTabs = tabLayout.GetChildAt(0) as ViewGroup;
                    int NumChildren = slidingTabs.ChildCount;
                    // A new Label supplies only its default FontFamily, so tab titles follow
                    // whatever family labels use by default.
                    Label defaultLabel = new Label();
                    for ( int i = 0; i < NumChildren; i ++)
                    {
                        ViewGroup currentTabLayout = slidingTabs.GetChildAt(i) as ViewGroup;
                        int NumSubChildren = currentTabLayout.ChildCount;

                        for (int i2 = 0; i2 < NumSubChildren; i2++)
                        {
                            var view = currentTabLayout.GetChildAt(i2);
                            if ( view is AppCompatTextView)
                            {
                                // The size is looked up for TabItem, and the typeface is rebuilt
                                // for every text view found; the style passed to SetTypeface is
                                // always Normal.
                                double size = Device.GetNamedSize(NamedSize.Small, typeof(TabItem));
                                Font font = Font.OfSize(defaultLabel.FontFamily, size );
                                Typeface fontTypeface = font.ToTypeface();
                                ((AppCompatTextView)view).SetTypeface(fontTypeface, Android.Graphics.TypefaceStyle.Normal);
                            }
                        }
                    }
                }
            }
        }
    }
}
