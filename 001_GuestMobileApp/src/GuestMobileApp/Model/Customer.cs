/*
 * Account record for a signed-in customer, holding contact fields, stored preferences and the
 * nullable time of the last login.
 */
using System;
using System.Collections.Generic;

namespace GuestMobileApp.Model
{
    public class Customer
    {
        public int Id { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Password { get; set; }
        public DateTime? LastLogin { get; set; }
        public List<Preference> preferences { get; set; }

        /// <summary>
        /// True only when first name, last name and phone are all non-blank; the email address is
        /// not checked.
        /// </summary>
        public bool HasContactDetails
        {
            get { return !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName) && !string.IsNullOrWhiteSpace(Phone); }
        }
    }
}
