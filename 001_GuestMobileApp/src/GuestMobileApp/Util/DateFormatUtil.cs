using System;

namespace GuestMobileApp.Util
{
	public class DateFormatUtil
	{
		public static string CustomDateFormat(DateTime? date)
		{
			if (date != null) {
				DateTime validDate = date.GetValueOrDefault();

				// Dates in the current year, or later than seven days ago, show the time. Older
				// dates show the year.
				if (validDate.Year.Equals(DateTime.Now.Year) || validDate.AddDays(7).CompareTo(DateTime.Now) > 0)
				{
					//Use non-breaking spaces to prevent awkward wrapping
					return string.Format("{0:MMMM\u00A0d\u00A0a\\t\u00A0h:mm\u00A0tt}", validDate); //"MMMM d 'at' h:mm tt"
				}
				else
				{
					return string.Format("{0:MMMM\u00A0d,\u00A0yyyy}", validDate); // for old dates "MMMM d, yyyy"
				}
			}
			return "";
		}
	}
}
