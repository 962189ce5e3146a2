/*
 * Holds one VPN session's settings and a rotating pool of servers. The constructor keeps only the
 * entries that VpnServerConfigSanitizer.IsUsable accepts, which need a valid address, port and
 * protocol, and selects the first of them as the current server. NextServer then cycles through
 * the pool in order. The common name, proxy, OpenVPN path and adapter are stored as given. A
 * bandwidth limit of zero or less reads back as -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using Serilog;

namespace JALVIVIK.VPN.Client
{

    public class VpnSessionContext
    {
        private static readonly ILogger log = Log.ForContext(typeof(VpnSessionContext));

        private string commonName;
        private VpnServerListDto currentServer;
        private List<VpnServerListDto> serverList;
        private int currentServerIndex;
        private ProxyConfig proxy;
        private string openVpnPath = "";
        private string networkAdapter = "";
        /// <summary>
        /// The constructor always overwrites this default; IsBandwithLimited is true only for
        /// values above zero.
        /// </summary>
        private int bandwidthLimit = -1;

        public VpnSessionContext(string commonName, ProxyConfig proxy, string openVpnPath,
                                string networkAdapter, int bandwidthLimit, List<VpnServerListDto> serverList)
        {
            this.commonName = commonName;
            this.proxy = proxy;
            // Entries with an invalid connection tuple must never reach the pool.
            this.serverList = FilterUsableServers(serverList);
            this.openVpnPath = openVpnPath;
            this.networkAdapter = networkAdapter;
            this.bandwidthLimit = bandwidthLimit;

            // With an empty pool, currentServer stays null, so CurrentServer returns null.
            if (this.serverList.Count > 0)
            {
                this.currentServer = this.serverList[0];
            }
        }

        /// <summary>
        /// A null list becomes an empty one. For example, 5 entries with 2 invalid log that 2 of 5
        /// were dropped and return the 3 valid ones in their original order. If all 3 of 3 are
        /// invalid, an error is also logged.
        /// </summary>
        private static List<VpnServerListDto> FilterUsableServers(List<VpnServerListDto> servers)
        {
            if (servers == null)
            {
                return new List<VpnServerListDto>();
            }

            List<VpnServerListDto> usable = servers.Where(VpnServerConfigSanitizer.IsUsable).ToList();
            if (usable.Count != servers.Count)
            {
                log.Warning("{Dropped} of {Total} vpn server entries were dropped because of invalid connection data.",
                    servers.Count - usable.Count,
                    servers.Count);
            }

            if (usable.Count == 0 && servers.Count > 0)
            {
                log.Error("None of the {Total} vpn server entries delivered by the server can be used.", servers.Count);
            }

            return usable;
        }


        public string CommonName
        {
            get { return commonName; }
        }

        public ProxyConfig Proxy
        {
            get { return proxy; }
        }

        public VpnServerListDto CurrentServer
        {
            get { return currentServer; }
        }

        public string OpenVpnPath
        {
            get { return openVpnPath; }
        }

        public string NetworkAdapter
        {
            get { return networkAdapter; }
        }

        public int ServerCount
        {
            get { return serverList.Count; }
        }

        public int BandwithLimit
        {
            get
            {
                if (this.bandwidthLimit <= 0)
                {
                    return -1;
                }
                return this.bandwidthLimit;
            }
        }

        public bool IsBandwithLimited()
        {
            if (this.bandwidthLimit > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps to the first entry after the last, so with 3 servers the index runs 0, 1, 2, 0.
        /// With an empty pool the index rises to 1 and the list access throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void NextServer()
        {
            if (this.serverList.Count == currentServerIndex + 1)
            {
                currentServerIndex = 0;
            }
            else
            {
                currentServerIndex++;
            }

            this.currentServer = this.serverList[currentServerIndex];
        }

    }
}
