/*
 * Navigation page renderer registered for every NavigationPage that, after each layout, sets
 * typefaces on the toolbar's text views and on the item views inside its action menu. Both come
 * from generateTypeface, which builds a font from the default Label family at the Medium named
 * size for the given view type.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Android.Graphics;
using GuestMobileApp.Droid.Util;
using Android.Support.V7.View.Menu;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(GuestMobileApp.Droid.Renderers.NavigationBarRenderer))]
namespace GuestMobileApp.Droid.Renderers
{
    public class NavigationBarRenderer : NavigationPageRenderer
    {
        public NavigationBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // The toolbar is found by the action_bar id on each layout and then used without a
            // null check, so that id must resolve within this renderer's view tree.
            var toolbar = base.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.action_bar);
            // Only direct children are checked: text views get the typeface, and action menu views
            // are searched one level deeper for their item views.
            for ( int i = 0; i < toolbar.ChildCount; i ++)
            {
                
                var view = toolbar.GetChildAt(i);
                if (view is AppCompatTextView)
                {
                    AppCompatTextView textView = view as AppCompatTextView;
                    textView.SetTypeface(generateTypeface(typeof(AppCompatTextView)), TypefaceStyle.Normal);
                }
                else if ( view is Android.Support.V7.Widget.ActionMenuView)
                {
                    Android.Support.V7.Widget.ActionMenuView actionMenuView = view as Android.Support.V7.Widget.ActionMenuView;
                    for (int i2 = 0; i2 < actionMenuView.ChildCount; i2++)
                    {
                        var childView = actionMenuView.GetChildAt(i2);
                        if ( childView is ActionMenuItemView)
                        {
                            ActionMenuItemView actionMenuItemView = childView as ActionMenuItemView;
                            actionMenuItemView.SetTypeface(generateTypeface(typeof(ActionMenuItemView)), TypefaceStyle.Normal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new Label is built on each call only to read its default FontFamily; the type argument
        /// chooses which Medium named size applies.
        /// </summary>
        private Android.Graphics.Typeface generateTypeface(System.Type type)
        {

            double size = Device.GetNamedSize(NamedSize.Medium, type);
            Label defaultLabel = new Label();
            Xamarin.Forms.Font font = Xamarin.Forms.Font.OfSize(defaultLabel.FontFamily, size);
            return font.ToTypeface();
        }

    }
}
