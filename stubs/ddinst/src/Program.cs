// Stand-in for the TAP driver tool VPN/ddinst.exe (also copied as ddinstx64.exe), working on the adapter entries of
// the Mono-emulated registry:
//   update "<inf>" <hardware id>   puts the bundled driver version on every adapter of that hardware id
//   /remove @<PNP device id>       removes that adapter
// Exit 0 = done, 2 = no matching adapter or bad arguments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WinStubs
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "update")
            {
                List<NetAdapter> matching = NetAdapterKeys.All()
                    .Where(a => string.Equals(a.ComponentId, args[2], StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (NetAdapter a in matching)
                {
                    NetAdapterKeys.SetDriverVersion(a, NetAdapterKeys.TapDriverVersion);
                    Console.WriteLine($"Updated \"{a.ConnectionName}\" to driver {a.DriverVersion} from {args[1]}");
                }
                return matching.Count > 0 ? 0 : Fail("no device matches " + args[2]);
            }
            if (args.Length == 2 && args[0] == "/remove" && args[1].StartsWith("@"))
            {
                string id = args[1].Substring(1);
                // Mono splits a started program's arguments as a Unix shell does, so an unquoted
                // ROOT\NET\0000 arrives as ROOTNET0000: either form names the device.
                NetAdapter adapter = NetAdapterKeys.All().FirstOrDefault(a =>
                    string.Equals(a.PnpDeviceId, id, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(a.PnpDeviceId?.Replace("\\", ""), id, StringComparison.OrdinalIgnoreCase));
                if (adapter == null)
                    return Fail("no device " + id);
                NetAdapterKeys.Remove(adapter);
                Console.WriteLine($"Removed \"{adapter.ConnectionName}\" ({adapter.PnpDeviceId})");
                return 0;
            }
            return Fail("usage: ddinst update \"<inf>\" <hardware id> | ddinst /remove @<device id>");
        }

        static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 2;
        }
    }
}
