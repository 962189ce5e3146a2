/*
 * Wraps a VPNEngine for the user interface. Connect builds a session context from the stored
 * proxy, adapter name, common name and executable, adds the bandwidth limit from settings and the
 * given server list, then hands it to the engine and starts it. The client passes the engine's
 * status and error events on to its own subscribers, storing the OpenVPN process id along the way.
 * It reports DISCONNECTED whenever the engine has no state yet. Connect and Disconnect share the
 * one engine created in the constructor.
 */
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using System.Collections.Generic;

namespace JALVIVIK.VPN.Client.UserInterface.VPN
{
    public class VpnClient
    {
        private string tapAdapterName = string.Empty;
        private string commonName = string.Empty;
        /// <summary>
        /// Created once in the constructor and reused by every Connect, so a reconnect stops and
        /// restarts the same engine rather than making a new one.
        /// </summary>
        public VPNEngine Engine { get; private set; }
        /// <summary>
        /// Null until the first Connect; Connect treats a non-null value as a sign that an earlier
        /// session must be stopped first.
        /// </summary>
        public VpnSessionContext context { get; private set; }
        private ProxyConfig proxyConfig;
        private List<Heartbeat.Interfaces.Dto.VpnServerListDto> serverList;
        private int bandwithLimit;
        private string openVPNExecutable = "";
        public List<Heartbeat.Interfaces.Dto.VpnServerListDto> VpnServerList
        {
            get
            {
                return serverList;
            }
        }
        public VpnClient(ProxyConfig proxyConfig, string tapAdapterName, string commonName, string openVPNExecutable)
        {
            this.proxyConfig = proxyConfig;
            this.tapAdapterName = tapAdapterName;
            this.commonName = commonName;
            this.openVPNExecutable = openVPNExecutable;
            this.Engine = new VPNEngine();

        }

        /// <summary>
        /// Each call builds a fresh session context and subscribes to its connection; a connection
        /// started before is ended first, its OpenVPN process included. The result is always true;
        /// failures surface only through status and error events.
        /// </summary>
        public bool Connect(List<Heartbeat.Interfaces.Dto.VpnServerListDto> serverList)
        {
            if (this.context != null)
            {
                Disconnect();
                // Waits with a limit of 10000 so the previous session winds down before the engine
                // gets a new context; the result of WaitForStop is ignored and Connect goes on
                // either way.
                this.Engine.WaitForStop(10000);
            }
            this.serverList = serverList;
            var settingsManager = new Settings.SettingsManager(string.Empty, string.Empty);
            // The bandwidth limit is read from settings on each Connect, so a changed setting
            // takes effect at the next connection.
            this.context = new VpnSessionContext(this.commonName, this.proxyConfig, this.openVPNExecutable, this.tapAdapterName, settingsManager.GetBandwidthLimit(), serverList);
            this.Engine.SetContext(context);
            this.Engine.SubscribeVpnStatusChangedEvent(OnVPNStatusChangedEvent);
            this.Engine.SubscribeErrorCallbackEvent(OnVPNErrorEvent);
            this.Engine.StartVPN();

            return true;
        }

        /// <summary>
        /// Returns the engine's StopVPN result unchanged; context stays set, so the next Connect
        /// still runs the stop-and-wait step.
        /// </summary>
        public bool Disconnect()
        {
            return Engine.StopVPN();
        }


        /// <summary>
        /// Holds the combined delegates of this client's subscribers; it is null until the first
        /// subscription, and the relay methods skip the call while it is null.
        /// </summary>
        private VPNStatusChangedEventHandler VPNStatusChangedEventHandler { get; set; } = null;

        private VPNErrorEventHandler VPNErrorEventHandler { get; set; } = null;

        /// <summary>
        /// Always returns true; subscribing the same handler twice makes it run twice per event, as
        /// delegate combining allows duplicates.
        /// </summary>
        public bool SubscribeVpnStatusChangedEvent(VPNStatusChangedEventHandler handler)
        {
            this.VPNStatusChangedEventHandler += handler;
            return true;
        }

        public bool UnsubscribeVpnStatusChangedEvent(VPNStatusChangedEventHandler handler)
        {
            this.VPNStatusChangedEventHandler -= handler;
            return true;
        }

        public bool SubscribeVpnErrorEvent(VPNErrorEventHandler handler)
        {
            this.VPNErrorEventHandler += handler;
            return true;
        }

        public bool UnsubscribeVpnErrorEvent(VPNErrorEventHandler handler)
        {
            this.VPNErrorEventHandler -= handler;
            return true;
        }

        /// <summary>
        /// Raised by the engine and relayed as is; it runs on whatever thread the engine raises it
        /// from. Once the management interface answers, the OpenVPN process's id is kept for
        /// OVProcessCleanup.
        /// </summary>
        public void OnVPNStatusChangedEvent(VPNStatusChangedEventArg arg)
        {
            if (arg.NewStatus == Client.Models.VpnConnectionState.HOLDRELEASE)
            {
                OVProcessCleanup.WriteID(this.Engine.OpenVpnProcessId);
            }
            this.VPNStatusChangedEventHandler?.Invoke(arg);
        }

        public void OnVPNErrorEvent(VPNErrorArg arg)
        {
            this.VPNErrorEventHandler?.Invoke(arg);
        }

        public Client.Models.VpnConnectionState CurrentConnectionState
        {
            get
            {
                // Engine is set in the constructor, so the check that matters is CurrentState,
                // which is null until the engine has reported a state.
                if (Engine is not null && Engine.CurrentState is not null)
                {
                    return Engine.CurrentState.State;
                }
                return Client.Models.VpnConnectionState.DISCONNECTED;
            }
        }
    }
}
