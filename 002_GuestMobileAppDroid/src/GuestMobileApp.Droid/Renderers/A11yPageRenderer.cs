/*
 * Page renderer registered for every ContentPage that, after each layout, resets the native
 * accessibility traversal links on the page's tab-stop views. It runs only on API 22 and later and
 * only while accessibility services are enabled. It gets the page's sorted tab stops from the
 * first visual child. It then skips layouts, non-visual elements, views that are not tab stops,
 * views marked out of the accessible tree, and renderers that expose no native tab-stop view.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Accessibility;
using GuestMobileApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ContentPage), typeof(GuestMobileApp.Droid.Renderers.A11yPageRenderer))]
namespace GuestMobileApp.Droid.Renderers
{
    public class A11yPageRenderer : PageRenderer
    {
        public A11yPageRenderer(Context context) : base(context) { }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // AccessibilityTraversalAfter and AccessibilityTraversalBefore exist from API 22
            // (LollipopMr1), so older devices return before touching them.
            if (Build.VERSION.SdkInt < BuildVersionCodes.LollipopMr1)
                return;

            var accessibilityManager = AccessibilityManager.FromContext(Context);
            if (!accessibilityManager.IsEnabled)
                return;

            SortedDictionary<int, List<ITabStopElement>> sortedTabStops = null;

            // Only the first VisualElement among the logical children is used;
            // GetSortedTabIndexesOnParentPage works from it to the page's tab stops, so one call
            // covers the page.
            foreach (Element child in Element.LogicalChildren)
            {
                if (child is VisualElement v)
                {
                    sortedTabStops = v.GetSortedTabIndexesOnParentPage(out int count);
                    break;
                }
            }

            if (sortedTabStops == null)
                return;

            // SortedDictionary yields keys in ascending tab-index order, and elements that share
            // an index sit together in one list.
            foreach (var tabIndex in sortedTabStops?.Keys)
            {
                var tabStopForThisIndex = sortedTabStops[tabIndex];

                foreach (var tabStopElement in tabStopForThisIndex)
                {
                    if (tabStopElement is Layout)
                        continue;

                    if (!(tabStopElement is VisualElement tabVisualElement))
                        continue;

                    if (tabVisualElement.IsTabStop)
                    {
                        // An unset (null) IsInAccessibleTree counts as in the tree; only an
                        // explicit false skips the element.
                        if (AutomationProperties.GetIsInAccessibleTree(tabVisualElement) != false)
                        {
                            if (tabVisualElement.GetRenderer().View is ITabStop androidTabStop)
                            {
                                var nativeView = androidTabStop.TabStop;
                                if (nativeView != null)
                                {
                                    // Both traversal ids are written as 0 on every layout pass, so
                                    // any ids set on this native view elsewhere are replaced each
                                    // time the page lays out.
                                    nativeView.AccessibilityTraversalAfter = 0;
                                    nativeView.AccessibilityTraversalBefore = 0;
                                }                                
                            }
                        }
                    }
                }
            }
        }
    }
}
