namespace JALVIVIK.VPN.Client.UserInterface.Models;

/// <summary>
/// One VPN profile as the add-profile wizard collects it; the wizard only keeps instances in a
/// list, the stored profile is UserData.
/// </summary>
public class VPNProfileData
{
}
