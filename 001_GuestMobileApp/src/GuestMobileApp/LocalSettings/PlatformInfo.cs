/*
 * Abstract base requiring subclasses to supply a default user agent and image quality.
 */
namespace GuestMobileApp.LocalSettings
{
    public abstract class PlatformInfo : IPlatformInfo
    {
        public abstract string DefaultUserAgent { get; }

        public abstract ImageQuality DefaultImageQuality { get; }
    }
}
