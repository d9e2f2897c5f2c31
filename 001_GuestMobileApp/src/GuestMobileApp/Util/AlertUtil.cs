/*
 * Shows an alert asynchronously, with one or two buttons and optional synchronous or asynchronous
 * actions for each button.
 */
using System;
using System.Threading.Tasks;

namespace GuestMobileApp.Util
{
    public interface IAlertUtil
    {
        Task AlertAsync(string title, string message, string positiveButton, string negativeButton = null, Action positiveAction = null, Action negativeAction = null, Func<Task> positiveFunc = null, Func<Task> negativeFunc = null);
    }
}
