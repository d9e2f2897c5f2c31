/*
 * Shows a Xamarin.Forms reservations page bound to a ReservationViewModel that receives the page
 * itself. Each appearance logs a screen view, and a set PlacedReservation flag adds one
 * confirmation-screen log before being cleared. DisplayReservations passes a non-null status to
 * the view model's filter refresh.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Reservations;
using System;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Reservations
{
    public partial class ReservationsPage : ContentPage
    {
        /// <summary>
        /// Static, so one flag is shared by every instance of this page.
        /// </summary>
        public static bool PlacedReservation;

        public ReservationsPage()
        {
            InitializeComponent();
            BindingContext = new ReservationViewModel(this);
        }

        /// <summary>
        /// Clears the selection as soon as it changes, so no row stays selected.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
            if (PlacedReservation)
            {
                AnalyticsConnect.LogAppScreen(this, "ReservationsConfirmationPage");
                PlacedReservation = false;
            }
        }

        public void DisplayReservations(string status)
        {
            // Exact type match, so a subclass of ReservationViewModel would not pass; a null
            // status is ignored.
            if (BindingContext.GetType().Equals(typeof(ReservationViewModel)))
            {
                ReservationViewModel viewModel = BindingContext as ReservationViewModel;
                if (status != null)
                {
                    viewModel.UpdateStatusFilterAndRefresh(status);
                }
            }
        }
    }
}
