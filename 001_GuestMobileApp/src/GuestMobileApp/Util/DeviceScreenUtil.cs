using Xamarin.Essentials;

namespace GuestMobileApp.Util
{
	public static class DeviceScreenUtil
	{
		private static DisplayInfo deviceUtil = DeviceDisplay.MainDisplayInfo;

		public static float ScreenHeightDip
		{
			get
			{
				if (MainThread.IsMainThread)
				{
					deviceUtil = DeviceDisplay.MainDisplayInfo;
				}
				return (float)(deviceUtil.Height / deviceUtil.Density);
			}
		}

		public static float ScreenWidthDip
		{
			get
			{
				if (MainThread.IsMainThread)
				{
					deviceUtil = DeviceDisplay.MainDisplayInfo;
				}
				return (float)(deviceUtil.Width / deviceUtil.Density);
			}
		}
	}
}
