/*
 * Subscribes a private handler to a Label's PropertyChanged event while this behavior is attached,
 * and removes it when detached.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Reservations
{
    public class StatusAlertLabelBehavior : Behavior<Label>
    {

        protected override void OnAttachedTo(Label bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.PropertyChanged += OnPropertyChanged;
        }
        protected override void OnDetachingFrom(Label bindable)
        {
            base.OnDetachingFrom(bindable);

            // Unsubscribing stops the label from still calling this behavior after it has been
            // detached.
            bindable.PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {

        }
    }
}
