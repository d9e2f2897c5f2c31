/*
 * Opens a URI by passing it to Xamarin.Forms Device.OpenUri.
 */
using GuestMobileApp.Util;
using System;
using Xamarin.Forms;

namespace GuestMobileApp.Droid.Util
{
    public class BrowserUtil : IBrowserUtil
    {
        public void OpenUri(Uri uri)
        {
            Device.OpenUri(uri);
        }
    }
}
