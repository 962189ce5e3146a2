using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using System.Collections.Generic;
using UVpnClient = JALVIVIK.VPN.Client.UserInterface.VPN;

namespace JALVIVIK.VPN.Client.UserInterface.VPN
{
    /// <summary>
    /// Wraps one VPNEngine created in the constructor and forwards its status changes to handlers
    /// registered here.
    /// </summary>
    public class VpnClient
    {
        private string tapAdapterName = string.Empty;
        private string commonName = string.Empty;
        public VPNEngine Engine { get; private set; }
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
        /// Each call builds a fresh session context and subscribes to the engine again, so calling
        /// it twice delivers each status change twice. The result is always true; failures surface
        /// only through status events.
        /// </summary>
        public bool Connect(List<Heartbeat.Interfaces.Dto.VpnServerListDto> serverList)
        {
            this.serverList = serverList;
            // The bandwidth limit is read from settings at connect time, so a changed limit takes
            // effect only on the next Connect.
            var settingsManager = new Settings.SettingsManager(string.Empty, string.Empty);
            this.context = new VpnSessionContext(this.commonName, this.proxyConfig, this.openVPNExecutable, this.tapAdapterName, settingsManager.GetBandwidthLimit(), serverList);
            this.Engine.SetContext(context);
            this.Engine.SubscribeVpnStatusChangedEvent(OnVPNStatusChangedEvent);
            this.Engine.StartVPN();

            return true;
        }

        public bool Disconnect()
        {
            return Engine.StopVPN();
        }


        /// <summary>
        /// Starts null, so with no subscriber registered a status event will throw when raised.
        /// </summary>
        private VPNStatusChangedEventHandler VPNStatusChangedEventHandler { get; set; } = null;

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

        /// <summary>
        /// Raised by the engine and relayed as is; it runs on whatever thread the engine raises it
        /// from.
        /// </summary>
        public void OnVPNStatusChangedEvent(VPNStatusChangedEventArg arg)
        {
            this.VPNStatusChangedEventHandler(arg);
        }

        /// <summary>
        /// Reports DISCONNECTED until the engine has produced its first state.
        /// </summary>
        public Client.Models.VpnConnectionState CurrentConnectionState
        {
            get
            {
                if (Engine is not null && Engine.CurrentState is not null)
                {
                    return Engine.CurrentState.State;
                }
                return Client.Models.VpnConnectionState.DISCONNECTED;
            }
        }
    }
}
