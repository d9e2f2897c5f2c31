/*
 * An exception type with the three standard constructors, carrying nothing of its own beyond the
 * base message and inner exception.
 */
using System;

namespace GuestMobileApp.Manager
{
    public class LocationServiceNotEnabledException : Exception
    {
        public LocationServiceNotEnabledException()
        {

        }

        public LocationServiceNotEnabledException(string message)
            : base(message)
        {
        }

        public LocationServiceNotEnabledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
