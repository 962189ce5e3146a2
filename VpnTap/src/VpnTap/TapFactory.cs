/*
 * Carries out changes on TAP adapters described by TapAdapter records. Renaming and enabling each
 * go through WMI with a netsh fallback, adding an adapter uses the bundled insttap tool, and
 * updating or removing the driver uses a ddinst tool. The constructor fixes which ddinst
 * executable and which driver INF to use from the OS bitness and version, so Update and Remove
 * depend on it. Every external tool is started with the runas verb on Vista and later, awaited,
 * and judged by its exit code, with each step logged. Install and Update finish by renaming every
 * given adapter to its current NetConnectionID.
 */
using Serilog;
using System.Diagnostics;
using System.Runtime.InteropServices;

// ReSharper disable once CheckNamespace
namespace VpnTap
{
    public class TapFactory
    {
        private ILogger log = Log.ForContext(typeof(TapFactory));
        /// <summary>
        /// Holds a file name only; Update and Remove join it to the VPN folder under the
        /// application base directory.
        /// </summary>
        private String ddinst = "";
        /// <summary>
        /// A path relative to the VPN folder, which Update passes to ddinst.
        /// </summary>
        private String tapDriverInf = "";

        private String openVpnRegKey;

        // to distribute these on a new server:
        // pnputil -i -a drivers\ndis5\x86\OemWin2k.inf 
        // pnputil -i -a drivers\ndis5\x64\OemWin2k.inf 
        // pnputil -i -a drivers\ndis6\x86\OemVista.inf 
        // pnputil -i -a drivers\ndis6\x64\OemVista.inf 

        const string NDIS5_X86 = @"drivers\ndis5\x86\OemWin2k.inf";
        /// <summary>
        /// INF paths relative to the VPN folder: the ndis5 ones are used on XP and the ndis6 ones
        /// elsewhere.
        /// </summary>
        const string NDIS5_X64 = @"drivers\ndis5\x64\OemWin2k.inf";
        const string NDIS6_X86 = @"drivers\ndis6\x86\OemVista.inf";
        const string NDIS6_X64 = @"drivers\ndis6\x64\OemVista.inf";

        // these are the actual drivers (with ms signature), the above once fail in windows 7
        const string NDIS6_X86_WIN7 = @"drivers\ndis6\x86win7\OemVista.inf";
        const string NDIS6_X64_WIN7 = @"drivers\ndis6\x64win7\OemVista.inf";

        /// <summary>
        /// The constructor picks one of these two executables by OS bitness.
        /// </summary>
        const string DDINST_X64 = "ddinstx64.exe";
        const string DDINST_X86 = "ddinst.exe";


        /// <summary>
        /// Bitness comes from Is64BitOperatingSystem, so a 32-bit process on 64-bit Windows still
        /// gets the x64 tool. Example: 64-bit Windows with RtlGetVersion reporting 6.1 gets
        /// ddinstx64.exe and the x64win7 INF. One reporting 10.0 falls through to the plain ndis6
        /// x64 INF.
        /// </summary>
        public TapFactory()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                ddinst = DDINST_X64;
                // IsWinXP is tested first, so an XP system never reaches IsWin7 and always gets an
                // ndis5 INF.
                if (IsWinXP())
                {
                    tapDriverInf = NDIS5_X64;
                }
                else if (IsWin7())
                {
                    tapDriverInf = NDIS6_X64_WIN7;
                }
                else
                {
                    tapDriverInf = NDIS6_X64;
                }
            }
            else
            {
                ddinst = DDINST_X86;
                if (IsWinXP())
                {
                    tapDriverInf = NDIS5_X86;
                }
                else if (IsWin7())
                {
                    tapDriverInf = NDIS6_X86_WIN7;
                }
                else
                {
                    tapDriverInf = NDIS6_X86;
                }
            }
        }

        // ---------------------------------------------------------
        public bool RenameAdapter(TapAdapter adapter, string newName)
        {
            // XP uses netsh only. Elsewhere WMI is tried first and netsh runs whenever it reports
            // false, which includes any exception, since RenameAdapterByWMI catches them all.
            if(IsWinXP())
                return RenameAdapterByNetsh(adapter, newName);

            if (RenameAdapterByWMI(adapter, newName))
                return true;
            else
                return RenameAdapterByNetsh(adapter, newName);
        }

        // ---------------------------------------------------------
        public bool RenameAdapterByWMI(TapAdapter adapter, string newName)
        {
            // Sets NetConnectionID on the held WMI object and writes it back. A missing
            // ManagementObject, as in TapInspector's .NET fallback list, a null result from Put,
            // or any exception gives false.
            log.Information("Renaming TAP adapter {0} to {1} using wmi...", adapter.NetConnectionID, newName);
            try
            {
                if (adapter.ManagementObject != null)
                {
                    // Writing this property needs privileges enabled on the object's scope before
                    // Put.
                    adapter.ManagementObject.Scope.Options.EnablePrivileges = true;
                    adapter.ManagementObject.SetPropertyValue("NetConnectionID", newName);
                    if (adapter.ManagementObject.Put() == null)
                    {
                        log.Error("WMI put failed!");
                        return false;
                    }
                    log.Information("Rename ok!");
                    return true;
                }
                else
                {
                    log.Error("Missing management object! Rename failed!");
                    return false;
                }
            }
            catch (Exception e)
            {
                log.Error("Rename failed: {0}", e.Message);
                return false;
            }
        }

        // ---------------------------------------------------------
        public bool RenameAdapterByNetsh(TapAdapter adapter, string newName)
        {
            log.Information("Renaming TAP adapter {0} to {1} using netsh...", adapter.NetConnectionID, newName);
            var success = false;

            // Both names are placed between double quotes in the netsh arguments, so a quote in
            // either one is refused before any process starts.
            if (HasQuote(adapter.NetConnectionID) || HasQuote(newName))
            {
                log.Error("Rename failed: invalid adapter name");
                return false;
            }

            String args = $@"interface set interface name=""{adapter.NetConnectionID}"" newname=""{newName}""";

            //netsh interface set interface name="Local Area Connection * 11" newname="ALT_20"
            var startInfo = new ProcessStartInfo("netsh", args);
            var netProcess = new Process { StartInfo = startInfo };

            log.Information("netsh cmd: {0}", args);

            // Elevation is requested through runas on major version 6 and later.
            if (System.Environment.OSVersion.Version.Major >= 6)
                netProcess.StartInfo.Verb = "runas";
            try
            {
                success = netProcess.Start();
                if (success)
                {
                    netProcess.WaitForExit();
                    // Success needs both a started process and exit code 0.
                    success = (netProcess.ExitCode == 0);
                    log.Information("netsh exit code: {0}", success);
                }
                else
                {
                    log.Information("netsh start failed");
                    return false;
                }
            }
            catch (Exception e)
            {
                log.Error("Rename failed: {0}", e.Message);
                return false;
            }
            
            return success;
        }

        /// <summary>
        /// Starts insttap.exe add from the VPN folder and waits for it. The result is true once the
        /// process has started, because its exit code is only logged. A start failure or an
        /// exception returns false before the renaming loop runs.
        /// </summary>
        public bool Install(List<TapAdapter> adapterList)
        {
            log.Information("Installing new tap adapter...");
            var success = false;
            var proc = new Process();

            var insttapPath = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory ends with a separator, so appending "VPN/..." gives a valid path.
            if (insttapPath != null)
            {
                insttapPath += @"VPN/insttap.exe";
                log.Information(insttapPath ?? "");

                proc.StartInfo.FileName = insttapPath;
                proc.StartInfo.Arguments = "add";
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = true;
                
                
                if (System.Environment.OSVersion.Version.Major >= 6)
                    proc.StartInfo.Verb = @"runas";

                try
                {
                    success = proc.Start();
                    if (success)
                    {
                        proc.WaitForExit();
                        log.Information("insttap exit code: {0}", proc.ExitCode);
                    }
                    else
                    {
                        log.Error("Failed to start insttap");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    log.Error("Install failed: {0}", e.Message);
                    return false;
                }
            }

            // Each adapter is renamed to the name it already has, through RenameAdapter's
            // WMI-then-netsh path, and the results are not read.
            foreach (TapAdapter adapter in adapterList)
                RenameAdapter(adapter, adapter.NetConnectionID);

            log.Information("Installing TAP adapter ok...");
            return success;
        }

        /// <summary>
        /// Runs ddinst update on the INF chosen in the constructor and waits for it. Example on
        /// 64-bit Windows reporting 6.1: ddinstx64.exe receives update, then the quoted full path
        /// of drivers\ndis6\x64win7\OemVista.inf, then tap0901.
        /// </summary>
        public bool Update(List<TapAdapter> adapterList)
        {
            var success = false;
            log.Information("Updating tap adapter...");


            var proc = new Process();
            var ddinstPath = AppDomain.CurrentDomain.BaseDirectory + @"VPN/";
            if (ddinstPath != null)
            {
                proc.StartInfo.FileName = ddinstPath + ddinst;
                // The INF path is quoted so that a base directory containing spaces stays one
                // argument.
                var args = $"update \"{ddinstPath + tapDriverInf}\" tap0901";
                proc.StartInfo.Arguments = args;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = true;
                if (Environment.OSVersion.Version.Major >= 6)
                    proc.StartInfo.Verb = "runas";

                log.Information("ddinst path: {0}", proc.StartInfo.FileName);
                log.Information("ddinst args: {0}", proc.StartInfo.Arguments);
                try
                {
                    success = proc.Start();
                    if (success)
                    {
                        proc.WaitForExit();

                        // ddinst exit codes:
                        //   0    -> success, driver installed immediately
                        //   1    -> driver staged, takes effect after reboot
                        //   3010 -> ERROR_SUCCESS_REBOOT_REQUIRED
                        //   1641 -> ERROR_SUCCESS_REBOOT_INITIATED
                        // anything else is treated as a failure.
                        var exitCode = proc.ExitCode;
                        if (exitCode == 1 || exitCode == 3010 || exitCode == 1641)
                        {
                            log.Information("ddinst exit code: {0} - driver staged, restart required before it takes effect", exitCode);
                            success = true;
                        }
                        else
                        {
                            success = exitCode == 0;
                            log.Information("ddinst exit code: {0} ({1})", exitCode, success ? "ok" : "failed");
                        }
                    }
                    else
                    {
                        log.Error("Failed to start ddinst");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    log.Error("Update failed: {0}", e.Message);
                    return false;
                }
            }


            log.Information("Renaming adapter after add...");
            // Runs after any finished ddinst run, whatever its exit code, because only start
            // failures and exceptions return earlier.
            foreach (TapAdapter adapter in adapterList)
                RenameAdapter(adapter, adapter.NetConnectionID);

            log.Information("Update ok...");
            return success;
        }

        /// <summary>
        /// Removes a device by hardware ID with ddinst. An adapter without a HardwareID, such as
        /// one from the .NET fallback list, is refused before any process starts.
        /// </summary>
        public bool Remove(TapAdapter adapter)
        {
            var success = false;
            log.Information("Removing tap adapter...");
            if (adapter.HardwareID == "")
            {
                log.Information("No hardware id found!");
                return false;
            }


            var proc = new Process();

            var ddinstPath = AppDomain.CurrentDomain.BaseDirectory + @"VPN/";
            if (ddinstPath != null)
            {
                proc.StartInfo.FileName = ddinstPath + ddinst;
                // Example: a HardwareID of ROOT\NET\0000 gives the arguments /remove
                // @ROOT\NET\0000.
                var args = $"/remove @{adapter.HardwareID}";
                proc.StartInfo.Arguments = args;

                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = true;
                if (System.Environment.OSVersion.Version.Major >= 6)
                    proc.StartInfo.Verb = "runas";

                log.Information("ddinst path: {0}", proc.StartInfo.FileName);
                log.Information("ddinst args: {0}", proc.StartInfo.Arguments);
                try
                {
                    success = proc.Start();
                    if (success)
                    {
                        proc.WaitForExit();

                        // ddinst exit codes: 0 -> success, no reboot needed;
                        // 1 -> removal staged, completes after a restart.
                        // Anything else is a failure.
                        var exitCode = proc.ExitCode;
                        if (exitCode == 1)
                        {
                            log.Information("ddinst exit code: 1 - device removal is staged, it disappears after a restart");
                            success = true;
                        }
                        else
                        {
                            success = exitCode == 0;
                            log.Information("ddinst exit code: {0} ({1})", exitCode, success ? "ok" : "failed");
                        }
                    }
                    else
                    {
                        log.Error("Failed to start ddinst");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    log.Error("Remove failed: {0}", e.Message);
                    return false;
                }
            }

            log.Information("Remove TAP adapter done, result {0}", success);
            return success;
        }

        // ---------------------------------------------------------
        // Tries WMI enable (required on 64 bit vista and win 7, if XP we default to netsh only)
        public bool EnableTapAdapter(TapAdapter adapter)
        {
            // XP skips WMI; elsewhere netsh runs only when the WMI attempt returns false.
            if(IsWinXP())
                return EnableTapAdapterByNetsh(adapter);

            if (EnableTapAdapterByWMI(adapter))
                return true;
            else
                return EnableTapAdapterByNetsh(adapter);
        }

        // ---------------------------------------------------------
        public bool EnableTapAdapterByWMI(TapAdapter adapter)
        {
            // InvokeMethod returns the method's ReturnValue as a boxed object. The is not 0u
            // pattern matches only a boxed unsigned zero, so any other value or type counts as
            // failure.
            log.Information("Enabling TAP adapter {0} using wmi...", adapter.NetConnectionID);

            // Only a ReturnValue of 0 from Enable counts as success. Exceptions are not caught here,
            // so they bypass the netsh fallback in EnableTapAdapter.
            if (adapter.ManagementObject == null || adapter.ManagementObject.InvokeMethod("enable", null) is not 0u)
            {
                log.Information("Enabling TAP adapter failed...");
                return false;
            }
            log.Information("Enabling TAP adapter ok...");
            return true;
        }

        /// <summary>
        /// Enables the connection through netsh and refuses names that contain a double quote. True
        /// needs a started process and exit code 0.
        /// </summary>
        public bool EnableTapAdapterByNetsh(TapAdapter adapter)
        {
            var success = false;

            log.Information("Enabling TAP adapter {0} using netsh...", adapter.NetConnectionID);
            if (HasQuote(adapter.NetConnectionID))
            {
                log.Error("Enable failed: invalid adapter name");
                return false;
            }

            String args = $"interface set interface \"{adapter.NetConnectionID}\" enable";

            var startInfo = new ProcessStartInfo("netsh", args);
            var netProcess = new Process { StartInfo = startInfo };
            if (Environment.OSVersion.Version.Major >= 6)
                netProcess.StartInfo.Verb = "runas";

            log.Information("netsh cmd: {0}", args);
            try
            {
                success = netProcess.Start();
                if (success)
                {
                    netProcess.WaitForExit();
                    success = (netProcess.ExitCode == 0);
                    log.Information("netsh exit code: {0}", success);
                }
                else
                {
                    log.Error("Enable failed");
                    return false;
                }
            }
            catch (Exception e)
            {
                log.Error("Enable failed: {0}", e.Message);
                return false;
            }

           log.Information("Enabling TAP adapter ok...");
           return success;     
        }

        private static bool HasQuote(string? value)
        {
            // A null value counts as having no quote.
            return value != null && value.Contains('"');
        }

        private bool IsWinXP()
        {
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT            // XP and Vista are both PlatformID.Win32NT
                   && os.Version.Major == 5                    // XP is 5.1; Vista is 6.0, so this excludes Vista
                   && os.Version.Minor >= 1;                  // exclude win 2000
        }

        //https://support.microsoft.com/en-us/kb/2769827
        //RtlGetVersion
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OsVersionInfo
        {
            /// <summary>
            /// IsWin7 sets OsVersionInfoSize to the struct's marshalled size before the call. The
            /// field order and the 128-character Unicode buffer give the layout that RtlGetVersion
            /// fills.
            /// </summary>
            internal UInt32 OsVersionInfoSize;
            internal readonly UInt32 MajorVersion;
            internal readonly UInt32 MinorVersion;
            private readonly UInt32 BuildNumber;
            private readonly UInt32 PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            private readonly string CSDVersion;
        }

        /// <summary>
        /// Fills the struct with the running OS version; IsWin7 does not read the returned status
        /// code.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = true)]
        internal static extern UInt32 RtlGetVersion(ref OsVersionInfo versionInformation);

        /// <summary>
        /// True for any major version 6 reported by RtlGetVersion, so 6.0, 6.1, 6.2 and 6.3 all
        /// select the win7 INF in the constructor, while 10.0 does not.
        /// </summary>
        private bool IsWin7()
        {
            var os = new OsVersionInfo { OsVersionInfoSize = (uint)Marshal.SizeOf(typeof(OsVersionInfo)) };
            RtlGetVersion(ref os);
            log.Information($"Windows: {os.MajorVersion} {os.MinorVersion}");

            return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                os.MajorVersion == 6;

        }
    }
}
