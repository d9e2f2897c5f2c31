/*
 * Label renderer registered for every Label that, once the element changes, loads a typeface from
 * app assets based on FontFamily and FontAttributes; AccessibleLabelRenderer builds on it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using GuestMobileApp.Droid.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.FastRenderers;
using LabelRenderer = Xamarin.Forms.Platform.Android.FastRenderers.LabelRenderer;

[assembly: ExportRenderer(typeof(Label), typeof(GuestMobileApp.Droid.Renderers.BaseLabelRenderer))]
namespace GuestMobileApp.Droid.Renderers
{
    public class BaseLabelRenderer : LabelRenderer
    {
        public BaseLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            var customLabel = this.Element;
            if (this.Control == null || customLabel == null)
                return;


            // Only the text before the first dash is used, so "Name-Regular" gives "Name", and a
            // null FontFamily keeps the base typeface. Later font changes are not reapplied here.
            string[] fontParts = customLabel.FontFamily?.Split(new char[] { '-' });
            if (fontParts?.Length > 0)
            {
                this.Control.Typeface = Typeface.CreateFromAsset(this.Context.Assets, FontUtil.GenerateFontName(fontParts[0], customLabel.FontAttributes));
            }
        }
    }
}
