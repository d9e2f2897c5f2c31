/*
 * Gender availability count plus an in-store availability flag.
 */
namespace GuestMobileApp.Model
{
    public class StoreGenderAvailability : GenderAvailablility
    {
        public bool AvailableInStore { get; set; }
    }
}
