/*
 * Wraps one OpenVPNConnection that is built from a VpnSessionContext. Starting, stopping, event
 * subscription, log text, state and error queries are all forwarded to that connection. The
 * context and connection are replaced together, by SetContext or by the context constructor. The
 * parameterless constructor leaves both null. Every member except StartVPN checks for that case
 * and returns false, an empty string, null, -1, true or UNKOWN instead.
 */
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client.Models;
using Serilog;

namespace JALVIVIK.VPN.Client
{
    public delegate void VPNStatusChangedEventHandler(VPNStatusChangedEventArg arg);
    public delegate void VPNErrorEventHandler(VPNErrorArg arg);

    public class VPNEngine
    {
        private static ILogger log = Log.ForContext(typeof(VPNEngine));

        private System.Threading.AutoResetEvent evtWwhThreadThreadStop = new System.Threading.AutoResetEvent(false);

        private VpnSessionContext context;
        private OpenVPNConnection vpnConnection;

        public VPNEngine()
        {
        }

        public VPNEngine(VpnSessionContext context)
        {
            this.context = context;
            this.vpnConnection = new OpenVPNConnection(context);
        }

        /// <summary>
        /// A new OpenVPNConnection is built on each call, so handlers subscribed through this
        /// engine stay with the object being replaced.
        /// </summary>
        public void SetContext(VpnSessionContext context)
        {
            this.context = context;
            this.vpnConnection = new OpenVPNConnection(context);
        }

        /// <summary>
        /// There is no null check, so a context must be set before this call. The method returns
        /// true unless StartOpenVPN throws.
        /// </summary>
        public bool StartVPN()
        {
            vpnConnection.StartOpenVPN();
            return true;
        }

        /// <summary>
        /// Returns true even when no connection exists, so stopping before any context is set does
        /// nothing.
        /// </summary>
        public bool StopVPN()
        {
            if (this.vpnConnection != null)
            {
                this.vpnConnection.StopOpenVPN();
            }

            return true;
        }

        /// <summary>
        /// Returns false for a null handler or when no context is set; otherwise the connection's
        /// result is passed through. The other three subscription methods follow the same rule.
        /// </summary>
        public bool SubscribeVpnStatusChangedEvent(VPNStatusChangedEventHandler handler)
        {
            if (handler == null || this.vpnConnection == null)
            {
                return false;
            }

            return this.vpnConnection.SubscribeVpnStatusChangedEvent(handler);
        }

        public bool UnsubscribeVpnStatusChangedEvent(VPNStatusChangedEventHandler handler)
        {
            if (handler == null || this.vpnConnection == null)
            {
                return false;
            }

            return this.vpnConnection.UnsubscribeVpnStatusChangedEvent(handler);
        }

        public bool SubscribeErrorCallbackEvent(VPNErrorEventHandler handler)
        {
            if (handler == null || this.vpnConnection == null)
            {
                return false;
            }

            return this.vpnConnection.SubscribeErrorCallbackEvent(handler);
        }

        public bool UnsubscribeErrorCallbackEvent(VPNErrorEventHandler handler)
        {
            if (handler == null || this.vpnConnection == null)
            {
                return false;
            }

            return this.vpnConnection.UnsubscribeErrorCallbackEvent(handler);
        }

        public string OpenVPNLog
        {
            get
            {
                if (this.vpnConnection == null)
                {
                    return "";
                }
                return this.vpnConnection.OpenVPNLog;
            }
        }

        /// <summary>
        /// Reads the context, not the connection. That context is the same object handed to the
        /// connection, so NextServer changes show here.
        /// </summary>
        public VpnServerListDto GetCurrentServer
        {
            get
            {
                if (this.context == null)
                {
                    return null;
                }

                return this.context.CurrentServer;
            }
        }

        public VPNConnectionState CurrentState
        {
            get
            {
                if (this.vpnConnection == null)
                {
                    return null;
                }

                return this.vpnConnection.CurrentState;
            }
        }

        /// <summary>
        /// Waits until the connection's run has ended after StopVPN; true when there is none.
        /// </summary>
        public bool WaitForStop(int milliseconds)
        {
            return this.vpnConnection == null || this.vpnConnection.WaitForStop(milliseconds);
        }

        /// <summary>
        /// The connection's OpenVPN process id, -1 when none runs.
        /// </summary>
        public int OpenVpnProcessId
        {
            get
            {
                return this.vpnConnection == null ? -1 : this.vpnConnection.ProcessId;
            }
        }

        /// <summary>
        /// Gives UNKOWN when no context is set, which cannot be told apart from an UNKOWN reported
        /// by the connection.
        /// </summary>
        public VpnError GetLastError()
        {
            if (this.vpnConnection == null)
            {
                return VpnError.UNKOWN;
            }

            return this.vpnConnection.GetLastError();
        }

    }

}
