using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace JALVIVIK.VPN.Client
{
    /// <summary>
    /// Looks up the adapter that holds the VPN address to find the tunnel's subnet and DHCP server.
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// Mask and DHCP server of the adapter holding ip; each is empty when there is no such
        /// adapter or the system does not report it.
        /// </summary>
        public static void GetTapAdapterSubnetMaskAndDhcp(string ip, out string mask, out string dhcp)
        {
            mask = string.Empty;
            dhcp = string.Empty;

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties properties = adapter.GetIPProperties();
                UnicastIPAddressInformation address = properties.UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.Address.ToString() == ip);
                if (address == null)
                    continue;

                mask = address.IPv4Mask?.ToString() ?? string.Empty;
                try
                {
                    dhcp = properties.DhcpServerAddresses.FirstOrDefault()?.ToString() ?? string.Empty;
                }
                catch (Exception)
                {
                    // Not every platform reports DHCP servers; the mask alone is used then.
                }
                return;
            }
        }

        /// <summary>
        /// The network part of ip under mask, e.g. 10.8.0.6 and 255.255.255.0 give 10.8.0.0.
        /// </summary>
        public static string GetNetworkAddress(string ip, string mask)
        {
            byte[] ipBytes = IPAddress.Parse(ip).GetAddressBytes();
            byte[] maskBytes = IPAddress.Parse(mask).GetAddressBytes();
            for (int i = 0; i < ipBytes.Length; i++)
                ipBytes[i] &= maskBytes[i];
            return new IPAddress(ipBytes).ToString();
        }
    }
}
