/*
 * Lets callers register for notifications, check whether they are enabled, decline them and
 * refresh the notification token.
 */
namespace GuestMobileApp.Manager
{
	public interface INotificationManager
	{
		void RegisterForNotifications();
		bool HasNotificationsEnabled();
		void DeclineNotifications();
		void RefreshNotificationToken();
	}
}
