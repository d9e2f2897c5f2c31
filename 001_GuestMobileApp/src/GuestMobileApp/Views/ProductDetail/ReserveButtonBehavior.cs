/*
 * Sets a ButtonWithActivityIndicator's ButtonStyle from the application resources each time its
 * IsEnabled or Text property changes. The style key depends only on the button text, so enabling
 * or disabling the button re-applies the style for the current text. The handler is subscribed on
 * attach and removed on detach.
 */
using System.ComponentModel;
using GuestMobileApp.Views.Components;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductDetail
{
    public class ReserveButtonBehavior : Behavior<ButtonWithActivityIndicator>
    {
        protected override void OnAttachedTo(ButtonWithActivityIndicator bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDetachingFrom(ButtonWithActivityIndicator bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.PropertyChanged -= OnPropertyChanged;
            
        }

        public void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if(sender is ButtonWithActivityIndicator button)
            {
                // The match is exact and case-sensitive: Text "Reserved" gives
                // btn_reserve_primary, while "reserved" or null gives btn_reserve_secondary.
                var style = button.Text == "Reserved" ? "btn_reserve_primary" : "btn_reserve_secondary";

                if (args.PropertyName == "IsEnabled")
                {
                    button.ButtonStyle = (Style)Application.Current.Resources[style];
                }

                if(args.PropertyName == "Text")
                {
                    button.ButtonStyle = (Style)Application.Current.Resources[style];
                }
                
            }
        }
    }
}
