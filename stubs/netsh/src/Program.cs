// Stand-in for Windows' netsh, the two commands the client runs, on the adapter entries of the Mono-emulated registry:
//   interface set interface name="<name>" newname="<new name>"   renames a connection
//   interface set interface "<name>" enable                     enables an adapter
// Copied as "netsh" beside the program: Mono finds a bare program name in the working directory, which is the
// program's folder when it is started as its README says. Exit 0 = done, 1 = failed.
using System;
using System.Linq;

namespace WinStubs
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 5 || !args.Take(3).SequenceEqual(new[] { "interface", "set", "interface" }))
                return Fail("usage: netsh interface set interface name=\"<name>\" newname=\"<new name>\" | \"<name>\" enable");
            string name = args[3].StartsWith("name=") ? args[3].Substring(5) : args[3];
            NetAdapter adapter = NetAdapterKeys.All()
                .FirstOrDefault(a => string.Equals(a.ConnectionName, name, StringComparison.OrdinalIgnoreCase));
            if (adapter == null)
                return Fail($"No interface \"{name}\"");
            if (args[4].StartsWith("newname="))
            {
                string newName = args[4].Substring(8);
                return NetAdapterKeys.Rename(adapter, newName) ? 0 : Fail($"Can't rename \"{name}\": \"{newName}\" is taken");
            }
            if (args[4] == "enable")
            {
                NetAdapterKeys.SetEnabled(adapter, true);
                return 0;
            }
            return Fail("unknown setting " + args[4]);
        }

        static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
    }
}
