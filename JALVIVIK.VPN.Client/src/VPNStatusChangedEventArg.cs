/*
 * Event argument for a state change, holding the new and the previous VpnConnectionState. The
 * constructor takes the new state first and the old one second. Both have the same enum type, so
 * swapped arguments still compile.
 */
using System;
using JALVIVIK.VPN.Client.Models;

namespace JALVIVIK.VPN.Client
{
    public class VPNStatusChangedEventArg : EventArgs
    {
        private VpnConnectionState newStatus;
        private VpnConnectionState oldStatus;

        public VPNStatusChangedEventArg(VpnConnectionState newStatus, VpnConnectionState oldStatus)
        {
            this.newStatus = newStatus;
            this.oldStatus = oldStatus;
        }

        public VpnConnectionState NewStatus
        {
            get
            {
                return newStatus;
            }
        }

        public VpnConnectionState OldStatus
        {
            get
            {
                return oldStatus;
            }
        }
    }
}
