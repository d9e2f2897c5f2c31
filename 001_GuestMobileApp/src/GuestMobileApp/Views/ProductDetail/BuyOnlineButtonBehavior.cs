/*
 * Keeps a Xamarin.Forms Button's text and border colors in step with its IsEnabled property: black
 * when enabled, #cccccc when disabled. The handler is hooked to PropertyChanged on attach and
 * unhooked on detach, so colors change only when IsEnabled changes, not when the behavior
 * attaches.
 */
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductDetail
{
    public class BuyOnlineButtonBehavior : Behavior<Xamarin.Forms.Button>
    {
        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The property name is compared as a string, so only IsEnabled changes on a Button
            // sender are handled.
            if(sender is Xamarin.Forms.Button button && args.PropertyName == "IsEnabled")
            {
                if (button.IsEnabled)
                {
                    button.TextColor = Xamarin.Forms.Color.Black;
                    button.BorderColor = Xamarin.Forms.Color.Black;
                }
                else
                {
                    button.TextColor = Xamarin.Forms.Color.FromHex("#cccccc");
                    button.BorderColor = Xamarin.Forms.Color.FromHex("#cccccc");
                }
            }
        }
    }
}
