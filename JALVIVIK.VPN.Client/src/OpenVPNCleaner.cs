using System;
using System.Diagnostics;
using System.IO;
using Serilog;

namespace JALVIVIK.VPN.Client
{
    /// <summary>
    /// Ends openvpn processes (by the file name of the context's openvpn path) left running (by an earlier session
    /// that did not shut down), so they hold no adapter or management port when a new one starts.
    /// </summary>
    public class OpenVPNCleaner
    {
        private static ILogger log = Log.ForContext(typeof(OpenVPNCleaner));

        VpnSessionContext context = null;

        public OpenVPNCleaner(VpnSessionContext context)
        {
            this.context = context;
        }

        public void CleanUpProcesses()
        {
            if (string.IsNullOrEmpty(context.OpenVpnPath))
                return;

            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(context.OpenVpnPath)))
            {
                try
                {
                    log.Information("Ending leftover openvpn process {0}", process.Id);
                    process.Kill();
                    process.WaitForExit(4000);
                }
                catch (Exception e)
                {
                    log.Warning("Could not end openvpn process {0}: {1}", process.Id, e.Message);
                }
                finally
                {
                    process.Dispose();
                }
            }
        }
    }
}
