/*
 * Loyalty summary in which the nullable members stay null when the response omits them, while
 * LoyaltyHidden defaults to false.
 */
using GuestMobileApp.Enumerations;

namespace GuestMobileApp.Model
{
    public class LoyaltyResponse
    {
        public bool LoyaltyHidden { get; set; }
        public bool? Enrolled { get; set; }
        public long? AvailablePoints { get; set; }
        public double? RewardsAvailable { get; set; }
        public Tier? LoyaltyTier { get; set; }
    }
}
