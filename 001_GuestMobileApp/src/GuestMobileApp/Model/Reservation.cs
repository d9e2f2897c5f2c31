/*
 * Models a guest's reservation of a SKU at a store, read from JSON, and derives display text from
 * its status and dates. StoreReservations groups reservations under one store. The JSON fields
 * "note" and "response" map to GuestNote and TeammateResponse.
 */
using System;
using System.Collections.Generic;
using GuestMobileApp.ViewModels;
using Newtonsoft.Json;
using GuestMobileApp.Util;

namespace GuestMobileApp.Model
{
    public class Reservation :  ResourceSupport
    {
        public Reservation()
        {
        }

        public int Id { get; set; }
        public string ProductId { get; set; }
        public string Sku10 { get; set; }
        public int Store { get; set; }
        public string Status { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? StatusUpdated { get; set; }
        public bool Cleared { get; set; }
        /// <summary>
        /// Uses StatusUpdated when it is set, with the prefix "Last Updated: "; otherwise it uses
        /// "Created: " followed by the formatted Created value, which may itself be null.
        /// </summary>
        public string FormattedDate { get { return string.Format("{0}{1}",StatusUpdated != null ? "Last Updated: " : "Created: ", DateFormatUtil.CustomDateFormat( StatusUpdated != null ? StatusUpdated: Created)); } }
        public int? TeammateNumber { get; set; }
		[JsonProperty("note")]
        public string GuestNote { get; set; }
		[JsonProperty("response")]
        public string TeammateResponse { get; set; }
        public string GuestId { get; set; }
        public long? CustomerId { get; set; }
        /// <summary>
        /// Only pending and confirmed reservations can be cancelled; every other status, including
        /// unknown ones, gives false.
        /// </summary>
        public bool IsCancellable { get { return Status == "CREATED" || Status == "CONFIRMED"; } }
        public string StatusLabel
        {
            get
            {
                // Maps status codes to display labels. Guest and store cancellations get different
                // texts, and unknown or null statuses give an empty string.
                switch (Status)
                {
                    case "CREATED":
                        return "Pending";
                    case "CONFIRMED":
                        return "Ready for Pickup";
                    case "COMPLETED":
                        return "Completed";
                    case "UNAVAILABLE" :
                        return "Unavailable";
                    case "CANCELED_BY_GUEST":
                        return "Cancelled";
                    case "CANCELED_BY_STORE":
                        return "Cancelled by Store";
                    case "EXPIRED":
                        return "Expired";
                    default:
                        return "";
                }
            }
        }
    }

    public class StoreReservations
    {
        public Store Store { get; set; }
        public List<Reservation> Reservations { get; set; }

        public StoreReservations() { }

        public StoreReservations(Store store)
        {
            Store = store;
        }
    }
}
