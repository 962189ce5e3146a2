/*
 * Loads and saves the VPN client's settings from two stores: the Windows registry and an app
 * configuration reached through ConfigManagerHelper. Load builds a VPNClientParameters by asking
 * loadSingleParameter for each value, which tries the user key, then the local-machine key, then a
 * built-in template default, and for most values writes the result back under the user key. The
 * proxy password bypasses the registry and goes through usrhelpr.dll. Several configuration
 * getters repair a missing or bad entry by writing a default back before returning. Save writes
 * the proxy fields, the password and Verbose to the user key, but not the remote servers, paths or
 * log file.
 */
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Serilog;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace JALVIVIK.VPN.Client.UserInterface.Settings
{
    public class SettingsManager
    {
        #region private members
        /// <summary>
        /// Returned by loadFromTemplate for RemoteServers when neither registry key holds that
        /// value.
        /// </summary>
        static String m_strDefaultRemoteServer = "vpn-default.example 443 tcp";

        /// <summary>
        /// Takes the proxy password and returns a native status code; SaveProxyPassword is the only
        /// caller here.
        /// </summary>
        [DllImport("usrhelpr.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint MigrateProxySettings([MarshalAs(UnmanagedType.LPTStr)] string strPwd);

        /// <summary>
        /// Returns a native Unicode string pointer, or zero; GetProxyPassword copies the string and
        /// then frees the pointer with LocalFree.
        /// </summary>
        [DllImport("usrhelpr.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetProxySettings();

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern IntPtr LocalFree(IntPtr p);

        private ILogger log = Log.ForContext<SettingsManager>();

        /// <summary>
        /// Full key paths including the root name, because Registry.GetValue and Registry.SetValue
        /// parse the root from the path string.
        /// </summary>
        private string userKeyName = BLXCRegistry.GetUserKeyName();
        private string localMachineKeyName = BLXCRegistry.GetLocalMachineKeyName();
        /// <summary>
        /// An empty override keeps the default key name; a null override throws
        /// NullReferenceException on Length.
        /// </summary>
        public SettingsManager(string strUserKeyNameOverride, string strLocalMachineKeyNameOverride)
        {
            if (strUserKeyNameOverride.Length > 0)
            {
                userKeyName = strUserKeyNameOverride;
            }
            if (strLocalMachineKeyNameOverride.Length > 0)
            {
                localMachineKeyName = strLocalMachineKeyNameOverride;
            }
        }

        /// <summary>
        /// Returns an empty string when the helper returns a zero pointer or any exception is
        /// thrown, for example when the DLL cannot be loaded.
        /// </summary>
        private String GetProxyPassword()
        {
            String strPwd = "";
            try
            {
                IntPtr pPxy = GetProxySettings();
                if (IntPtr.Zero != pPxy)
                {
                    strPwd = Marshal.PtrToStringUni(pPxy);
                    // Freed only after PtrToStringUni has copied the text into a managed string.
                    LocalFree(pPxy);
                }
            }
            catch (Exception)
            {
            }
            return strPwd;
        }

        /// <summary>
        /// Returns the native status, or the fixed code below when the call throws; Save ignores
        /// this result.
        /// </summary>
        private uint SaveProxyPassword(String strPwd)
        {
            uint retVal = 0;
            try
            {
                retVal = MigrateProxySettings(strPwd);
            }
            catch (Exception)
            {
                retVal = 0x80020009;
            }
            return retVal;
        }

        /// <summary>
        /// Looks a value up in the user key first, then the local-machine key, then the template.
        /// When bSave is set, a value not found under the user key is written there, so later loads
        /// find it at the first step; a value already under the user key is never rewritten. For
        /// example, UseProxy missing in both keys yields template 0, which is stored as 0 and makes
        /// Load set bProxy to false. On a registry exception the template value is used and the
        /// write-back is attempted, with its failure ignored.
        /// </summary>
        private object loadSingleParameter(String valueName, object defaultValue, Boolean bSave)
        {
            object value = null;
            try
            {
                value = Microsoft.Win32.Registry.GetValue(userKeyName, valueName, null);
                if (value == null)
                {
                    value = Microsoft.Win32.Registry.GetValue(localMachineKeyName, valueName, null);
                    if (value == null)
                    {
                        value = loadFromTemplate(valueName, defaultValue);
                    }
                    if (bSave)
                    {
                        // Registry.SetValue infers the kind from the object: an int becomes a
                        // DWORD, a string a String and a String[] a MultiString, which matches the
                        // casts in Load.
                        saveSingleParameter(valueName, value);
                    }
                }
            }
            catch (Exception)
            {
                value = loadFromTemplate(valueName, defaultValue);
                try
                {
                    if (bSave)
                    {
                        saveSingleParameter(valueName, value);
                    }
                }
                catch (Exception)
                {
                }
            }
            if (value == null)
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Reads one string from the install settings key without a user-level lookup and never
        /// writes back; the result is empty when the key or value is missing or the read throws.
        /// </summary>
        void LoadStringFromVPNSettingsPath(ref String str, String strValueName)
        {
            // Reset first so the caller's previous value is dropped even when the read fails.
            str = String.Empty;
            String strSettingsSubKey = BLXCRegistry.GetOpenVPNInstallSettingsPath();
            object value = null;
            try
            {
                value = Microsoft.Win32.Registry.GetValue(strSettingsSubKey, strValueName, null);
            }
            catch (Exception)
            {
            }
            if (value != null)
            {
                str = value.ToString();
            }
        }

        /// <summary>
        /// No fallback here, so the CA path can stay empty.
        /// </summary>
        void LoadPemPath(ref String strPath)
        {
            LoadStringFromVPNSettingsPath(ref strPath, "PEMPath");
        }

        /// <summary>
        /// When the registry gives nothing, the path depends on the working directory at call time:
        /// with C:\App it becomes C:\App\tlsauth.key.
        /// </summary>
        void LoadTlsAuthPath(ref String strPath)
        {
            LoadStringFromVPNSettingsPath(ref strPath, "TlsAuthKeyPath");
            if (strPath == String.Empty)
            {
                //Fall back to tlsauth.key in CurrentDirectory
                strPath = Environment.CurrentDirectory + "\\tlsauth.key";
            }
        }
        #endregion

        /// <summary>
        /// Each value is cast to the type its template returns; a value stored under a different
        /// kind, such as UseProxy as a string, makes the cast throw InvalidCastException, which
        /// Load does not catch.
        /// </summary>
        public VPNClientParameters Load()
        {
            VPNClientParameters oVCP = new VPNClientParameters();

            // Remote server
            String[] arr = new String[1];
            arr[0] = "vpn-remote.example 443 tcp";
            // Not written back; a MultiString value comes back as String[] and matches the cast.
            oVCP.strRemoteServers = (String[])loadSingleParameter("RemoteServers", arr, false);

            LoadPemPath(ref oVCP.m_strCertCA);
            LoadTlsAuthPath(ref oVCP.m_strTlsAuthKey);

            // Connection parameters
            oVCP.bProxy = (int)loadSingleParameter("UseProxy", 0, true) == 1 ? true : false;
            // Only exactly 1 means true, so a stored 2 gives false.
            oVCP.bRetry = (int)loadSingleParameter("ProxyRetry", 0, true) == 1 ? true : false;
            oVCP.strProxyNameIP = (String)loadSingleParameter("ProxyIP", String.Empty, true);
            oVCP.strProxyPort = (String)loadSingleParameter("ProxyPort", String.Empty, true);
            oVCP.strUsername = (String)loadSingleParameter("ProxyUser", String.Empty, true);
            // The password comes from the native helper, not from a registry value.
            oVCP.strPassword = GetProxyPassword();
            oVCP.strMethod = (String)loadSingleParameter("ProxyAuthMethod", "ntlm", true);
            oVCP.strLogFile = (String)loadSingleParameter("LogFile", String.Empty, false);
            if (oVCP.strLogFile.Length == 0)
            {
                // GetTempPath ends with a separator, so this gives a file directly inside the temp
                // folder.
                oVCP.strLogFile = System.IO.Path.GetTempPath() + "openvpn.log";
            }
            oVCP.strVerbose = (String)loadSingleParameter("Verbose", "3", true);

            return oVCP;
        }

        /// <summary>
        /// Writes to the user key in order; the first exception stops the remaining writes, leaves
        /// earlier ones in place, and is logged rather than thrown.
        /// </summary>
        public void Save(VPNClientParameters oVCP)
        {
            try
            {
                // Booleans are stored as DWORD 1 or 0, matching Load's comparison with 1.
                Microsoft.Win32.Registry.SetValue(userKeyName, "UseProxy", oVCP.bProxy ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(userKeyName, "ProxyRetry", oVCP.bRetry ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(userKeyName, "ProxyIP", oVCP.strProxyNameIP);
                Microsoft.Win32.Registry.SetValue(userKeyName, "ProxyPort", oVCP.strProxyPort);
                Microsoft.Win32.Registry.SetValue(userKeyName, "ProxyUser", oVCP.strUsername);
                // SaveProxyPassword catches its own exceptions, so a password failure does not
                // stop the writes after it.
                this.SaveProxyPassword(oVCP.strPassword);
                Microsoft.Win32.Registry.SetValue(userKeyName, "ProxyAuthMethod", oVCP.strMethod);
                Microsoft.Win32.Registry.SetValue(userKeyName, "Verbose", oVCP.strVerbose);
                log.Information("Saved to registry");
            }
            catch (Exception e)
            {
                log.Error("Can't save settings: " + e.Message);
            }
        }

        /// <summary>
        /// Writes under the user key with the kind inferred from the object's type; exceptions
        /// reach the caller.
        /// </summary>
        public void saveSingleParameter(String valueName, object obj)
        {
            Microsoft.Win32.Registry.SetValue(userKeyName, valueName, obj);
        }

        /// <summary>
        /// Sets every field to fixed defaults, the same ones loadFromTemplate gives per value name
        /// plus a bare tlsauth.key file name; nothing is read from or written to the registry.
        /// </summary>
        private void LoadFromTemplate(ref VPNClientParameters oVCP)
        {
            oVCP.strRemoteServers = new String[1];
            oVCP.strRemoteServers[0] = m_strDefaultRemoteServer;
            oVCP.m_strCertCA = "velretro-st-ca-chain.pem";
            oVCP.m_strTlsAuthKey = "tlsauth.key";
            oVCP.bProxy = false;
            oVCP.bRetry = true;
            oVCP.strProxyNameIP = String.Empty;
            oVCP.strProxyPort = String.Empty;
            oVCP.strUsername = String.Empty;
            oVCP.strPassword = String.Empty;
            oVCP.strMethod = "ntlm";
            oVCP.strLogFile = String.Empty;
            oVCP.strVerbose = "3";

        }

        /// <summary>
        /// UseProxy and ProxyRetry return boxed ints so Load's int casts succeed. Each
        /// RemoteServers call builds a new array, so a caller can change it without affecting later
        /// calls. Unlisted names return the caller's default.
        /// </summary>
        private object loadFromTemplate(String valueName, object defaultValue)
        {
            switch (valueName)
            {
                case "RemoteServers":
                {
                    String[] arr = new String[1];
                    arr[0] = m_strDefaultRemoteServer;
                    return arr;
                }
                case "CA":
                    return "velretro-st-ca-chain.pem";
                case "UseProxy":
                    return 0;
                case "ProxyRetry":
                    return 1;
                case "ProxyIP":
                    return String.Empty;
                case "ProxyPort":
                    return String.Empty;
                case "ProxyUser":
                    return String.Empty;
                case "ProxyPassword":
                    return String.Empty;
                case "ProxyAuthMethod":
                    return "ntlm";
                case "LogFile":
                    return String.Empty;
                case "Verbose":
                    return "3";
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Reads Settings:Client:AuthenticationType as the name SetAuthenticationType writes or as
        /// its number. If it is missing or neither, a default chosen by whether smartcard PINs exist
        /// is written, but this call still returns Unkown. Failures in GetConfigurationRoot are not
        /// caught here.
        /// </summary>
        public AuthenticationType GetAuthenticationType()
        {
            AuthenticationType authType = AuthenticationType.Unkown;
            var configRoot = ConfigManagerHelper.GetConfigurationRoot();
            try
            {
                var configSettings = configRoot.GetSection("Settings");
                var clientConfigSection = configSettings.GetSection("Client");
                var configItem = clientConfigSection.GetSection("AuthenticationType");
                // A missing value gives null and makes Parse throw, which leads to the repair
                // below. A numeric string outside the defined members, such as 7, still parses and
                // is returned without repair.
                authType = (AuthenticationType)Enum.Parse(typeof(AuthenticationType), configItem.Value);
            }
            catch (Exception)
            {
                authType = AuthenticationType.Unkown;
                if (PinCryptoHelper.CheckIfPinsExists())
                {

                    ConfigManagerHelper.AddOrUpdateAppSettings("Client", "AuthenticationType", AuthenticationType.Smartcard.ToString());
                }
                else
                {
                    ConfigManagerHelper.AddOrUpdateAppSettings("Client", "AuthenticationType", AuthenticationType.SoftwareCertificate.ToString());
                }

            }
            return authType;
        }

        /// <summary>
        /// Values other than Smartcard and SoftwareCertificate write nothing but still return true.
        /// </summary>
        public bool SetAuthenticationType(AuthenticationType type)
        {
            try
            {
                switch (type)
                {
                    case AuthenticationType.Smartcard:
                        ConfigManagerHelper.AddOrUpdateAppSettings("Client",
                            "AuthenticationType", AuthenticationType.Smartcard.ToString());
                        break;
                    case AuthenticationType.SoftwareCertificate:
                        ConfigManagerHelper.AddOrUpdateAppSettings("Client",
                            "AuthenticationType", AuthenticationType.SoftwareCertificate.ToString());
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error("Can't switch authentication mode: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A missing value writes 1, but Convert.ToInt32 of null gives 0, so this call still
        /// returns false; the next call returns true. Any nonzero number, such as 2, counts as
        /// allowed. A non-numeric value throws, writes 1 and returns false.
        /// </summary>
        public Boolean IsRemoteVpnEnableAllowed()
        {
            var isAllowed = false;
            try
            {
                var configRoot = ConfigManagerHelper.GetConfigurationRoot();
                var remoteVpnEnableValue = configRoot.GetSection("Settings").GetSection("Client").GetSection("RemoteVpnEnable").Value;
                if (remoteVpnEnableValue == null)
                {
                    SetRemoteVpnAllowed(true);
                }
                isAllowed = System.Convert.ToBoolean(System.Convert.ToInt32(remoteVpnEnableValue));
            }
            catch (Exception)
            {
                SetRemoteVpnAllowed(true);
            }
            return isAllowed;
        }

        public void SetRemoteVpnAllowed(Boolean allowed)
        {
            if (allowed)
            {
                ConfigManagerHelper.AddOrUpdateAppSettings("Client",
                                       "RemoteVpnEnable", 1.ToString());
            }
            else
            {
                ConfigManagerHelper.AddOrUpdateAppSettings("Client",
                                       "RemoteVpnEnable", 0.ToString());
            }

        }

        /// <summary>
        /// Also re-applies the stored flag, which rewrites the Run entry with the current
        /// executable path. When the subkey is missing, OpenSubKey returns null, the GetValue call
        /// throws, and the catch writes false.
        /// </summary>
        public Boolean IsAutoStartOnSystemStartUp()
        {
            RegistryKey key = null;
            var isEnabled = false;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(@"Software\MELLARA\Client");
                if (key.GetValue("AutoStartOnStartUp") != null)
                {
                    // Convert.ToBoolean treats a DWORD as true when nonzero; a string such as "1"
                    // throws FormatException, so the catch writes false.
                    isEnabled = System.Convert.ToBoolean(key.GetValue("AutoStartOnStartUp"));
                    SetAutoStartOnSystemStartUp(isEnabled);
                }
                else
                {
                    SetAutoStartOnSystemStartUp(false);
                    isEnabled = false;
                }
                key?.Close();
            }
            catch (Exception)
            {
                SetAutoStartOnSystemStartUp(isEnabled);
            }
            return isEnabled;
        }

        /// <summary>
        /// Enabling stores flag 1 and a Run entry holding the quoted executable path with
        /// --start-minimized. Disabling stores flag 0 and removes that entry, with false so a
        /// missing entry does not throw. Failures, including a missing Run key making rkey null,
        /// are logged and not thrown.
        /// </summary>
        public void SetAutoStartOnSystemStartUp(Boolean allowed)
        {
            try
            {
                if (allowed)
                {
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\MELLARA\\Client",
                                          "AutoStartOnStartUp", 1, Microsoft.Win32.RegistryValueKind.DWord);
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
                                          "MELLARA-Vpn-Client", "\"" + System.Windows.Forms.Application.ExecutablePath + "\" --start-minimized", Microsoft.Win32.RegistryValueKind.String);
                }
                else
                {
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\MELLARA\\Client",
                                          "AutoStartOnStartUp", 0, Microsoft.Win32.RegistryValueKind.DWord);
                    string subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                    using RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey, true);
                    rkey.DeleteValue("MELLARA-Vpn-Client", false);
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to update autostart settings: " + e.Message);
            }
        }

        /// <summary>
        /// Stores the index with no range check; the getter below clamps it on read.
        /// </summary>
        public void SetRemoteVpnEnabled(int selectedItemIndex)
        {
            ConfigManagerHelper.AddOrUpdateAppSettings("Client",
                       "RemoteVpnEnable", selectedItemIndex.ToString());
        }

        /// <summary>
        /// Keeps the stored index in the range 0 to 2: a missing value or an out-of-range value
        /// such as 5 becomes 1 and is written back. A non-numeric value throws before selIndex
        /// changes, so 0 is written and returned.
        /// </summary>
        public int GetRemoteVpnEnabledSelectedIndex()
        {
            var selIndex = 0;
            try
            {
                var configRoot = ConfigManagerHelper.GetConfigurationRoot();
                var remoteVpnEnabledSection = configRoot.GetSection("Settings").GetSection("Client").GetSection("RemoteVpnEnable");
                if (remoteVpnEnabledSection.Value != null)
                {
                    selIndex = System.Convert.ToInt32(remoteVpnEnabledSection.Value);
                    if (selIndex < 0 || selIndex > 2) selIndex = 1;
                    SetRemoteVpnEnabled(selIndex);
                }
                else
                {
                    SetRemoteVpnEnabled(1);
                    selIndex = 1;
                }
            }
            catch (Exception)
            {
                SetRemoteVpnEnabled(selIndex);
            }
            return selIndex;
        }

        /// <summary>
        /// Reads Settings:OutgoingBandwidthLimit, outside the Client section, and never writes
        /// back. Missing, empty, zero, negative, non-numeric or overflowing values all give -1; 500
        /// gives 500.
        /// </summary>
        public int GetBandwidthLimit()
        {
            int bandwidthLimit = 0;
            try
            {
                var configRoot = ConfigManagerHelper.GetConfigurationRoot();
                var bandwidthLimitValue = configRoot.GetSection("Settings").GetSection("OutgoingBandwidthLimit").Value;
                if (bandwidthLimitValue != null && bandwidthLimitValue != "")
                {
                    bandwidthLimit = System.Convert.ToInt32(bandwidthLimitValue);
                    if (bandwidthLimit <= 0) bandwidthLimit = -1;
                }
                else
                {
                    bandwidthLimit = -1;
                }
            }
            catch (Exception)
            {
                bandwidthLimit = -1;
            }
            return bandwidthLimit;
        }
    }
}
