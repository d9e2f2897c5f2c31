/*
 * Drives the modal page for editing a reservation's guest note. One constructor loads the note
 * from the server in the background; the other takes the note it is given and fetches nothing.
 * Saving patches the "note" field; on success it broadcasts a reservation refresh and closes the
 * popups, and on failure it shows the first validation error or a generic connection message.
 * IsBusy gates SaveCommand so a save cannot be started twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.Api;

namespace GuestMobileApp.ViewModels.Reservations
{
    class ReservationNotePageViewModel : BaseViewModel
    {
        private int reservationId;
        private bool isBusy = false;
        /// <summary>
        /// Tracks the initial fetch separately from IsBusy, so loading does not disable Save.
        /// </summary>
        private bool populating = false;
        private readonly Page Page;

        public Command CloseCommand { get; private set; }
        public Command SaveCommand { get; private set; }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                SetProperty(ref isBusy, value);
                // ChangeCanExecute runs on every assignment, even when the value is unchanged.
                SaveCommand.ChangeCanExecute();
            }
        }

        public bool Populating
        {
            get { return populating; }
            set
            {
                SetProperty(ref populating, value);
            }
        }

        private string note;
        public string Note
        {
            get { return note; }
            set
            {
                SetProperty(ref note, value);
            }
        }
        /// <summary>
        /// A null, empty or whitespace-only message counts as no error, so assigning "" hides the
        /// error.
        /// </summary>
        public bool HasError => !String.IsNullOrWhiteSpace(errorMessage);
        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if (SetProperty(ref errorMessage, value))
                {
                    OnPropertyChanged(nameof(HasError));
                }
            }
        }

        private readonly ReservationService reservationService = Context.Resolve<ReservationService>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();
        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

        public ReservationNotePageViewModel(string reservationId,Page page)
        {
            // int.Parse throws FormatException if the id string is not a valid integer.
            this.reservationId = int.Parse(reservationId);
            Page = page;

            CloseCommand = new Command(ExitModal);
            SaveCommand = new Command(async (obj) => await this.SaveReservation(obj), (obj) => !IsBusy);

            // Populate is started without being awaited; Note is filled in once the fetch returns.
            Populate().ForgetOrThrow();
        }

        public ReservationNotePageViewModel(string reservationId, string guestNote, Page page)
        {
            this.reservationId = int.Parse(reservationId);
            // Assigning the backing field skips change notification, which is not needed during
            // construction.
            note = guestNote;
            Page = page;

            CloseCommand = new Command(ExitModal);
            SaveCommand = new Command(async (obj) => await this.SaveReservation(obj), (obj) => !IsBusy);
        }

        async Task SaveReservation(object obj)
        {
            IsBusy = true;
            // Clears any earlier error before each new attempt.
            ErrorMessage = "";
            await this.reservationService.PatchReservation(
                
                    await preferenceManager.GetGuestAsync(), this.reservationId,
                    new Dictionary<string, object> { { "note", this.Note } },
                    response =>
                    {

                        IsBusy = false;
                        messageManager.SendReservationRefresh(this,null);
                        // The popups close only after the patch succeeds, so the page stays open
                        // on failure to show the error.
                        popupUtil.CloseAll();
                    },
                    response =>
                    {
                        IsBusy = false;
                        // Uses the server's first validation message if present, otherwise a
                        // generic connection hint.
                        ErrorMessage = response.ValidationErrors?.Errors?.FirstOrDefault()?.GetMessage() ?? "Error. Please check your connection and try again.";
                    },
                    null);
        }

        async Task Populate()
        {
            Populating = true;
            await reservationService.FindReservation(
                await preferenceManager.GetGuestAsync(), reservationId,
                response =>
                {
                    // Missing data sets Note to null.
                    Note = response.Data?.GuestNote;
                }, null,
                (response) =>
                {
                    // The fetch's third callback ends the loading state.
                    Populating = false;
                });
        }

        void ExitModal()
        {
            // Closes through the same popupUtil.CloseAll call that runs after a successful save.
            popupUtil.CloseAll();
        }
    }
}
