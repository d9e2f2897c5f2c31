/*
 * Wrapper holding a single rewards description string.
 */
namespace GuestMobileApp.Model
{
    public class LoyaltySnippetResponse
    {
        public string RewardsDescription { get; set; }
    }
}
