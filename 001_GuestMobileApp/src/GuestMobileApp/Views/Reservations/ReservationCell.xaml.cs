/*
 * Reservation list cell that exposes a command property for a containing view to bind, and rebinds
 * its image each time its binding context changes. The image source is cleared first, then bound
 * to the model's Image only when the new context is a ReservationCellModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GuestMobileApp.Model;
using GuestMobileApp.ViewModels.Reservations;
using GuestMobileApp.Views.Converters;

namespace GuestMobileApp.Views.Reservations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservationCell : ViewCell
    {

        /// <summary>
        /// Null default with one-way binding: the cell only reads this command, which takes a
        /// Reservation argument.
        /// </summary>
        public static readonly BindableProperty ViewProductCommandProperty =
            BindableProperty.Create(
                nameof(ViewProductCommand),
                typeof(Command<Reservation>),
                typeof(ReservationCell),
                null,
                BindingMode.OneWay,
                null,
                null,
                null,
                null,
                null);

        public Command<Reservation> ViewProductCommand
        {
            get => (Command<Reservation>)GetValue(ViewProductCommandProperty);
            set => SetValue(ViewProductCommandProperty, value);
        }

        public ReservationCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Image Clean Up
            this.reservationImage.Source = null;

            // Bind data to view :)
            if (BindingContext is ReservationCellModel model)
            {
                // When the new context is any other type, the source stays null from the clearing
                // step above.
                this.reservationImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding
                {
                    Source = model,
                    Path = nameof(ReservationCellModel.Image)
                });
            }

        }
    }
}
