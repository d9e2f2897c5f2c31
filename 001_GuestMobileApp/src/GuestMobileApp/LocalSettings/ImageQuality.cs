/*
 * Three quality levels declared in ascending order; Low has value 0 and is therefore the default.
 */
namespace GuestMobileApp.LocalSettings
{
	public enum ImageQuality
	{
		Low,
		Medium,
		High
	}
}
