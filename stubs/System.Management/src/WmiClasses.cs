// Stand-in for the WMI classes the client queries (Mono has no WMI): Win32_NetworkAdapter from the adapter
// entries in the (Mono-emulated) registry, Win32_BIOS/ComputerSystem/Processor/OperatingSystem from /sys and /proc.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using WinStubs;

namespace System.Management
{
    internal static class WmiClasses
    {
        const ushort Disconnected = 0, MediaDisconnected = 7;
        const uint AccessDenied = 5;

        public static IEnumerable<ManagementObject> Instances(string className, ManagementScope scope)
        {
            IEnumerable<Dictionary<string, object>> rows;
            switch (className.ToLowerInvariant())
            {
                case "win32_networkadapter":
                    // Status is only 0 or 7 here, never 2 (connected) as Windows reports for an
                    // adapter in use.
                    rows = NetAdapterKeys.All().Select(a => new Dictionary<string, object>
                    {
                        ["Name"] = a.Description,
                        ["Description"] = a.Description,
                        ["PNPDeviceID"] = a.PnpDeviceId,
                        ["NetConnectionID"] = a.ConnectionName,
                        // An enabled TAP adapter without a VPN connection reports "media disconnected".
                        ["NetConnectionStatus"] = a.Enabled ? MediaDisconnected : Disconnected,
                        ["GUID"] = a.Guid
                    });
                    break;
                case "win32_bios":
                    rows = new[] { new Dictionary<string, object>
                    {
                        ["Manufacturer"] = Dmi("bios_vendor"),
                        ["Name"] = Dmi("bios_version"),
                        ["Version"] = Dmi("bios_version"),
                        ["ReleaseDate"] = DateTime.TryParseExact(Dmi("bios_date"), "MM/dd/yyyy", CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out DateTime date) ? date.ToString("yyyyMMddHHmmss") + ".000000+000" : null
                    } };
                    break;
                case "win32_computersystem":
                    rows = new[] { new Dictionary<string, object>
                    {
                        ["Manufacturer"] = Dmi("sys_vendor"),
                        ["Model"] = Dmi("product_name")
                    } };
                    break;
                case "win32_processor":
                    rows = Processors();
                    break;
                case "win32_operatingsystem":
                    Dictionary<string, string> mem = ProcFields("/proc/meminfo").FirstOrDefault() ?? new Dictionary<string, string>();
                    rows = new[] { new Dictionary<string, object>
                    {
                        ["TotalVisibleMemorySize"] = Kilobytes(mem, "MemTotal"),
                        ["FreePhysicalMemory"] = Kilobytes(mem, "MemAvailable")
                    } };
                    break;
                default:
                    // An unknown class throws ArgumentException here, where WMI fails the query
                    // with a ManagementException.
                    throw new ArgumentException("Invalid class: " + className);
            }
            return rows.Select(r => new ManagementObject(className, r, scope)).ToList();
        }

        public static bool Put(ManagementObject obj)
        {
            NetAdapter adapter = FindAdapter(obj);
            if (adapter == null)
                return false;
            string name = obj["NetConnectionID"] as string;
            try
            {
                return name == adapter.ConnectionName || NetAdapterKeys.Rename(adapter, name);
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static object InvokeMethod(ManagementObject obj, string methodName)
        {
            NetAdapter adapter = FindAdapter(obj);
            if (adapter == null || !string.Equals(methodName, "Enable", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Not found: " + obj.ClassName + "." + methodName);
            try
            {
                NetAdapterKeys.SetEnabled(adapter, true);
                return 0u;
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException)
            {
                return AccessDenied;
            }
        }

        static NetAdapter FindAdapter(ManagementObject obj)
        {
            if (!string.Equals(obj.ClassName, "Win32_NetworkAdapter", StringComparison.OrdinalIgnoreCase))
                return null;
            return NetAdapterKeys.All().FirstOrDefault(a => a.Guid == obj["GUID"] as string);
        }

        static IEnumerable<Dictionary<string, object>> Processors()
        {
            // One instance per physical package, as WMI lists one per socket.
            return ProcFields("/proc/cpuinfo")
                .GroupBy(p => p.TryGetValue("physical id", out string id) ? id : "0")
                .Select(package => new Dictionary<string, object>
                {
                    ["Name"] = package.Select(p => p.TryGetValue("model name", out string n) ? n : null).FirstOrDefault(n => n != null),
                    ["NumberOfCores"] = (uint)package.Select(p => p.TryGetValue("core id", out string c) ? c : p["processor"]).Distinct().Count(),
                    ["NumberOfLogicalProcessors"] = (uint)package.Count()
                });
        }

        /// <summary>"key : value" lines, one dictionary per blank-line separated block.</summary>
        static List<Dictionary<string, string>> ProcFields(string file)
        {
            var blocks = new List<Dictionary<string, string>>();
            var current = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file).Append(""))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    current[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                else if (line.Trim() == "" && current.Count > 0)
                {
                    blocks.Add(current);
                    current = new Dictionary<string, string>();
                }
            }
            return blocks;
        }

        static object Kilobytes(Dictionary<string, string> mem, string field)
        {
            return mem.TryGetValue(field, out string v) && ulong.TryParse(v.Split(' ')[0], out ulong kb) ? kb : (object)null;
        }

        static string Dmi(string field)
        {
            string file = "/sys/class/dmi/id/" + field;
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }
    }
}
