// Stand-in for Xamarin.Essentials' Connectivity (package Xamarin.Essentials): the network access of
// this machine, read from its network interfaces, or none while the phone is in airplane mode (set by the
// device stand-in).
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>The phone's airplane mode (the device stand-in's network off|on): no network at all.</summary>
        public static bool AirplaneMode { get; set; }

        /// <summary>None in airplane mode; else Internet when an interface that is up has a gateway, Local when one is up without, else None.</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                if (AirplaneMode)
                    return NetworkAccess.None;
                try
                {
                    var up = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.OperationalStatus == OperationalStatus.Up
                            && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .ToList();
                    if (up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0))
                        return NetworkAccess.Internet;
                    return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
                }
                catch (NetworkInformationException)
                {
                    return NetworkAccess.Unknown;
                }
            }
        }
    }
}
