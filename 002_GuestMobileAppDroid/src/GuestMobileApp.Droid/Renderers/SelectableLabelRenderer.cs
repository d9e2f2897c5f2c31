/*
 * Renderer for SelectableLabel that shows a native TextView with selectable text. It copies the
 * text, vertical centering, an asset font, a size and a color from the element once, when the
 * element changes; later property changes are not mirrored.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using GuestMobileApp.Views.Components;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GuestMobileApp.Views.Components.SelectableLabel), typeof(GuestMobileApp.Droid.Renderers.SelectableLabelRenderer))]
namespace GuestMobileApp.Droid.Renderers
{
    public class SelectableLabelRenderer : ViewRenderer<SelectableLabel, TextView>
    {
        public SelectableLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SelectableLabel> e)
        {
            // A new TextView is set before base.OnElementChanged runs, so Control already exists
            // when the base handles the element.
            SetNativeControl(new TextView(Context));
            base.OnElementChanged(e);

            // A null new element or null Text leaves the TextView with its defaults.
            if (Control == null || e.NewElement?.Text == null)
                return;
            
            Control.Text = e.NewElement.Text;
            Control.Gravity = Android.Views.GravityFlags.CenterVertical;
            // Font names a .ttf file in assets, so "MyFont" loads "MyFont.ttf".
            Control.Typeface = Typeface.CreateFromAsset(Context.Assets, e.NewElement.Font + ".ttf");
            // TextSize is taken as scaled pixels and the element's Size is reduced by 3, so 17
            // becomes 14 sp.
            Control.TextSize = (float)(e.NewElement.Size - 3);
            
            // A non-empty ColorFromHex wins over Color. When it is empty, Color is used, except
            // that Tomato maps to a fixed hex color. A null ColorFromHex fails both equality tests
            // and reaches the last branch.
            if (e.NewElement.Color == Xamarin.Forms.Color.Tomato && e.NewElement.ColorFromHex == "")
                Control.SetTextColor(Xamarin.Forms.Color.FromHex("#757575").ToAndroid());
            else if (e.NewElement.ColorFromHex == "")
                Control.SetTextColor(e.NewElement.Color.ToAndroid());
            else
                Control.SetTextColor(Xamarin.Forms.Color.FromHex(e.NewElement.ColorFromHex).ToAndroid());
            Control.SetTextIsSelectable(true);
        }
    }
}
