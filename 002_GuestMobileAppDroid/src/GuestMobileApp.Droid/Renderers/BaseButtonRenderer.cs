/*
 * Button renderer registered for every Button that loads a custom typeface from assets and, on one
 * manufacturer's devices, replaces the native background. When the element changes, it applies the
 * font built from the first dash-separated part of FontFamily plus FontAttributes. On element
 * change and on every property change, it paints a flat rounded background for borderless buttons
 * when the device manufacturer matches.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using GuestMobileApp.Droid.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Button), typeof(GuestMobileApp.Droid.Renderers.BaseButtonRenderer))]
namespace GuestMobileApp.Droid.Renderers
{
    public class BaseButtonRenderer : ButtonRenderer
    {
        public BaseButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            var customButton = this.Element;
            if (this.Control == null || customButton == null)
                return;

            OverrideSelectionBackgroundOnSamsung();

            // For a FontFamily of "Name-Bold", fontParts[0] is "Name", and
            // FontUtil.GenerateFontName combines it with FontAttributes into an asset name. A null
            // FontFamily skips this and keeps the default typeface.
            string[] fontParts = customButton.FontFamily?.Split(new char[] { '-' });
            if (fontParts?.Length > 0)
            {
                this.Control.Typeface = Typeface.CreateFromAsset(this.Context.Assets, FontUtil.GenerateFontName(fontParts[0], customButton.FontAttributes));
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Runs on every property change, so a new BackgroundColor or CornerRadius is
            // repainted, and it overrides whatever background the base applied for that change.
            OverrideSelectionBackgroundOnSamsung();
        }

        private void OverrideSelectionBackgroundOnSamsung()
        {
            // The manufacturer string is compared without regard to case.
            bool isSamsung = DeviceInfo.Manufacturer.Equals("samsung", StringComparison.CurrentCultureIgnoreCase);
            if (isSamsung)
            {
                var customButton = this.Element;
                if (this.Control == null || customButton == null)
                    return;

                // Only borderless buttons are repainted; buttons with a border keep the base
                // renderer's drawable.
                if (customButton.BorderWidth <= 0d)
                {
                    var backgroundDrawable = new PaintDrawable(customButton.BackgroundColor.ToAndroid());
                    // CornerRadius is in device-independent units and is multiplied by density to
                    // get pixels, so 8 at density 2.625 becomes 21 px.
                    backgroundDrawable.SetCornerRadius((float)(customButton.CornerRadius * DeviceDisplay.MainDisplayInfo.Density));
                    this.Control.SetBackground(backgroundDrawable);
                }
            }
        }
    }
}
