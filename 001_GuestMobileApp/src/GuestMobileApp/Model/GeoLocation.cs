/*
 * Latitude and longitude pair used by stores and location suggestions.
 */
namespace GuestMobileApp.Model
{
    public class GeoLocation
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
    }
}
