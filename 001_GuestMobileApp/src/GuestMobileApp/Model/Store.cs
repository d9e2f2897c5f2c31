/*
 * Store directory model with weekly opening hours. Store formats address and distance labels and
 * decides IsOpen by asking StoreHours for today's DailyHours, chosen by the weekday on the local
 * clock. DailyHours keeps its times as strings, treats null or "00:00" as no time, and parses them
 * with Convert.ToDateTime only when both ends are present.
 */
using System;
using GuestMobileApp.Util;
using Newtonsoft.Json;

namespace GuestMobileApp.Model
{
    public class DailyHours
    {
        public string Open;
        public string Close;

        public bool HasOpen
        {
            // "00:00" counts as absent, so a day listed as opening at midnight is treated as
            // having no opening time.
            get { return Open != null && Open != "00:00"; }
        }

        public bool HasClose
        {
            get { return Close != null && Close != "00:00"; }
        }

        public override string ToString()
        {
            // Example: Open "09:00" and Close "21:00" give "9:00 AM - 9:00 PM" in an English
            // culture; a missing time at either end gives "Closed".
            if (HasOpen && HasClose)
            {
                var o = Convert.ToDateTime(Open);
                var c = Convert.ToDateTime(Close);
                return o.ToString("h:mm tt") + " - " + c.ToString("h:mm tt");
            }
            else
            {
                return "Closed";
            }
        }
    }

    public class StoreHours
    {
        public DailyHours Monday { get; set; }
        public DailyHours Tuesday { get; set; }
        public DailyHours Wednesday { get; set; }
        public DailyHours Thursday { get; set; }
        public DailyHours Friday { get; set; }
        public DailyHours Saturday { get; set; }
        public DailyHours Sunday { get; set; }

        public DailyHours TodaysHours()
        {
            // The weekday comes from the device's local clock.
            var day = DateTime.Now.DayOfWeek;
            return GetDailyHours(day);
        }

        public DailyHours GetDailyHours(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Sunday:
                    return Sunday;
                case DayOfWeek.Monday:
                    return Monday;
                case DayOfWeek.Tuesday:
                    return Tuesday;
                case DayOfWeek.Wednesday:
                    return Wednesday;
                case DayOfWeek.Thursday:
                    return Thursday;
                case DayOfWeek.Friday:
                    return Friday;
                // Saturday is the only DayOfWeek value left for the default branch.
                default:
                    return Saturday;
            }
        }
    }

    public class Store
    {
        /// <summary>
        /// Read from the store key in JSON.
        /// </summary>
        [JsonProperty("store")]
        public int StoreNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string MallName { get; set; }
        /// <summary>
        /// Any status other than Open shows the permanently closed text in place of the mall name.
        /// </summary>
        public string MallDisplayName => Status.Equals(StoreStatus.Open) ? MallName : "Permanently Closed";
        public string Phone { get; set; }
        public double? Distance { get; set; }
        public GeoLocation Location { get; set; }
        public string Instagram { get; set; }
        public string HolidayHours { get; set; }
        public bool? AcceptingReservations { get; set; }
        public StoreHours StoreHours { get; set; }
        public StoreStatus Status { get; set; }

        public string FullAddress
        {
            get
            {
                // Address2 is appended only when it is non-null and non-empty; a whitespace-only
                // value is still added after a space.
                return (Address2 == null || Address2.Equals(""))
                    ? Address1 + "\n" + City + ", " + State + " " + Zip
                    : Address1 + " " + Address2 + "\n" + City + ", " + State + " " + Zip;
            }
        }

        public string StoreInfo
        {
            get
            {
                return FullAddress + "\n" + FormatPhoneUtil.FormatPhone(Phone);
            }
        }

        public string AddressLabel
        {
            get
            {
                // Example: store 12 at 3.6 miles gives "Store 12", then the city line, then "About
                // 4 miles away"; with no distance the last line is left off.
                return "Store " + StoreNumber + "\n" +
                    City + ", " + State + " " + Zip +
                    (Distance != null ? "\nAbout " + string.Format("{0:n0}", Distance.Value) + " miles away" : "");
            }
        }

        /// <summary>
        /// True only when today has both times and the current local time of day falls between
        /// them, inclusive; a closing time earlier than the opening time never matches.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (StoreHours != null)
                {
                    var todaysHours = StoreHours.TodaysHours();
                    if (todaysHours.HasOpen && todaysHours.HasClose)
                    {
                        var open = Convert.ToDateTime(todaysHours.Open).TimeOfDay;
                        var close = Convert.ToDateTime(todaysHours.Close).TimeOfDay;
                        var now = DateTime.Now.TimeOfDay;

                        return (open <= now && now <= close);
                    }
                }

                return false;
            }
        }
    }
}
