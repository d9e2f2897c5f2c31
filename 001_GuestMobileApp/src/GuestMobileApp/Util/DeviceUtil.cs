/*
 * Returns four safe-zone insets, left, right, top and bottom, as doubles.
 */
namespace GuestMobileApp.Util
{
    public interface IDeviceUtil
    {
        double GetLeftSafeZoneInset();
        double GetRightSafeZoneInset();
        double GetTopSafeZoneInset();
        double GetBottomSafeZoneInset();
    }
}
