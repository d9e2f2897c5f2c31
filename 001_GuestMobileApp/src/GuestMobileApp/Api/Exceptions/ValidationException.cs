/*
 * Carries a ValidationErrors object as Errors and uses its ToString text as the exception message.
 */
using System;
using GuestMobileApp.Net;

namespace GuestMobileApp.Api.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationErrors Errors { get; }

        public ValidationException(ValidationErrors errors) : base(errors.ToString())
        {
            Errors = errors;
        }
    }
}
