/*
 * Backs one reservation row: it exposes the reservation and its product for binding, builds the
 * accessibility text, and offers three commands (edit the guest note, cancel or clear via the
 * status, and read the teammate response). The Product setter reads the current reservation's
 * Sku10 to pick the description and front image, so Reservation is expected to be assigned first.
 * IsBusy is shared by all three commands: each handler sets it and a service callback or the
 * alert's end resets it, which disables the bound controls in between. After a successful cancel
 * or clear, other listeners learn of it through MessageManager rather than through this cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Autofac;
using AlphaChiTech.Virtualization;

using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels.Reservations;
using GuestMobileApp.Views.Reservations;
using System.Threading.Tasks;


namespace GuestMobileApp.ViewModels.Reservations
{
    public class ReservationCellModel : BaseViewModel
    {
        public string AccessibilityName
        {
            // Concatenating a null StatusLabel yields just "Status: ".
            get { return "Status: " + Reservation?.StatusLabel; }
        }

        public string AccessibilityHelpText
        {
            get
            {
                bool hasProduct = Product != null;
                bool hasReservation = Reservation != null;
                // This check uses the raw status strings, separately from
                // Reservation.IsCancellable, which is what the status command actually acts on.
                bool cancellable = hasReservation && (Reservation.Status == "CREATED" || Reservation.Status == "CONFIRMED");

                // The cancel hint takes priority over the clear hint; without a product the help
                // text is empty.
                if (hasProduct && hasReservation && cancellable)
                {
                    return "Tap to cancel your " + Product.Name + " reservation.";
                }
                else if (hasProduct && IsClearable)
                {
                    return "Tap to clear " + Product.Name + " from recent reservations.";
                }
                else
                {
                    return "";
                }

            }
        }

        public string ReservationNoteAccessibilityHelp
        {
            get
            {
                // Falls back to the plain edit prompt when there is no reservation or no note.
                return Reservation?.GuestNote?.ShortHelpText(50, ". Ellipses. Tap to edit special request.") ?? "Tap to edit special request.";
            }
        }

        public string TeammateResponseAccessibilityHelp
        {
            get
            {
                return Reservation?.TeammateResponse?.ShortHelpText(50, ". Ellipses. Tap to read full response.") ?? "";
            }
        }

        /// <summary>
        /// A null reservation counts as not cleared, so a cell built with includesRecent is then
        /// clearable.
        /// </summary>
        public bool IsClearable => !(Reservation?.Cleared ?? false) && IncludesRecent;
        private bool IncludesRecent { get; set; } = false;

        /// <summary>
        /// Covers both actions behind the status tap: cancel when the reservation allows it,
        /// otherwise clear.
        /// </summary>
        public bool CanBeCancelled => Reservation.IsCancellable || IsClearable;

        private Reservation reservation;
        public Reservation Reservation
        {
            get { return reservation; }
            set {

                // The dependent notifications and command refreshes run only when SetProperty
                // reports a changed value.
                if (SetProperty(ref reservation, value))
                {
                    // Note editing is flagged only for reservations in CREATED status, and only
                    // when Reservation changes.
                    CanUpdateGuestNote = Reservation?.Status == "CREATED";
                    OnPropertyChanged(nameof(IsClearable));
                    // DidTapStatus depends on CanBeCancelled, which reads Reservation, so its
                    // enabled state must be re-evaluated.
                    DidTapStatus.ChangeCanExecute();
                    DidTapResponse.ChangeCanExecute();
                    OnPropertyChanged(nameof(AccessibilityName));
                    OnPropertyChanged(nameof(AccessibilityHelpText));
                    OnPropertyChanged(nameof(TeammateResponseAccessibilityHelp));
                }
           
            }
        }

        PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

        private Product product;
        public Product Product
        {
            get { return product; }
            set
            {
                if (SetProperty(ref product, value))
                {
                    DidTapStatus.ChangeCanExecute();
                    // Reads reservation.Sku10, so the reservation must already be set when Product
                    // is assigned.
                    var resSku = product?.GetSku10(reservation.Sku10);
                    if (resSku != null)
                    {
                        SkuDescription = resSku.Details;
                        // Takes the color entry matching the SKU's color code, then that color's
                        // FRONT view; if none is found, Image keeps its previous value.
                        var path = Product?.ColorViewPaths
                                    ?.Find(obj => obj.ColorCode == resSku.ColorCode)?
                                    .ViewPaths.Find(obj => obj.View == "FRONT");
                        if (path != null)
                            Image = imageService.ImageUri(path, ImageWidth, 0.8f);
                    }

                    OnPropertyChanged(nameof(AccessibilityName));
                    OnPropertyChanged(nameof(AccessibilityHelpText));
                }
            }
        }

        private string skuDescription;
        public string SkuDescription
        {
            get { return skuDescription; }
            set { SetProperty(ref skuDescription, value); }
        }

        private string image;
        public string Image
        {
            get { return image; }
            set { SetProperty(ref image, value); }
        }

        /// <summary>
        /// Fixed once per instance, e.g. a 400 dip wide screen gives 400 / 2.5 = 160, while an 800
        /// dip screen gives 320, which is capped to 250.
        /// </summary>
        public int ImageWidth { get; } = Math.Min(250, (int)(DeviceScreenUtil.ScreenWidthDip / 2.5));

        public int ImageHeight
        {
            get
            {
                return (int)(ImageWidth * ImageService.productHeightToWidthAspect);
            }
        }

        public double CellHeight
        {
            get
            {
                // Unlike ImageHeight this is not truncated to an int, and it adds 60 below the
                // image.
                return ImageWidth * ImageService.productHeightToWidthAspect + 60;
            }
        }

        private MessageManager messageManager = Context.Resolve<MessageManager>();
        private ReservationService reservationService = Context.Resolve<ReservationService>();

        public Command DidTapGuestNote { get; }
        public Command DidTapStatus { get; }
        public Command DidTapResponse { get; }

        private readonly ImageService imageService = Context.Resolve<ImageService>();

        private bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // All three commands check !IsBusy, so each must re-query CanExecute when it
                // flips.
                if (SetProperty(ref isBusy, value))
                {
                    DidTapGuestNote.ChangeCanExecute();
                    DidTapStatus.ChangeCanExecute();
                    DidTapResponse.ChangeCanExecute();
                }
            }
        }

        public bool CanUpdateGuestNote { get; private set; }

        public Page Page { get; set; }

        public ReservationCellModel(bool includesRecent)
        {
            IncludesRecent = includesRecent;
            DidTapGuestNote = new Command(async () => await SelectedGuestNoteAsync(), () => !IsBusy);
            // Status taps also need a product, because the confirmation text uses Product.Name.
            DidTapStatus = new Command(SelectedStatus, () => !IsBusy && CanBeCancelled && Product != null);
            DidTapResponse = new Command(SelectedTeammateResponse, () => !IsBusy);
        }


        public async Task SelectedGuestNoteAsync()
        {
            

            IsBusy = true;

            // On iOS the note popup opens at once with only the reservation id, without fetching
            // the reservation here.
            if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
            {
                popupUtil.PresentFullscreen("Reservation Note Pop Up", typeof(GuestMobileApp.Views.Reservations.ReservationNotePage),reservation.Id.ToString());
                IsBusy = false;
                return;
            }

            // On other platforms the reservation is fetched first and the popup receives the fresh
            // guest note; the third callback clears IsBusy.
            await reservationService.FindReservation(
                await preferenceManager.GetGuestAsync(), reservation.Id,
                    response =>
                    {
                        popupUtil.PresentFullscreen("Reservation Note Pop Up", typeof(GuestMobileApp.Views.Reservations.ReservationNotePage),reservation.Id.ToString(),response.Data?.GuestNote);
                    }, null,
                    (response) =>
                    {
                        IsBusy = false;
                    });
        }

        async void SelectedTeammateResponse()
        {
            IsBusy = true;
            // Keeping IsBusy set until the alert is dismissed prevents a second tap from stacking
            // alerts.
            await Page?.DisplayAlert("", reservation.TeammateResponse, "OK");
            IsBusy = false;
        }

        //Cancel or clear a reservation
        async void SelectedStatus()
        {
            IsBusy = true;
            // The clear branch is reached when the command was enabled only through IsClearable.
            if (Reservation.IsCancellable)
            {
                // Cancel
                var didConfirm = await Page?.DisplayAlert("", "Are you sure you want to cancel your \"" + Product.Name + "\" reservation?",
                    "Yes, cancel this reservation.", "No, leave as is.");
                // Declining makes no service call, so IsBusy has to be reset here.
                if (didConfirm)
                {
                    await reservationService.CancelReservation(
                        await preferenceManager.GetGuestAsync(), reservation.Id,
                            (obj) =>
                            {
                                // Other screens are told to reload reservations and that this
                                // product's reservation is gone; analytics is logged only for a
                                // cancel.
                                messageManager.SendReservationRefresh(this,null);
                                messageManager.SendCancelledReservation(this.product.Id);
                                AnalyticsConnect.LogEvent(Event.Reservation_CancelledReservation);
                            }, null, (obj) =>
                            {
                                IsBusy = false;
                            });
                }
                else
                {
                    IsBusy = false;
                }
            }
            else
            {
                // Clear
                var didConfirm = await Page?.DisplayAlert("", "Clear \"" + Product.Name + "\" from recent reservations?",
                    "Yes", "No");
                if (didConfirm)
                {
                    // Clearing is a patch that sets "cleared" to true rather than a cancellation.
                    await this.reservationService.PatchReservation(
                    await preferenceManager.GetGuestAsync(), this.reservation.Id,
                    new Dictionary<string, object> { { "cleared", true } },
                    (obj) =>
                    {
                        this.messageManager.SendReservationRefresh(this,null);
                        // The same cancelled-product message is sent for a clear as for a cancel.
                        this.messageManager.SendCancelledReservation(this.product.Id);
                    }, null, (obj) =>
                    {
                        IsBusy = false;
                    });
                }
                else
                {
                    IsBusy = false;
                }
            }
        }
    }
}
