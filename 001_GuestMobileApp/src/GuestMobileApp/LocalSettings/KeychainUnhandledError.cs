/*
 * Exception with the three usual constructors (none, message, message plus inner exception),
 * adding no members of its own.
 */
using System;
namespace GuestMobileApp.LocalSettings
{
    public class KeychainUnhandledError : Exception
    {
        public KeychainUnhandledError()
        {
        }

        public KeychainUnhandledError(string message) : base(message)
        {
        }

        public KeychainUnhandledError(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
