/*
 * True when any network interface is up, false when none is; it does not test whether the internet
 * can be reached.
 */
using System.Linq;
using System.Net.NetworkInformation;
using GuestMobileApp.Net;

namespace GuestMobileApp.Droid.Net
{
    public class NetworkConnection : INetworkConnection
    {
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up);
    }
}
