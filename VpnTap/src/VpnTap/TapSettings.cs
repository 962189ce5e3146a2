/*
 * Keeps the owned adapter's guid and name in a text file in the application's base directory, and
 * reads the required driver version from the registry. Every property access rereads the file, and
 * each setter first reads the other value so that writing one keeps the other. RequiredTapVersion
 * picks the registry path by process bitness on each read and falls back to the built-in version
 * on any problem.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;

namespace VpnTap;

public static class TapSettings
{
    /// <summary>
    /// Replaced by InitRegKey on every read of RequiredTapVersion.
    /// </summary>
    static string awcpRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\AWCP\Client";
    const string AWCP_REG_KEY_32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\AWCP\Client";
    const string AWCP_REG_KEY_WOW64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\AWCP\Client";
    const string DEFAULT_REQUIRED_TAP_VERSION = "9.0.0.27";
    static Serilog.ILogger log = Serilog.Log.ForContext(typeof(TapSettings));

    public static void InitRegKey()
    {
        // IntPtr.Size is 8 in a 64-bit process, which reads the Wow6432Node path holding the
        // 32-bit registry view; a 32-bit process uses the plain path.
        if (IntPtr.Size == 8)
        {
            awcpRegKey = AWCP_REG_KEY_WOW64;
        }
        else
        {
            awcpRegKey = AWCP_REG_KEY_32;
        }
        log.Information("AWCP REG key is: " + awcpRegKey);
    }

    /// <summary>
    /// Name of the adapter this client owns; the base name when none is stored.
    /// </summary>
    public static string CurrentTapName
    {
        get
        {
            ReadSettings(out _, out string name);
            // An empty or missing stored name yields TapName.
            return string.IsNullOrWhiteSpace(name) ? TapName : name;
        }
        set
        {
            ReadSettings(out string guid, out _);
            WriteSettings(guid, value);
        }
    }

    /// <summary>
    /// Guid of the owned adapter.
    /// </summary>
    public static string CurrentTapAdapterGuid
    {
        get
        {
            ReadSettings(out string guid, out _);
            return guid;
        }
        set
        {
            ReadSettings(out _, out string name);
            WriteSettings(value, name);
        }
    }

    public static void ClearCurrentTapAdapterGuid()
    {
        ReadSettings(out _, out string name);
        // With a blank guid WriteSettings stores just the bare name.
        WriteSettings("", name);
        log.Information("Cleared stored tap adapter ownership");
    }

    const string TAP_SETTINGS_FILE = "CurrentTapName.txt";
    const char TAP_SETTINGS_SEPARATOR = ';';

    /// <summary>
    /// Guid and name of the owned adapter, stored as "{guid};{name}". A file from a
    /// version without guid ownership carries the bare name - guid stays empty.
    /// </summary>
    static void ReadSettings(out string guid, out string name)
    {
        // Both outputs stay empty when the file is missing, unreadable or blank.
        guid = "";
        name = "";
        string settingsFile = AppDomain.CurrentDomain.BaseDirectory + "/" + TAP_SETTINGS_FILE;
        string content;
        try
        {
            content = File.ReadAllText(settingsFile).Trim();
        }
        catch (Exception)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(content))
        {
            return;
        }
        // Content not starting with "{" is taken whole as the name: "u-link VPN Network #2" gives
        // that name and an empty guid.
        if (!content.StartsWith("{"))
        {
            name = content;
            return;
        }
        int separatorIndex = content.IndexOf(TAP_SETTINGS_SEPARATOR);
        // "{...}" without a separator gives a guid and an empty name, so CurrentTapName then
        // returns TapName.
        if (separatorIndex < 0)
        {
            guid = content;
            return;
        }
        // Splits at the first ';', so "{G};a;b" gives guid "{G}" and name "a;b".
        guid = content.Substring(0, separatorIndex).Trim();
        name = content.Substring(separatorIndex + 1).Trim();
    }

    static void WriteSettings(string guid, string name)
    {
        // Guid "{G}" and name "x" become "{G};x", which ReadSettings splits back; a blank guid
        // writes only the name.
        string content = string.IsNullOrWhiteSpace(guid) ? name : guid + TAP_SETTINGS_SEPARATOR + name;
        string settingsFile = AppDomain.CurrentDomain.BaseDirectory + "/" + TAP_SETTINGS_FILE;
        try
        {
            // A failure is logged and not thrown, so callers go on as if the value were stored.
            File.WriteAllText(settingsFile, content);
        }
        catch (Exception ex)
        {
            log.Error("Can't write {0}: {1} - tap adapter ownership will not persist", TAP_SETTINGS_FILE, ex.Message);
        }
    }

    /// <summary>
    /// Base adapter name; the " #2" and " #3" alternatives are built from it.
    /// </summary>
    public static string TapName => "u-link VPN Network";

    /// <summary>
    /// The required minimum driver version: 9.0.0.27 unless the installation pins a
    /// higher one via HKLM ...\AWCP\Client "RequiredTapVersion". Errors and values not
    /// above the built-in requirement keep the built-in 9.0.0.27.
    /// </summary>
    public static string RequiredTapVersion
    {
        get
        {
            try
            {
                InitRegKey();
                // Null when the key or the value is missing, since the default passed is null.
                object regValue = Registry.GetValue(awcpRegKey, "RequiredTapVersion", null);
                if (regValue == null)
                {
                    return DEFAULT_REQUIRED_TAP_VERSION;
                }
                string requiredVersion = regValue.ToString();
                if (!Version.TryParse(requiredVersion, out Version requiredParsed))
                {
                    log.Error("Registry RequiredTapVersion '" + requiredVersion + "' is not a valid version, using " + DEFAULT_REQUIRED_TAP_VERSION);
                    return DEFAULT_REQUIRED_TAP_VERSION;
                }
                if (requiredParsed <= Version.Parse(DEFAULT_REQUIRED_TAP_VERSION))
                {
                    log.Information("Ignoring registry RequiredTapVersion " + requiredVersion + " - not above the built-in requirement " + DEFAULT_REQUIRED_TAP_VERSION);
                    return DEFAULT_REQUIRED_TAP_VERSION;
                }
                log.Information($"Using registry RequiredTapVersion {requiredVersion} (above built-in {DEFAULT_REQUIRED_TAP_VERSION})");
                // Returns the registry text as written, not a normalized form of the parsed
                // version.
                return requiredVersion;
            }
            catch (Exception ex)
            {
                log.Error("Can't get required tap version from registry: " + ex.Message);
                return DEFAULT_REQUIRED_TAP_VERSION;
            }
        }
    }
}
