/*
 * Plain exception with an empty and a message constructor; it adds no data beyond the message.
 */
using GuestMobileApp.Manager;
using System;

namespace GuestMobileApp.Api.Exceptions
{
    public class DefaultErrorHandlingException : Exception
    {
        public DefaultErrorHandlingException(){}

        public DefaultErrorHandlingException(string message) : base(message) { }
    }
}
