/*
 * Platform-supplied defaults: the user agent string and the image quality to use.
 */
namespace GuestMobileApp.LocalSettings
{
	public interface IPlatformInfo
	{
		string DefaultUserAgent { get; }

		ImageQuality DefaultImageQuality { get; }
	}
}
