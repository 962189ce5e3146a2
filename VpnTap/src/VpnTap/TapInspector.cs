using System.Net.NetworkInformation;
using System.Management;
using Microsoft.Win32;
using System;
using Serilog;
using System.Collections.Generic;

namespace VpnTap
{
    /// <summary>
    /// Inspects the tap adapters in windows and presents information aobut them
    /// </summary>
    public class TapInspector
    {
        private ILogger log = Log.ForContext<TapInspector>();

        private List<TapAdapter> currentAdapter = new List<TapAdapter>();

        /// <summary>
        /// Get the current list of tap adapters in the system
        /// </summary>
        public List<TapAdapter> Adapter
        {
            get { return currentAdapter; }
        }

        /// <summary>
        /// True if the last UpdateAdapter() call could not enumerate adapters
        /// through the WMI management object and had to fall back to the .NET
        /// network interface list. That fallback reports every TAP interface as
        /// enabled even when Windows disabled it, which breaks the adapter
        /// state checks built on top of this.
        /// </summary>
        public bool UsedFallbackEnumeration { get; private set; } = false;

        /// <summary>
        /// Builds the adapter list, preferring WMI and falling back to System.Net when the WMI
        /// query throws.
        /// </summary>
        public void UpdateAdapter()
        {
            // Reset on every call so the flag describes only the latest enumeration.
            UsedFallbackEnumeration = false;
            if (!UpdateAdapterWithWMI())
            {
                UsedFallbackEnumeration = true;
                UpdateAdapterWithNet();
            }
        }

        /// <summary>
        /// Updates the list of tap adapters
        /// </summary>
        public bool UpdateAdapterWithWMI()
        {
            log.Information("Updating adapter list with WMI ...");
            // Cleared first, so a failed WMI attempt leaves an empty or partial list for the
            // fallback to replace.
            currentAdapter.Clear();
            try
            {
                ManagementScope scope = new ManagementScope(@"\\.\ROOT\cimv2");
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapter WHERE Description LIKE '%TAP-%'");
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                using ManagementObjectCollection queryCollection = searcher.Get();
                foreach (ManagementObject mo in queryCollection)
                {
                    log.Information("Found adapter: {0}", mo["Description"].ToString());
                    // Adapters whose description contains "OpenVPN Connect" are skipped by both
                    // enumerations.
                    if (mo["Description"].ToString().Contains("TAP-Win") &&
                        !(mo["Description"].ToString().Contains("OpenVPN Connect")))
                    {
                        string deviceName = "";
                        string netEnum = mo["PNPDeviceID"].ToString();
                        string tapVersion = "";

                        deviceName = mo["Name"].ToString();
                        NetworkInterface tapInterface;
                        // Null for disabled adapters, because GetAllNetworkInterfaces does not
                        // list them.
                        tapInterface = GetNetworkInterface(mo["NetConnectionID"].ToString());

                        GetVersion(netEnum, out tapVersion);

                        TapAdapter tapAdapter = new TapAdapter();
                        tapAdapter.NetworkInterface = tapInterface;
                        tapAdapter.Version = tapVersion;
                        tapAdapter.Name = deviceName;
                        tapAdapter.Description = mo["Description"].ToString();
                        tapAdapter.NetConnectionID = mo["NetConnectionID"].ToString();
                        tapAdapter.NetConnectionStatus = Convert.ToInt32(mo["NetConnectionStatus"].ToString());
                        tapAdapter.ManagementObject = mo;
                        tapAdapter.HardwareID = netEnum;
                        // GUID can be null in WMI, so an empty string is stored instead.
                        tapAdapter.Guid = mo["GUID"] == null ? "" : mo["GUID"].ToString();

                        log.Information("Adding adapter: {0} to list.", tapAdapter.NetConnectionID);
                        currentAdapter.Add(tapAdapter);
                    }
                }
            } catch (Exception e)
            {
                log.Error("Error while getting adapter infos with WMI: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates the list of tap adapters
        /// </summary>
        public bool UpdateAdapterWithNet()
        {
            log.Information("Updating adapter list with .net ...");
            currentAdapter.Clear();
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.Description.Contains("TAP-Win") && !(adapter.Description.Contains("OpenVPN Connect")))
                    {
                        TapAdapter tapAdapter = new TapAdapter();
                        tapAdapter.NetworkInterface = null;
                        tapAdapter.Version = "";
                        tapAdapter.Name = "";
                        tapAdapter.Description = adapter.Description;
                        tapAdapter.NetConnectionID = adapter.Name;
                        // 7 is nonzero, so IsAdapterActive reports these adapters as active even
                        // when they are disabled.
                        tapAdapter.NetConnectionStatus = 7;
                        tapAdapter.ManagementObject = null;
                        tapAdapter.HardwareID = "";
                        tapAdapter.Guid = "";

                        log.Information("Adding adapter: {0} to list.", tapAdapter.NetConnectionID);
                        currentAdapter.Add(tapAdapter);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Error while getting adapter infos with .net: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when no interface has the name, which includes every disabled adapter.
        /// </summary>
        protected NetworkInterface GetNetworkInterface(string name)
        {
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.Name == name)
                {
                    return netInterface;
                }
            }

            return null;
        }

        private bool GetVersion(string netEnum, out string version)
        {
            version = "";

            try
            {
                string driver = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + netEnum, "Driver", "");
                version = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\" + driver, "DriverVersion", "");
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if the adapter is enabled or disabled
        ///
        /// Can't use the reported network interface, because it doesn't
        /// contain the disabled interfaces.
        /// </summary>
        /// <param name="adapter"></param>
        /// <returns></returns>
        public bool IsAdapterActive(TapAdapter adapter)
        {
            // Only status 0 counts as inactive. Every other NetConnectionStatus value is treated
            // as active.
            if (adapter.NetConnectionStatus == 0)
            {
                return false;
            }

            return true;
        }

        ///
        /// <param name="minTapVersion">The minimum required version of tap driver</param>
        /// <returns></returns>
        public bool CheckTapVersion(string tapVersion, string minTapVersion)
        {  
            // Unlike TapCheck, an empty, unparsable or missing version is accepted.
            if (string.IsNullOrWhiteSpace(tapVersion))
            {
                log.Information("Can't find tap version... ok");
                return true;
            }

            Version curVersion;
            if (!System.Version.TryParse(tapVersion, out curVersion))
            {
                //Given the tap version is unparsable lets not block it in case the future allows unparsable versions to be ok
                log.Error("Adapter tap version '"+tapVersion+"' is not a valid version, treating as ok");
                return true;
            }


            Version minVersion;
            if (!System.Version.TryParse(minTapVersion, out minVersion))
            {
                log.Error("Required tap version '" + minTapVersion + "' is not a valid version, treating adapter as ok");
                return true;
            }

            return curVersion >= minVersion;
        }
    }
}
