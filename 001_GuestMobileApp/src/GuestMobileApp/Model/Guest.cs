/*
 * Record for the app user, who may be anonymous; a guest counts as logged in once a Customer is
 * attached, and keeps its own name and phone for contact checks.
 */
using System.Collections.Generic;

namespace GuestMobileApp.Model
{
    public class Guest
    {
        public string Id { get; set; }
        public string SecretToken { get; set; }
        public int DeviceId { get; set; }
        public int? Store { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public Customer Customer { get; set; }
        public List<PreferenceType> EnabledPreferences { get; set; }
        public List<Preference> Preferences { get; set; }

        public bool IsLoggedIn()
        {
            return Customer != null;
        }

        /// <summary>
        /// Same non-blank rule as Customer, applied to the guest's own fields.
        /// </summary>
        public bool HasContactDetails
        {
            get { return !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName) && !string.IsNullOrWhiteSpace(Phone); }
        }
    }
}
