namespace JALVIVIK.VPN.Client.UserInterface.Settings;

/// <summary>
/// Full registry key names (with hive) of the client's settings, as the migration tool leaves
/// them: per-user values under AWCP\Client, machine-wide defaults and the OpenVPN install
/// settings under the 32-bit AWCP keys.
/// </summary>
public static class BLXCRegistry
{
    public static string GetUserKeyName()
    {
        return @"HKEY_CURRENT_USER\Software\AWCP\Client";
    }

    public static string GetLocalMachineKeyName()
    {
        return @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\AWCP\blx";
    }

    public static string GetOpenVPNInstallSettingsPath()
    {
        return @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\AWCP\openvpn";
    }
}
