using System.Net.NetworkInformation;
using System.Management;

namespace VpnTap
{
    /// <summary>
    /// Reflects a TAP adapter
    /// </summary>
    public class TapAdapter
    {
        /// <summary>
        /// Only 0 is treated as disabled by the checks. Lists built without WMI store 7 here, so
        /// those adapters always count as active.
        /// </summary>
        public int NetConnectionStatus = 0;
        public string Version = "";
        public string Name = "";
        public string Description = "";
        public string NetConnectionID = "";
        public string HardwareID = "";
        /// <summary>
        /// Left empty by the non-WMI enumeration, just like HardwareID, Version and Name.
        /// </summary>
        public string Guid =  "";

        /// <summary>
        /// The network interface of an adapter, not present if adapter is disabled
        /// </summary>
        public NetworkInterface? NetworkInterface = null; 
        
        /// <summary>
        /// The management object, not present if the adapter list was built
        /// without WMI.
        /// </summary>
        public ManagementObject? ManagementObject = null;
    }
}
