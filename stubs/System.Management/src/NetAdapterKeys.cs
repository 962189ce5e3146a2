// Stand-in part: the network adapter entries of the Windows registry (Mono-emulated here), shared by the
// System.Management stand-in (Win32_NetworkAdapter) and the insttap/ddinst/netsh stand-ins, which add, update,
// remove, rename and enable adapters in the same keys the client reads:
//   HKLM\SYSTEM\CurrentControlSet\Control\Class\{4d36e972-...}\NNNN   DriverDesc, DriverVersion, NetCfgInstanceId,
//                                                                      ComponentId, DeviceInstanceID
//   HKLM\SYSTEM\CurrentControlSet\Enum\<PNPDeviceID>                   Driver (= class key above), ConfigFlags
//   HKLM\SYSTEM\CurrentControlSet\Control\Network\{4D36E972-...}\{guid}\Connection   Name (the connection name)
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace WinStubs
{
    internal class NetAdapter
    {
        public string ClassIndex;
        public string Guid;
        public string Description;
        public string DriverVersion;
        public string ComponentId;
        public string PnpDeviceId;
        public string ConnectionName;
        public bool Enabled;
    }

    internal static class NetAdapterKeys
    {
        const string NetClass = "{4d36e972-e325-11ce-bfc1-08002be10318}";
        const string ClassKey = @"SYSTEM\CurrentControlSet\Control\Class\" + NetClass;
        const string EnumKey = @"SYSTEM\CurrentControlSet\Enum\";
        const string NetworkKey = @"SYSTEM\CurrentControlSet\Control\Network\" + NetClass;
        const int ConfigFlagDisabled = 0x1;

        /// <summary>The TAP driver the installer stand-ins put in place (hardware id tap0901).</summary>
        public const string TapDescription = "TAP-Windows Adapter V9";
        public const string TapComponentId = "tap0901";
        public const string TapDriverVersion = "9.24.2.601";

        public static List<NetAdapter> All()
        {
            var list = new List<NetAdapter>();
            using (RegistryKey cls = Open(ClassKey))
            {
                if (cls == null)
                    return list;
                foreach (string index in cls.GetSubKeyNames().OrderBy(n => n))
                {
                    using (RegistryKey k = Open(ClassKey + @"\" + index))
                    {
                        string guid = k?.GetValue("NetCfgInstanceId") as string;
                        if (guid == null)
                            continue;
                        var a = new NetAdapter
                        {
                            ClassIndex = index,
                            Guid = guid,
                            Description = k.GetValue("DriverDesc") as string,
                            DriverVersion = k.GetValue("DriverVersion") as string,
                            ComponentId = k.GetValue("ComponentId") as string,
                            PnpDeviceId = k.GetValue("DeviceInstanceID") as string,
                        };
                        using (RegistryKey e = Open(EnumKey + a.PnpDeviceId))
                            a.Enabled = ((e?.GetValue("ConfigFlags") as int? ?? 0) & ConfigFlagDisabled) == 0;
                        using (RegistryKey c = Open(ConnectionKey(guid)))
                            a.ConnectionName = c?.GetValue("Name") as string;
                        list.Add(a);
                    }
                }
            }
            return list;
        }

        /// <summary>Adds an adapter with a new guid, device node and connection name, enabled, as a driver install does.</summary>
        public static NetAdapter Add(string description, string componentId, string driverVersion)
        {
            List<NetAdapter> existing = All();
            string index = NextFree(ClassKey, existing.Select(a => a.ClassIndex));
            string pnp = @"ROOT\NET\" + NextFree(EnumKey + @"ROOT\NET", Enumerable.Empty<string>());
            string name = Enumerable.Range(1, 1000).Select(n => n == 1 ? "Ethernet" : "Ethernet " + n)
                .First(n => !existing.Any(a => string.Equals(a.ConnectionName, n, StringComparison.OrdinalIgnoreCase)));
            var adapter = new NetAdapter
            {
                ClassIndex = index,
                Guid = "{" + System.Guid.NewGuid().ToString().ToUpperInvariant() + "}",
                Description = description,
                DriverVersion = driverVersion,
                ComponentId = componentId,
                PnpDeviceId = pnp,
                ConnectionName = name,
                Enabled = true
            };
            using (RegistryKey k = Open(ClassKey + @"\" + index, true))
            {
                k.SetValue("DriverDesc", description);
                k.SetValue("DriverVersion", driverVersion);
                k.SetValue("NetCfgInstanceId", adapter.Guid);
                k.SetValue("ComponentId", componentId);
                k.SetValue("DeviceInstanceID", pnp);
            }
            using (RegistryKey e = Open(EnumKey + pnp, true))
            {
                e.SetValue("Driver", NetClass + @"\" + index);
                e.SetValue("ConfigFlags", 0);
            }
            using (RegistryKey c = Open(ConnectionKey(adapter.Guid), true))
            {
                c.SetValue("Name", name);
                c.SetValue("PnPInstanceId", pnp);
            }
            return adapter;
        }

        public static void Remove(NetAdapter adapter)
        {
            Registry.LocalMachine.DeleteSubKeyTree(ClassKey + @"\" + adapter.ClassIndex, false);
            Registry.LocalMachine.DeleteSubKeyTree(EnumKey + adapter.PnpDeviceId, false);
            Registry.LocalMachine.DeleteSubKeyTree(NetworkKey + @"\" + adapter.Guid, false);
        }

        /// <summary>False when another adapter already carries the name: connection names are unique.</summary>
        public static bool Rename(NetAdapter adapter, string newName)
        {
            if (string.IsNullOrWhiteSpace(newName) || All().Any(a => a.Guid != adapter.Guid &&
                    string.Equals(a.ConnectionName, newName, StringComparison.OrdinalIgnoreCase)))
                return false;
            using (RegistryKey c = Open(ConnectionKey(adapter.Guid), true))
                c.SetValue("Name", newName);
            adapter.ConnectionName = newName;
            return true;
        }

        public static void SetEnabled(NetAdapter adapter, bool enabled)
        {
            using (RegistryKey e = Open(EnumKey + adapter.PnpDeviceId, true))
            {
                int flags = e.GetValue("ConfigFlags") as int? ?? 0;
                e.SetValue("ConfigFlags", enabled ? flags & ~ConfigFlagDisabled : flags | ConfigFlagDisabled);
            }
            adapter.Enabled = enabled;
        }

        public static void SetDriverVersion(NetAdapter adapter, string version)
        {
            using (RegistryKey k = Open(ClassKey + @"\" + adapter.ClassIndex, true))
                k.SetValue("DriverVersion", version);
            adapter.DriverVersion = version;
        }

        /// <summary>
        /// Mono's Registry.GetValue never closes the keys it opens, and an open key keeps the values this process
        /// first read (and its folder, even once another process deleted it); opening and closing the key once drops
        /// that copy, so the key opened next shows what the other processes wrote.
        /// </summary>
        static RegistryKey Open(string key, bool create = false)
        {
            Registry.LocalMachine.OpenSubKey(key)?.Close();
            return create ? Registry.LocalMachine.CreateSubKey(key) : Registry.LocalMachine.OpenSubKey(key);
        }

        static string ConnectionKey(string guid) => NetworkKey + @"\" + guid + @"\Connection";

        static string NextFree(string key, IEnumerable<string> taken)
        {
            using (RegistryKey k = Open(key))
            {
                var used = new HashSet<string>(taken.Concat(k?.GetSubKeyNames() ?? new string[0]), StringComparer.OrdinalIgnoreCase);
                return Enumerable.Range(0, 10000).Select(n => n.ToString("D4")).First(n => !used.Contains(n));
            }
        }
    }
}
