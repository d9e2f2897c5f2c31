/*
 * Styles a view bound to an Option by picking one of four resource styles from the option's
 * Selected and Enabled flags. The behavior hooks the view's BindingContextChanged event on attach
 * and unhooks it on detach. The style is chosen only when that event fires, so changing the flags
 * on an Option that is already bound does not restyle the view here.
 */
using System;
using Xamarin.Forms;
using GuestMobileApp.Model;
using GuestMobileApp.ViewModels;

namespace GuestMobileApp.Views.ProductDetail
{
    public class ProductOptionBehavior : Behavior<View>
    {
        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.BindingContextChanged += OnElementBindingContextChanged;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            var label = sender as View;
            if (label == null)
                return;

            // A binding context that is not an Option leaves the view's current style untouched.
            var option = label.BindingContext as Option;
            if (option == null)
                return;

            // Each pair of flags maps to one resource key; for example, Selected false and Enabled
            // true resolves to label_option_unselected_enabled.
            if (option.Selected && option.Enabled)
            {
                label.Style = (Style)Application.Current.Resources["label_option_selected_enabled"];
            }
            else if (!option.Selected && option.Enabled)
            {
                label.Style = (Style)Application.Current.Resources["label_option_unselected_enabled"];
            }
            else if (option.Selected && !option.Enabled)
            {
                label.Style = (Style)Application.Current.Resources["label_option_selected_disabled"];
            }
            else // (!option.Selected && !option.Enabled)
            {
                label.Style = (Style)Application.Current.Resources["label_option_unselected_disabled"];
            }
        }

        protected override void OnDetachingFrom(View bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
        }
    }
}
