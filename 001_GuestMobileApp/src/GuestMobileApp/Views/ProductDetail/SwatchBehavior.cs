/*
 * Marks a Frame bound to a ColorSwatch as selected by painting its background black, or white when
 * it is not selected. The color updates only when the frame's binding context changes.
 */
using System;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductDetail
{
    public class SwatchBehavior : Behavior<Frame>
    {
        protected override void OnAttachedTo(Frame bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.BindingContextChanged += OnElementBindingContextChanged;
        }

        protected override void OnDetachingFrom(Frame bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            // The null-conditional stops a sender that is not a Frame from throwing here. Such a
            // sender, or a context that is not a ColorSwatch, leaves the background as it is.
            var swatch = (frame?.BindingContext as Model.ColorSwatch);

            if (frame == null ||swatch == null)
                return;

            frame.BackgroundColor = (swatch.Selected ? Color.Black : Color.White);
        }
    }
}
