/*
 * Plain exception with empty and message constructors, carrying no extra data.
 */
using System;

namespace GuestMobileApp.Api.Exceptions
{
    public class LoginFailedException : Exception
    {
     
        public LoginFailedException() {}

        public LoginFailedException(string message) : base(message) {}
    }
}
