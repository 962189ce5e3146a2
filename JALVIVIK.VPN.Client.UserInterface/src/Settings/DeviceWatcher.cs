namespace JALVIVIK.VPN.Client.UserInterface.Settings;

/// <summary>
/// Watches for smart-card reader changes. PINSmartCard keeps a field of this type and never uses
/// it, so it has no members.
/// </summary>
public class DeviceWatcher
{
}
