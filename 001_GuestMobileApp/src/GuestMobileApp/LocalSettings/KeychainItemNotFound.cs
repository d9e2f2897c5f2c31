/*
 * Exception with the three usual constructors (none, message, message plus inner exception),
 * adding no members of its own.
 */
using System;
namespace GuestMobileApp.LocalSettings
{
    public class KeychainItemNotFound : Exception
    {
        public KeychainItemNotFound()
        {
        }

        public KeychainItemNotFound(string message) : base(message)
        {
        }

        public KeychainItemNotFound(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
