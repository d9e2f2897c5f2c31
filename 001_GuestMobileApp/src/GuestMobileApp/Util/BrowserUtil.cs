/*
 * Opens a given Uri; implementers decide how it is opened.
 */
using System;

namespace GuestMobileApp.Util
{
    public interface IBrowserUtil
    {
        void OpenUri(Uri uri);
    }
}
