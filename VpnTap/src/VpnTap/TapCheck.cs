/*
 * Checks that a TAP network adapter with a requested connection name and a minimum driver version
 * is present and enabled, and tries to bring the machine into that state when it is not.
 * StartCheck launches a worker thread running checkLoop, which repeatedly calls CheckAdapters and
 * reacts to the checkState value that CheckAdapters leaves behind. CheckAdapters gathers TAP
 * adapters through WMI plus registry driver data. It then accepts a correctly named adapter,
 * enables it, renames another qualifying adapter to the requested name, or runs the bundled
 * installer once. The outcome ends the process through Environment.Exit with code 0 for OK and 2
 * for ERROR.
 */
using JALVIVIK.VPN.TAP.Modules;
using Microsoft.Win32;
using Serilog;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace VpnTap
{
    public class TapCheck
    {
        private readonly ILogger log = Log.ForContext(typeof(TapCheck));

        /// <summary>
        /// Set by each CheckAdapters call from whether the Path value exists, and stays false until
        /// the first check.
        /// </summary>
        private bool bOpenVPNFound;
        private const string strOpenVPNKey32 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\velretro\\OpenVPN";
        private const string strOpenVPNKeyWoW64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\velretro\OpenVPN";
        private const string strTapKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\Root\NET\0000";
        private const string strTapAdapterName = "TAP-Win32 Adapter V9";
        /// <summary>
        /// Chosen once in the constructor. CheckAdapters reads its Path value to decide whether to
        /// go on at all, and GetTapAdapterPath reads its default value for installs older than 2.3.
        /// </summary>
        private string strOpenVPNKey;
        /// <summary>
        /// CheckAdapters adds one entry per WMI adapter whose Description contains TAP-Win. The
        /// list is appended to and not cleared between calls, so later passes also walk entries
        /// kept from earlier calls.
        /// </summary>
        private List<TapAdapter> adapterList = new List<TapAdapter>();
        private Thread tapCheckThread;
        /// <summary>
        /// Written only by CheckAdapters, and read by checkLoop and by the CheckState property,
        /// with no locking between the worker thread and other callers.
        /// </summary>
        private TapCheckState checkState;
        private string adapterName;
        private string minTapVersion;
        /// <summary>
        /// Limits Install to one run per instance: if no adapter qualifies after an install already
        /// ran, CheckAdapters reports ERROR instead of installing again.
        /// </summary>
        private bool tapInstalled = false;

        public TapCheck(string adapterName, string minTapVersion)
        {
            // An 8-byte pointer means a 64-bit process, whose view of SOFTWARE differs from a
            // 32-bit one. So the Wow6432Node key is tried first, and the native key is used when
            // that key has no Path value.
            if (IntPtr.Size == 8)
            {
                strOpenVPNKey = strOpenVPNKeyWoW64;
                if ((string)Registry.GetValue(strOpenVPNKey, "Path", null) == null)
                    strOpenVPNKey = strOpenVPNKey32;
            }
            else
                strOpenVPNKey = strOpenVPNKey32;

            // Allow caller to explicitly tell us which adapter and version
            // they want to use (e.g. to support multiple ALT_* channels).
            this.adapterName = adapterName;
            this.minTapVersion = minTapVersion;
        }

        /// <summary>
        /// The thread is created with default settings, which makes it a foreground thread. Each
        /// further call starts another loop sharing the same state.
        /// </summary>
        public void StartCheck()
        {
            tapCheckThread = new Thread(checkLoop);
            tapCheckThread.Start();
        }

        public TapCheckState CheckState
        {
            get { return checkState; }
        }

        private void checkLoop()
        {
            // Number of extra checks granted once a repair was reported. Trace: while the state is
            // REPAIRED the loop calls CheckAdapters with waitCheck going 3→2, 2→1 and 1→0. If the
            // state is still REPAIRED on the next pass, the loop returns and the thread ends
            // without calling Environment.Exit.
            int waitCheck = 3;
            while(true)
            {
                // The state only changes inside CheckAdapters. If a call leaves it untouched (an
                // adapter was just enabled), the loop calls it again straight away.
                switch (checkState)
                {
                    // Ends the whole process with exit code 2, not only this thread, so an ERROR
                    // set by any CheckAdapters call is final.
                    case TapCheckState.ERROR:
                        {
                            Environment.Exit(2);
                            return;
                        }
                    // Exit code 0 reports success to whatever started the process.
                    case TapCheckState.OK:
                        {
                            Environment.Exit(0);
                            return;
                        }

                    // No call limit applies here, unlike the REPAIRED branch, and there is no
                    // delay between calls.
                    case TapCheckState.UNKOWN:
                        {
                            CheckAdapters();
                            break;
                        }
                    case TapCheckState.REPAIRED:
                        {
                            if (waitCheck <= 0)
                                return;
                            waitCheck--;
                            CheckAdapters();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Reports only through checkState and returns nothing, so the caller reads the state
        /// afterwards. It is public, so it can run a single check without the loop, but then
        /// nothing exits the process.
        /// </summary>
        public void CheckAdapters()
        {
            string strTapName = adapterName;

            // A missing Path value means OpenVPN is not installed, which ends the check with ERROR.
            if ((string)Registry.GetValue(strOpenVPNKey, "Path", null) == null)
            {
                bOpenVPNFound = false;
                checkState = TapCheckState.ERROR;
                return;
            }
            else
                bOpenVPNFound = true;

            // The WQL LIKE filter is broad; the loop below narrows it to descriptions containing
            // TAP-Win.
            ManagementScope scope = new ManagementScope(@"\\.\ROOT\cimv2");
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapter WHERE Description LIKE '%TAP-%'");
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            using ManagementObjectCollection queryCollection = searcher.Get();
            foreach (ManagementObject mo in queryCollection)
            {
                if (mo["Description"].ToString().Contains("TAP-Win"))
                {
                    string deviceName = "";
                    string netEnum = mo["PNPDeviceID"].ToString();
                    string strTapVersion = "";

                    deviceName = mo["Name"].ToString();
                    NetworkInterface? tapInterface;
                    // Null when no entry of GetAllNetworkInterfaces carries this connection name.
                    // The first pass below treats null as an adapter that has to be enabled.
                    tapInterface = GetNetworkInterface(mo["NetConnectionID"].ToString());

                    // The version stays empty when the registry values are missing, and
                    // CheckTapVersion does not accept it.
                    GetVersion(netEnum, out strTapVersion);

                    TapAdapter tapAdapter = new TapAdapter();
                    tapAdapter.NetworkInterface = tapInterface;
                    tapAdapter.Version = strTapVersion;
                    tapAdapter.Name = deviceName;
                    tapAdapter.Description = mo["Description"].ToString();
                    tapAdapter.NetConnectionID = mo["NetConnectionID"].ToString();
                    // The second pass compares this against 0 to decide whether the adapter must
                    // be enabled before it is renamed.
                    tapAdapter.NetConnectionStatus = Convert.ToInt32(mo["NetConnectionStatus"].ToString());
                    // Kept so that later steps can call WMI methods and write properties on the
                    // same instance.
                    tapAdapter.ManagementObject = mo;

                    adapterList.Add(tapAdapter);
                }
            }

            // First pass: an adapter already carrying the requested name with an acceptable
            // version. If it is enabled, the result is OK. If it is disabled, it is enabled and
            // the method returns, leaving the state unchanged so the loop checks again, unless the
            // enable throws or the interface still cannot be found.
            foreach (TapAdapter tapAdapter in adapterList)
            {
                // Exact, case-sensitive comparison with the requested name. An adapter with that
                // name but a version below minTapVersion is skipped here and also fails the
                // version test of the second pass.
                if (tapAdapter.NetConnectionID == strTapName)
                {
                    if (CheckTapVersion(tapAdapter.Version))
                    {
                        if (tapAdapter.NetworkInterface == null)
                        {
                            if (tapAdapter.ManagementObject != null)
                            {
                                try
                                {
                                    // XP goes through netsh, and later systems call the WMI Enable
                                    // method. Activate returns false without enabling anything
                                    // when the name contains a double quote, and the lookup below
                                    // then decides the state.
                                    if (IsWinXP())
                                        Activate(tapAdapter.NetConnectionID);
                                    else
                                        tapAdapter.ManagementObject.InvokeMethod("enable", null);
                                    // Looks the interface up again after enabling. When it is now
                                    // found, the method returns with the state unchanged and this
                                    // list entry now holds the interface, so the next loop pass
                                    // reaches the OK branch.
                                    tapAdapter.NetworkInterface = GetNetworkInterface(tapAdapter.NetConnectionID);
                                    if (tapAdapter.NetworkInterface == null)
                                        checkState = TapCheckState.ERROR;
                                    return;
                                }
                                catch (Exception)
                                {
                                    checkState = TapCheckState.ERROR;
                                    return;
                                }
                            }
                            else
                                return;
                        }
                        else
                        {
                            checkState = TapCheckState.OK;
                            return;
                        }
                    }
                }
            }

            // Second pass: the first adapter whose WMI Name starts with TAP- and whose version
            // qualifies is taken over under the requested name, whatever its current connection
            // name. Every branch returns, so at most one adapter changes per call.
            foreach (TapAdapter tapAdapter in adapterList)
            {
                if (tapAdapter.Name.StartsWith("TAP-") && CheckTapVersion(tapAdapter.Version))
                {
                    // Status 0 means the adapter is enabled first, and its interface must be
                    // visible under the old name before the rename is attempted.
                    if (tapAdapter.NetConnectionStatus == 0)
                    {
                        try
                        {
                            if (IsWinXP())
                                Activate(tapAdapter.NetConnectionID);
                            else
                                tapAdapter.ManagementObject.InvokeMethod("enable", null);
                        }
                        catch (Exception)
                        {
                            checkState = TapCheckState.ERROR;
                            return;
                        }

                        tapAdapter.NetworkInterface = GetNetworkInterface(tapAdapter.NetConnectionID);
                        if (tapAdapter.NetworkInterface == null)
                        {
                            checkState = TapCheckState.ERROR;
                            return;
                        }

                        // On XP the rename goes through netsh and the state stays unchanged. The
                        // loop therefore runs the check again, and the first pass then sees the
                        // new name. Rename's result is not read.
                        if (IsWinXP())
                        {
                            Rename(tapAdapter.NetConnectionID, strTapName);
                            return;
                        }
                        else
                        {
                            try
                            {
                                if (tapAdapter.ManagementObject != null)
                                {
                                    // Writing NetConnectionID needs privileges enabled on the
                                    // scope before SetPropertyValue and Put. Put returns the path
                                    // of the written object, and a null result counts as failure.
                                    tapAdapter.ManagementObject.Scope.Options.EnablePrivileges = true;
                                    tapAdapter.ManagementObject.SetPropertyValue("NetConnectionID", strTapName);
                                    if (tapAdapter.ManagementObject.Put() == null)
                                        checkState = TapCheckState.ERROR;
                                    else
                                        checkState = TapCheckState.REPAIRED;
                                    return;
                                }
                                else
                                {
                                    checkState = TapCheckState.ERROR;
                                    return;
                                }
                            }
                            catch (Exception)
                            {
                                checkState = TapCheckState.ERROR;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Already enabled, so only the rename is needed, done the same way as in
                        // the branch above.
                        if (IsWinXP())
                        {
                            Rename(tapAdapter.NetConnectionID, strTapName);
                            return;
                        }
                        else
                        {
                            try
                            {
                                if (tapAdapter.ManagementObject != null)
                                {
                                    tapAdapter.ManagementObject.Scope.Options.EnablePrivileges = true;
                                    tapAdapter.ManagementObject.SetPropertyValue("NetConnectionID", strTapName);
                                    if (tapAdapter.ManagementObject.Put() == null)
                                        checkState = TapCheckState.ERROR;
                                    else
                                        checkState = TapCheckState.REPAIRED;
                                    return;
                                }
                                else
                                {
                                    checkState = TapCheckState.ERROR;
                                    return;
                                }
                            }
                            catch (Exception)
                            {
                                checkState = TapCheckState.ERROR;
                                return;
                            }
                        }
                    }
                }
            }

            // Reaching this point means no adapter qualified in either pass.
            if (tapInstalled)
            {
                checkState = TapCheckState.ERROR;
                return;
            }

            // A successful install yields REPAIRED, which gives the loop its limited rechecks to
            // find the new adapter. Arriving here again then hits the tapInstalled guard above.
            if (Install())
            {
                tapInstalled = true;
            }
            else
            {
                checkState = TapCheckState.ERROR;
                return;
            }

            checkState = TapCheckState.REPAIRED;
        } // CheckAdapters

        /// <summary>
        /// Compares the connection name exactly with NetworkInterface.Name and returns the first
        /// hit, or null when no listed interface carries it.
        /// </summary>
        protected NetworkInterface? GetNetworkInterface(string name)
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

        /// <summary>
        /// An empty or malformed version (missing driver values) gives false. The result is true when
        /// the current version is at least the minimum, compared part by part: 9.21.2 against 9.9
        /// gives true, because 21 &gt; 9.
        /// </summary>
        protected bool CheckTapVersion(string version)
        {
            // An empty or null version fails TryParse and gives false, which makes adapters with
            // missing driver data ineligible in both passes of CheckAdapters.
            if (!System.Version.TryParse(version, out Version curVersion))
                return false;
            // The minimum is parsed on every call with the Version constructor, which throws for a
            // malformed minTapVersion instead of returning false.
            Version minVersion = new System.Version(minTapVersion);

            // CompareTo treats a missing component as lower than 0. So a current version 9.9
            // against a minimum of 9.9.0 gives a negative result, and the method returns false.
            int compReturn = curVersion.CompareTo(minVersion);
            // if tap version wer found curVersion is the same or newer than minVersion we get a result of 0 or more
            if (compReturn > 0)
                return true;
            else if (compReturn < 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Follows the device's Enum key to its Driver value, a path below the Class key, then
        /// reads DriverVersion there. Missing keys or values leave the version null or empty rather
        /// than throwing. Only an exception gives false, and CheckAdapters ignores the result.
        /// </summary>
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
        /// Reflects the most recent CheckAdapters call; false before the first one.
        /// </summary>
        public bool GetIsOpenVPNAvailable()
        {
            return bOpenVPNFound;
        }

        /// <summary>
        /// Runs insttap.exe from the VPN folder under the application base directory with the
        /// argument add, and waits for it. On major version 6 and later the runas verb asks for
        /// elevation, which relies on UseShellExecute being true. The result is true only when the
        /// process started and exited with 0. A Win32Exception from Start, such as a declined
        /// elevation prompt or a missing file, leaves it false.
        /// </summary>
        public bool Install()
        {
            string args = "add";
            bool success = false;

            Process tapInstall = new Process();

            // BaseDirectory ends with a separator, so the relative part is appended without adding
            // one.
            string insttapPath = AppDomain.CurrentDomain.BaseDirectory;

            if (insttapPath != null)
            {
                insttapPath += @"VPN\insttap.exe";
                log.Information(insttapPath ?? "");

                tapInstall.StartInfo.FileName = insttapPath;
                tapInstall.StartInfo.Arguments = args;
                tapInstall.StartInfo.CreateNoWindow = true;
                tapInstall.StartInfo.UseShellExecute = true;
                if (Environment.OSVersion.Version.Major >= 6)
                    tapInstall.StartInfo.Verb = "runas";

                try
                {
                    success = tapInstall.Start();

                    if (success)
                    {
                        tapInstall.WaitForExit();
                        success = tapInstall.ExitCode == 0;
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the directory of the adapter install tool and sets strBinaryToStart to the
        /// tool's file name, chosen from the DisplayVersion of the uninstall entry. It returns null
        /// and leaves strBinaryToStart untouched when that value is missing, has fewer than two
        /// dot-separated parts, or has no digits in them.
        /// </summary>
        private string? GetTapAdapterPath(ref string strBinaryToStart)
        {
            string? strAdapterDir = null;
            string? strDisplayKey = null;

            // Same 64-bit choice as the constructor: the Wow6432Node key first, and the native key
            // when DisplayVersion is missing there.
            if (IntPtr.Size == 8)
            {
                strDisplayKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\OpenVPN";
                if ((string)Registry.GetValue(strDisplayKey, "DisplayVersion", null) == null)
                    strDisplayKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\OpenVPN";
            }
            else
            {
                strDisplayKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\OpenVPN";
            }

            string? strDisplayVersion = (string?)Registry.GetValue(strDisplayKey, "DisplayVersion", null);

            if(strDisplayVersion != null)
            {
                string[] versionInfo = strDisplayVersion.Split('.');
                if (versionInfo != null && versionInfo.GetLength(0) > 1)
                {
                    // Only the first run of digits in each part counts. Example: 2.3.6 gives major
                    // 2 and minor 3, which passes the test below and selects devcon.exe, while
                    // 2.2.4 selects tapinstall.exe.
                    Match m1 = Regex.Match(versionInfo[0], @"\d+");
                    Match m2 = Regex.Match(versionInfo[1], @"\d+");

                    if (m1.Success
                        && m2.Success)
                    {
                        int versMajor = int.Parse(m1.Value);
                        int versMinor = int.Parse(m2.Value);

                        // 2.3 and up
                        if (versMajor > 2 ||
                                (versMajor == 2 && versMinor > 2))
                        {
                            // An empty value name reads the key's default value.
                            strAdapterDir = (string?)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TAP-Windows", "", null);
                            strBinaryToStart = "devcon.exe";
                        }
                        else
                        {
                            strAdapterDir = (string?)Registry.GetValue(strOpenVPNKey, "", null);
                            strBinaryToStart = "tapinstall.exe";
                        }
                    }
                }
            }
            return strAdapterDir;
        }

        /// <summary>
        /// Enables the connection through netsh and waits for it to finish. Names containing a
        /// double quote are refused with false, because the name is placed between quotes in the
        /// argument string. Otherwise the result is true whatever netsh's exit code, and exceptions
        /// from Start reach the caller.
        /// </summary>
        public bool Activate(string name)
        {
            if (HasQuote(name))
                return false;

            string args = @"interface set interface """ + name + @""" enable";

            ProcessStartInfo startInfo = new ProcessStartInfo("netsh", args);
            Process netProcess = new Process();
            netProcess.StartInfo = startInfo;

            if (Environment.OSVersion.Version.Major >= 6)
                netProcess.StartInfo.Verb = "runas";

            netProcess.Start();
            netProcess.WaitForExit();

            return true;
        }

        /// <summary>
        /// Renames a connection through netsh with the same quote guard as Activate. Past that
        /// guard it also returns true regardless of netsh's exit code.
        /// </summary>
        public bool Rename(string oldName, string newName)
        {
            if (HasQuote(oldName) || HasQuote(newName))
                return false;

            string args = @"interface set interface name=""" + oldName + @""" newname=""" + newName + @"""";

            ProcessStartInfo startInfo = new ProcessStartInfo("netsh", args);
            Process netProcess = new Process();
            netProcess.StartInfo = startInfo;

            if (Environment.OSVersion.Version.Major >= 6)
                netProcess.StartInfo.Verb = "runas";

            netProcess.Start();
            netProcess.WaitForExit();

            return true;
        }

        private static bool HasQuote(string? value)
        {
            // A null value counts as having no quote.
            return value != null && value.Contains('"');
        }

        /// <summary>
        /// True for major version 5 with minor 1 or more, so 5.1 and 5.2 count, while 5.0 or any
        /// 6.x do not.
        /// </summary>
        private static bool IsWinXP()
        {
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT
                && os.Version.Major == 5
                && os.Version.Minor >= 1;
        }
    }
}
