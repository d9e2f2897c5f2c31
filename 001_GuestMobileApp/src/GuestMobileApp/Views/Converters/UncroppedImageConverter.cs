/*
 * Binding converter that turns an image path into an uncropped image URI from ImageService, sized
 * to the width given as the parameter.
 */
using System;
using System.Globalization;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Converters
{
    public class UncroppedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The invariant culture lets "120.5" parse under any device locale; no parameter gives
            // width 0, and non-numeric text throws FormatException.
            var width = float.Parse(parameter?.ToString() ?? "0", CultureInfo.InvariantCulture);
            // ImageService is resolved on every conversion, so Context.Init must have run; a value
            // that is not a string is passed as null.
            return Context.Resolve<ImageService>().UncroppedImageUri(value as string, width);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
