using System;

namespace GuestMobileApp.LocalSettings
{
    /// <summary>
    /// Callers can subscribe to the shown and hidden events, or poll IsKeyboardOpen for the current
    /// state.
    /// </summary>
    public interface IKeyboardService
    {
        /// <summary>
        /// Event firing when keyboard opens
        /// </summary>
        event EventHandler KeyboardIsShown;

        /// <summary>
        /// Event firing when keyboard closes
        /// </summary>
        event EventHandler KeyboardIsHidden;

        /// <summary>
        /// Is keyboard open?
        /// </summary>
        /// <returns>Return true or false</returns>
        bool IsKeyboardOpen();
    }
}
