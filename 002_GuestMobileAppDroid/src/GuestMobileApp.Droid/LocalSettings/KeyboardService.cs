/*
 * Tracks whether the soft keyboard is open in the current activity and raises KeyboardIsShown or
 * KeyboardIsHidden when that changes. The constructor registers the instance as a global layout
 * listener on the decor view, so each layout pass calls OnGlobalLayout, which compares the result
 * of IsKeyboardOpen with wasShown.
 */
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using GuestMobileApp.Droid.Configuration;
using GuestMobileApp.LocalSettings;
using Java.Lang;
using System;
using Xamarin.Essentials;

namespace GuestMobileApp.Droid.LocalSettings
{
    public class KeyboardService : Java.Lang.Object, IKeyboardService, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Last reported state, so layout passes without a change raise no event.
        /// </summary>
        bool wasShown;
        public event System.EventHandler KeyboardIsShown;
        public event System.EventHandler KeyboardIsHidden;

        public KeyboardService()
        {
            ActivityProvider.CurrentActivity.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        public void OnGlobalLayout()
        {
            if (!this.wasShown && IsKeyboardOpen())
            {
                KeyboardIsShown?.Invoke(this, EventArgs.Empty);
                this.wasShown = true;
            }
            else if (this.wasShown && !IsKeyboardOpen())
            {
                KeyboardIsHidden?.Invoke(this, EventArgs.Empty);
                this.wasShown = false;
            }
        }

        public bool IsKeyboardOpen()
        {
            var rect = new Rect();
            ActivityProvider.CurrentActivity.Window.DecorView.GetWindowVisibleDisplayFrame(rect);
            // For example, a display height of 2000 pixels gives a threshold of 1700; a visible
            // frame of 1200 counts as open and 1900 as closed.
            double openThreshold = DeviceDisplay.MainDisplayInfo.Height * 0.85;
            var visibleHeight = rect.Height();
            return visibleHeight <= openThreshold;
        }
    }
}
