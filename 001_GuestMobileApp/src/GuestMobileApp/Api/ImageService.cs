using System;
using Xamarin.Essentials;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Model;
using GuestMobileApp.Net;

namespace GuestMobileApp.Api
{
    /// <summary>
    /// The image service provides helper methods for requesting images.
    /// </summary>
    public class ImageService
    {
        /// <summary>
        /// Platform settings supply the default image quality that GetQualityMultiplier starts
        /// from.
        /// </summary>
        private readonly IPlatformInfo platformInfo;
        private DisplayInfo displayInfo;

        /// <summary>
        /// The product width-to-height aspect ratio
        /// </summary>
        public static double productWidthToHeightAspect = 0.8527827648114902;

        /// <summary>
        /// The product height-to-width aspect ratio
        /// </summary>
        public static double productHeightToWidthAspect = 1.1726315789473685;

        public ImageService(IPlatformInfo platformInfo)
        {
            this.platformInfo = platformInfo;
            // The display info is read only once, here, so every multiplier uses this density even
            // if the display changes later.
            this.displayInfo = DeviceDisplay.MainDisplayInfo;
        }

        /// <summary>
        /// new Uri throws for a relative or malformed string. When parameters are given, their
        /// query replaces any query already on the path.
        /// </summary>
        private string BuildUri(string uriString, KeyValues parameters = null)
        {
            var uri = new Uri(uriString);
            
            if (parameters != null)
            {
                var builder = new UriBuilder(uri);
                builder.Query = parameters.Query;
                return builder.ToString();
            } 
            else 
            {
                return uri.ToString();
            }
        }

        public string ImageUri(ViewPath viewPath, float requestedWidth, float quality = 0.8f, ImageQuality? requestedQuality = null)
        {
            return ImageUri(viewPath.Path, viewPath.Height, requestedWidth, quality, requestedQuality);
        }

        public string ImageUri(string path, float pathHeight, float requestedWidth, float quality = 0.8f, ImageQuality? requestedQuality = null)
        {
            // A null path yields a null uri instead of an exception.
            if (path == null)
                return null;

            // The crop keeps the full height and derives the width from the product aspect,
            // truncated to int. For example, a height of 1000 gives cropW 852 and cropH 1000.
            var cropW = (int)(pathHeight * productWidthToHeightAspect);
            var cropH = (int)(pathHeight);

            KeyValues parameters = new KeyValues {
                { "width", (int)(requestedWidth * GetQualityMultiplier(requestedQuality)) },
                { "cropW", cropW },
                { "cropH", cropH },
                { "quality", quality }
            };

            return BuildUri(path, parameters);
        }

        /// <summary>
        /// The image uri for the image at the specified path.
        /// </summary>
        /// <returns>The image uri.</returns>
        /// <param name="path">Path.</param>
        /// <param name="requestedWidth">Requested width.</param>
        /// <param name="quality">Quality</param>
        /// <param name="requestedQuality">Requested Quality</param>
        public string UncroppedImageUri(string path, float requestedWidth, float quality = 0.8f, ImageQuality? requestedQuality = null)
        {
            if (path == null)
                return null;

            KeyValues parameters = new KeyValues {
                { "width", (int)(requestedWidth * GetQualityMultiplier(requestedQuality)) },
                { "quality", quality }
            };

            return BuildUri(path, parameters);
        }

        /// <summary>
        /// Gets the quality multiplier to use based on the app setting for the
        /// image quality, the devices screen density and optionally, a requested image
        /// quality.
        /// </summary>
        /// <returns>The quality factor.</returns>
        protected float GetQualityMultiplier(ImageQuality? requestedQuality)
        {
            // hight quality images always use the device density
            if (platformInfo.DefaultImageQuality == ImageQuality.High)
            {
                return HighQuality;
            }
            // for medium or low quality, check if the image was requested at high
            // quality
            else if (platformInfo.DefaultImageQuality == ImageQuality.Medium)
            {
                // A null requestedQuality falls through to the default branch, the same as any
                // quality other than High.
                switch (requestedQuality)
                {
                    case ImageQuality.High:
                        return HighQuality;
                    default:
                        return MediumQuality;
                }
            }
            // for low quality, check if previous was requested at low or
            // high quality.
            else
            {
                // A request for High quality raises Low quality by only one step, to Medium.
                switch (requestedQuality)
                {
                    case ImageQuality.High:
                        return MediumQuality;
                    default:
                        return LowQuality;
                }
            }
        }

        float HighQuality
        {
            get {
                return (float)displayInfo.Density;
            }
        }

        float MediumQuality
        {
            get {
                // Medium is halfway between 1 and the density. For example, a density of 3 gives
                // 2.
                return (float)(1 + displayInfo.Density) / 2f;
            }
        }

        float LowQuality
        {
            get {
                // Low is a third of the way from 1 to the density. For example, a density of 3
                // gives about 1.67, and a density of 1 makes all three levels 1.
                return (float)(2 + displayInfo.Density) / 3f;
            }
        }
    }
}
