// Stand-in for the TAP driver installer VPN/insttap.exe: "add" installs one more TAP-Windows adapter (new guid,
// device node, connection name, driver version) in the adapter entries of the Mono-emulated registry. Exit 0 = done.
using System;

namespace WinStubs
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1 || args[0] != "add")
            {
                Console.Error.WriteLine("usage: insttap add");
                return 1;
            }
            NetAdapter a = NetAdapterKeys.Add(NetAdapterKeys.TapDescription, NetAdapterKeys.TapComponentId, NetAdapterKeys.TapDriverVersion);
            Console.WriteLine($"Added {a.Description} {a.DriverVersion} as \"{a.ConnectionName}\" {a.Guid} ({a.PnpDeviceId})");
            return 0;
        }
    }
}
