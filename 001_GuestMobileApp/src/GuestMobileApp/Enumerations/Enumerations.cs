/*
 * Three tiers declared as MEMBER, PREMIER, PREMIER_PLUS, so their implicit values run from 0 to 2.
 */
namespace GuestMobileApp.Enumerations
{
	public enum Tier
	{
		MEMBER,
		PREMIER,
		PREMIER_PLUS
	}
}
