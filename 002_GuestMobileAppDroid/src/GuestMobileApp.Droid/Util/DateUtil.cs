/*
 * Supplies the current time in two forms: a local DateTimeOffset and Unix-epoch milliseconds
 * computed from UTC.
 */
using GuestMobileApp.Util;
using System;

namespace GuestMobileApp.Droid.Util
{
    public class DateUtil : IDateUtil
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public DateTimeOffset Now
        {
            get
            {
                return DateTimeOffset.Now;
            }
        }

        public long CurrentTimeMillis
        {
            get
            {
                // The long cast drops any fraction, so 1500.9 ms past the epoch gives 1500.
                return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
            }
        }
    }
}
