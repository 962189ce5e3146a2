using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.VPN;
using JALVIVIK.WWH.Client;
using Microsoft.Extensions.Configuration;

namespace JALVIVIK.VPN.Client.UserInterface;

/// <summary>
/// State shared by the windows of one client: which client type it is (brand colours and texts),
/// the selected profile and the VPN status, handed on to the views through events.
/// </summary>
public class AppContext
{
    private readonly ClientErrorHandler _clientErrorHandler;

    public AppContext(IConfiguration configuration, ClientErrorHandler clientErrorHandler)
    {
        _clientErrorHandler = clientErrorHandler;
        // Settings:ClientType names the brand (BLX, BLXE or ULINK); anything else is BLX.
        ClientType = Enum.TryParse(configuration["Settings:ClientType"], true, out ClientType type) ? type : ClientType.BLX;
    }

    public ClientType ClientType { get; }

    /// <summary>
    /// The VPN servers the management-server connection fetched, for connecting.
    /// </summary>
    public List<VpnServerListDto> VpnServerList { get; set; } = new();

    /// <summary>
    /// The user as the management server knows them.
    /// </summary>
    public UserInfoResponse? UserInfo { get; set; }

    /// <summary>
    /// The VPN that connect and disconnect drive, the management server's remote requests too.
    /// </summary>
    public VpnClient? VpnClient { get; set; }

    public event EventHandler<UserData> OnSelectedProfileUpdated;

    public event VPNStatusChangedEventHandler VPNStatusChangedEventHandler;

    public void SelectedProfileUpdated(UserData userData)
    {
        OnSelectedProfileUpdated?.Invoke(this, userData);
    }

    public void VpnStatusChanged(VPNStatusChangedEventArg arg)
    {
        VPNStatusChangedEventHandler?.Invoke(arg);
    }

    public Color GetPrimaryColor()
    {
        return ClientType switch
        {
            ClientType.ULINK => ResourceCollection.Colors.OrangeDarkWM,
            ClientType.BLXE => ResourceCollection.Colors.EnergyGreen,
            _ => ResourceCollection.Colors.AdsBlue,
        };
    }

    public Color GetPrimaryBackColor()
    {
        return GetPrimaryColor();
    }

    public Color GetPrimaryForeColor()
    {
        return ResourceCollection.Colors.PrimaryForeColor;
    }

    public Color GetDisabledBackColor()
    {
        return ResourceCollection.Colors.DisabledBackColor;
    }

    public Color GetDisabledForeColor()
    {
        return ResourceCollection.Colors.DisabledForeColor;
    }

    public string GetSoftwareCertificateText()
    {
        return GenericContentsRsrc.softwareCertificate;
    }

    public string GetCertificateText()
    {
        return GenericContentsRsrc.certificate;
    }

    /// <summary>
    /// Clears the shown error of every type, e.g. once a new profile is in place.
    /// </summary>
    public void ResetClientError()
    {
        foreach (ClientErrorType type in Enum.GetValues(typeof(ClientErrorType)))
        {
            _clientErrorHandler.ResetError(type);
        }
    }
}
