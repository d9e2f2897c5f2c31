/*
 * Binding converter that formats a value's text as a phone number through FormatPhoneUtil;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using GuestMobileApp.Util;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Converters
{
    public class PhoneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is passed on as null, so FormatPhone decides what a missing number
            // shows.
            return FormatPhoneUtil.FormatPhone(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
