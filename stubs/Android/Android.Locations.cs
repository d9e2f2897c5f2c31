// Stand-in for Mono.Android: Android.Locations. The position is the one set on the device (--location LAT,LON);
// with none set, location providers are off.
using System.Collections.Generic;
using Android.App;
using Android.OS;

namespace Android.Locations
{
    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }
    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2 }
    public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }
        public override string ToString() => "Location[" + Provider + " " + Latitude + "," + Longitude + "]";
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        internal static readonly LocationManager Device = new LocationManager();
        static (double Latitude, double Longitude)? position;
        readonly List<(string Provider, ILocationListener Listener)> listeners = new();

        // Set by the device; listeners that asked for updates hear about each new position.
        public static (double Latitude, double Longitude)? DevicePosition
        {
            get => position;
            set
            {
                position = value;
                if (value == null) return;
                (string, ILocationListener)[] now;
                lock (Device.listeners) now = Device.listeners.ToArray();
                foreach (var (provider, listener) in now) Device.Deliver(provider, listener);
            }
        }

        public bool IsProviderEnabled(string provider) => position != null && (provider == GpsProvider || provider == NetworkProvider);

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            var best = criteria?.Accuracy == Accuracy.Fine ? GpsProvider : NetworkProvider;
            return !enabledOnly || IsProviderEnabled(best) ? best : null;
        }

        /// <summary>
        /// Builds a new Location stamped with the current time on every call and checks no
        /// permission, unlike Android, which returns the cached last fix and throws
        /// SecurityException without location permission.
        /// </summary>
        public Location GetLastKnownLocation(string provider) =>
            IsProviderEnabled(provider) ? new Location(provider) { Latitude = position.Value.Latitude, Longitude = position.Value.Longitude, Time = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() } : null;

        /// <summary>
        /// minTime and minDistance are ignored, and the last position is posted at once, unlike
        /// Android, which waits for a fix and throttles by both.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (listeners)
            {
                listeners.RemoveAll(l => l.Listener == listener);
                listeners.Add((provider, listener));
            }
            Deliver(provider, listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners) listeners.RemoveAll(l => l.Listener == listener);
        }

        void Deliver(string provider, ILocationListener listener)
        {
            var location = GetLastKnownLocation(provider);
            if (location != null) ActivityHost.Post(() => listener.OnLocationChanged(location));
        }
    }
}
