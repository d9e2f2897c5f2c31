/*
 * Reports screen size in density-independent units by dividing pixels by density: 2400 pixels at
 * density 3 gives 800.
 */
using Xamarin.Essentials;

namespace GuestMobileApp.Util
{
	public static class DeviceScreenUtil
	{
		private static DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;

		public static float ScreenHeightDip
		{
			get
			{
				// Off the main thread, the last cached display info is reused instead of being
				// read again.
				if (MainThread.IsMainThread)
				{
					displayInfo = DeviceDisplay.MainDisplayInfo;
				}
				return (float)(displayInfo.Height / displayInfo.Density);
			}
		}

		public static float ScreenWidthDip
		{
			get
			{
				if (MainThread.IsMainThread)
				{
					displayInfo = DeviceDisplay.MainDisplayInfo;
				}
				return (float)(displayInfo.Width / displayInfo.Density);
			}
		}
	}
}
