/*
 * Snapshot of one VPN connection: elapsed duration, received and sent byte counts, the connection
 * state and the client and server IP strings. The constructor copies all six values and the
 * properties only read them, so a snapshot never changes once built; a newer reading needs a new
 * instance.
 */
using System;
using JALVIVIK.VPN.Client.Models;

namespace JALVIVIK.VPN.Client
{
    /// <summary>
    /// This class differs from the Models enum VpnConnectionState only in letter case; that enum is
    /// the type of the state field.
    /// </summary>
    public class VPNConnectionState
    {
        private TimeSpan duration;
        private Int64 receivedBytes;
        private Int64 sendBytes;

        private VpnConnectionState state;

        private string clientIp;
        private string serverIp;

        public VPNConnectionState(TimeSpan duration, long receivedBytes, long sendBytes, VpnConnectionState state, string clientIp, string serverIp)
        {
            this.duration = duration;
            this.receivedBytes = receivedBytes;
            this.sendBytes = sendBytes;
            this.state = state;
            this.clientIp = clientIp;
            this.serverIp = serverIp;
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
        }

        public Int64 ReceivedBytes
        {
            get
            {
                return receivedBytes;
            }
        }

        public Int64 SendBytes
        {
            get
            {
                return sendBytes;
            }
        }

        public VpnConnectionState State
        {
            get
            {
                return state;
            }
        }

        public string ClientIp
        {
            get
            {
                return clientIp;
            }
        }

        public string ServerIp
        {
            get
            {
                return serverIp;
            }
        }
    }
}
