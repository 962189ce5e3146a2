using System;
using System.Diagnostics;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using Microsoft.Win32;
using Serilog;

namespace JALVIVIK.VPN.Client.UserInterface;

/// <summary>
/// This static class provides methods to kill old openvpn client process left running on abnormal termination.
/// </summary>
public static class OVProcessCleanup
{
    static ILogger log = Log.ForContext(typeof(OVProcessCleanup));
    static string userKeyName = BLXCRegistry.GetUserKeyName();
    /// <summary>
    /// Write the current Process.Id in registry. This may raise an exception in case of access permission issues on Windows. This is OK.
    /// </summary>
    public static void WriteID(int id)
    {
        Registry.SetValue(userKeyName, "OVPID", id);
    }

    /// <summary>
    /// This method reads the Process.Id of an openvpn process left in memory after abnormal termination.
    /// </summary>
    /// <returns>Process.Id or -1 if an exception is raised.</returns>
    public static int ReadID()
    {
        try
        {
            return (int)Registry.GetValue(userKeyName,"OVPID", -1)!;
        }
        catch (Exception)
        {
            return -1;
        }
    }
    /// <summary>
    /// Kill the openvpn.exe process if it was found left in memory after the abnormal termination
    /// of the u-link.exe process.
    /// </summary>
    public static void KillByID() {
        int id = ReadID();
        // -1 marks "no recorded process", either from a cleared value or a failed read.
        if (-1==id) return;
        Process[] processes=Process.GetProcesses();
        foreach(Process process in processes)
        {
            // Matching the name as well as the ID avoids killing an unrelated process that reused
            // the recorded ID after a reboot.
            if(IsOpenVpn(process) && process.Id == id)
            {
                try {
                    process.Kill();
                }
                catch(Exception ex) {
                    log.Error("Exception while killing process: " + ex.Message);
                }
                // Process IDs are unique among running processes, so no further match is possible.
                break;
            }
        }
        // Cleared even when no process matched or the kill failed, so a stale ID is never retried.
        WriteID(-1);
    }

    /// <summary>
    /// By the process name; under Mono a managed program runs as "mono", so there its command line
    /// names it.
    /// </summary>
    private static bool IsOpenVpn(Process process)
    {
        try
        {
            return process.ProcessName.StartsWith("openvpn") || (process.ProcessName.StartsWith("mono") &&
                File.ReadAllText($"/proc/{process.Id}/cmdline").Split('\0').Any(arg => Path.GetFileName(arg).StartsWith("openvpn")));
        }
        catch (Exception)
        {
            return false;
        }
    }
}
