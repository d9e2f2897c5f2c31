/*
 * Page for viewing or editing a reservation's guest note: each constructor builds the XAML, logs
 * the screen to analytics and binds a view model that also receives the page itself.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Reservations;
using GuestMobileApp.Views.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Reservations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservationNotePage : ContentPage
    {
        /// <summary>
        /// Used when a note already exists, so the view model starts from it.
        /// </summary>
        public ReservationNotePage(string reservationId, string guestNote)
        {
            InitializeComponent();
            AnalyticsConnect.LogAppScreen(this, null);
            BindingContext = new ReservationNotePageViewModel(reservationId, guestNote, this);
        }

        public ReservationNotePage(string reservationId)
        {
            InitializeComponent();
            BindingContext = new ReservationNotePageViewModel(reservationId, this);
            AnalyticsConnect.LogAppScreen(this, null);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs after every size allocation, so the close button keeps matching the save
            // button's laid-out height.
            CloseButton.HeightRequest = SaveButton.Height;
        }
    }
}
