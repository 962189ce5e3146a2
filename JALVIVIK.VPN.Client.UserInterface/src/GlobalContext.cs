/*
 * Holds smartcard availability, reader and next-gen flags as settable static state shared
 * process-wide; the authentication type is read from settings on each call.
 */
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;

namespace JALVIVIK.VPN.Client.UserInterface;

public static class GlobalContext
{
    public static bool SmartcardAvailable { get; set; }
    public static bool IsNextGenSc { get; set; }
    public static string SmartcardReader { get; set; } = string.Empty;

    public static bool UsesNextGenSc()
    {
        return IsNextGenSc;
    }

    public static AuthenticationType GetAuthenticationType()
    {
        // Constructs a new SettingsManager per call, so nothing is cached.
        return new SettingsManager(string.Empty, string.Empty).GetAuthenticationType();
    }
}
