/*
 * Presents and closes popups. A fullscreen popup is built from a title, a Type and string
 * arguments, and a flag reports whether one is showing. The overlay methods each return a View,
 * which Close accepts; CloseAll takes no arguments.
 */
using System;
using Xamarin.Forms;

namespace GuestMobileApp.Util
{
    public interface IPopupUtil
    {
        bool IsPresentingFullscreenPopup { get; }
        void PresentFullscreen(string title, Type type, params string[] args);
        [Obsolete("This method is deprecated as orientation changes are not currently handled, ensure this is fixed before using")]
        View PresentOverlay(View view, View target);
        [Obsolete("This method is deprecated as orientation changes are not currently handled, ensure this is fixed before using")]
        View PresentActivityIndicatorOverlay(View target);
        void Close(View view);
        void CloseAll();
    }
}
