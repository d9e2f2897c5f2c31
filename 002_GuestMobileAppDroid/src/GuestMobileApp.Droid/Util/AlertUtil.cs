/*
 * Shows a non-cancelable Android alert with one or two buttons and returns a task that finishes
 * only after a button's callbacks have run. The dialog is built on the main thread over the
 * fullscreen popup activity when one is showing, and otherwise over MainActivity.Context. A
 * SemaphoreSlim created at zero links the button handlers to the task the caller awaits.
 */
using Android.Content;
using System;
using System.Threading;
using System.Threading.Tasks;
using GuestMobileApp.Util;
using Xamarin.Forms;

namespace GuestMobileApp.Droid.Util
{
    public class AlertUtil : IAlertUtil
    {
        private readonly IPopupUtil popupUtil;

        public AlertUtil(IPopupUtil popupUtil)
        {
            this.popupUtil = popupUtil;
        }

        /// <summary>
        /// Only the concrete PopupUtil exposes its popup activity; any other IPopupUtil falls back
        /// to the main activity.
        /// </summary>
        private Context ActiveContext()
        {
            if (popupUtil.IsPresentingFullscreenPopup)
            {
                if (popupUtil is PopupUtil popupImp)
                {
                    return popupImp.Popup;
                }
            }

            return MainActivity.Context;
        }

        public Task AlertAsync(
           string title,
           string message,
           string positiveButton,
           string negativeButton = null,
           Action positiveAction = null,
           Action negativeAction = null,
           Func<Task> positiveFunc = null,
           Func<Task> negativeFunc = null)
        {
            var activity = ActiveContext() as Android.App.Activity;

            if (activity == null || activity.IsFinishing)
            {
                // With no live activity to host the dialog, nothing is shown and the caller
                // continues at once.
                return Task.CompletedTask;
            }

            // Starts with no permits, so WaitAsync below stays pending until a button handler
            // calls Release.
            SemaphoreSlim actionSemaphore = new SemaphoreSlim(0);

            Device.BeginInvokeOnMainThread(() => {
                var alert = new Android.App.AlertDialog.Builder(activity);
                alert.SetTitle(title);
                alert.SetMessage(message);
                // With cancel turned off, back presses and outside taps do not close the dialog,
                // so only a button releases the semaphore.
                alert.SetCancelable(false);
                alert.SetPositiveButton(positiveButton, (sender, e) =>
                {
                    // The callbacks run on a thread-pool task: the plain action first, then the
                    // async function is awaited, and the finally block dismisses and releases even
                    // if either one throws.
                    Task.Run(async () =>
                    {
                        var dialog = ((Android.App.Dialog)sender);
                        try
                        {
                            positiveAction?.Invoke();
                            if (positiveFunc != null)
                            {
                                await positiveFunc();
                            }
                        }
                        finally
                        {
                            dialog.Dismiss();
                            actionSemaphore.Release();
                        }
                    });
                });
                if (negativeButton != null)
                {
                    alert.SetNegativeButton(negativeButton, (sender, e) =>
                    {
                        Task.Run(async () =>
                        {
                            var dialogue = ((Android.App.Dialog)sender);
                            try
                            {
                                negativeAction?.Invoke();
                                if (negativeFunc != null)
                                {
                                    await negativeFunc();
                                }
                            }
                            finally
                            {
                                dialogue.Dismiss();
                                actionSemaphore.Release();
                            }
                        });
                    });
                }

                var alertDialog = alert.Create();
                alertDialog.Show();
            });

            return actionSemaphore.WaitAsync();
        }
    }
}
