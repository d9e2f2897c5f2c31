/*
 * Switches a Label between a value style and a placeholder style each time its Text changes,
 * reading both styles from the application resources. The handler is wired on attach and removed
 * on detach.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductDetail
{
    public class SizeChangeBehavior : Behavior<Label>
    {
        protected override void OnAttachedTo(Label bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDetachingFrom(Label bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var label = sender as Label;
            if (label == null)
                return;

            // Setting Style below raises PropertyChanged for Style rather than Text, so this
            // filter also keeps the handler from re-entering itself.
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                // Text that is null or has no colon gets the placeholder style.
                if ((label.Text != null) && label.Text.Contains(":"))
                {
                    label.Style = (Style)(Application.Current.Resources["label_size_entry_value"]);
                }
                else
                {
                    label.Style = (Style)(Application.Current.Resources["label_size_entry_placeholder"]);
                }
            }
        }
    }
}
