using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client.Models;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.VPN;
using JALVIVIK.VpnTap.Modules;
using JALVIVIK.WWH.Client;
using Microsoft.Extensions.Configuration;

namespace JALVIVIK.VPN.Client.UserInterface;

/// <summary>
/// State shared by the windows of one client: which client type it is (brand colours and texts),
/// the selected profile and the VPN, whose status and errors it hands on to the views.
/// </summary>
public class AppContext
{
    private readonly ClientErrorHandler _clientErrorHandler;
    private readonly IConfiguration _configuration;
    private readonly UserDataStore _userDataStore;

    /// <summary>
    /// Without a UserDataStore, the user's own settings file is read.
    /// </summary>
    public AppContext(IConfiguration configuration, ClientErrorHandler clientErrorHandler, UserDataStore? userDataStore = null)
    {
        _clientErrorHandler = clientErrorHandler;
        _configuration = configuration;
        _userDataStore = userDataStore ?? new UserDataStore();
        // Settings:ClientType names the brand (BLX, BLXE or ULINK); anything else is BLX.
        ClientType = Enum.TryParse(configuration["Settings:ClientType"], true, out ClientType type) ? type : ClientType.BLX;
        RenewVpnClient();
        OnSelectedProfileUpdated += (s, e) => RenewVpnClient();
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

    /// <summary>
    /// Connects through the servers of VpnServerList with the selected profile and the proxy as
    /// they are now.
    /// </summary>
    public void ConnectVpn()
    {
        RenewVpnClient();
        VpnClient!.Connect(VpnServerList);
    }

    public void DisconnectVpn()
    {
        VpnClient?.Disconnect();
    }

    /// <summary>
    /// Builds the VPN client from the selected profile's common name, the user's proxy and the TAP
    /// adapter and OpenVPN path of the settings; the one before is disconnected first.
    /// </summary>
    private void RenewVpnClient()
    {
        var previous = VpnClient;
        if (previous != null)
        {
            previous.Disconnect();
            previous.Engine.WaitForStop(10000);
            previous.UnsubscribeVpnStatusChangedEvent(OnVpnStatusChanged);
            previous.UnsubscribeVpnErrorEvent(OnVpnError);
        }
        var proxy = _userDataStore.GetProxySetting();
        var commonName = _userDataStore.GetUserDataList().Find(x => x.isSelected)?.CertificateCommonName ?? "";
        var vpnClient = new VpnClient(proxy.UseProxy ? new ProxyConfig(proxy.IP, proxy.Port, proxy.Method, proxy.User, proxy.Password) : null,
            _configuration["Settings:TapAdapterName"] ?? "", commonName, _configuration["Settings:OpenVpnPath"] ?? "");
        vpnClient.SubscribeVpnStatusChangedEvent(OnVpnStatusChanged);
        vpnClient.SubscribeVpnErrorEvent(OnVpnError);
        VpnClient = vpnClient;
    }

    /// <summary>
    /// A connection, or an attempt that ended, shows the VPN's last error (none clears it).
    /// </summary>
    private void OnVpnStatusChanged(VPNStatusChangedEventArg arg)
    {
        switch (arg.NewStatus)
        {
            case VpnConnectionState.DISCONNECTED:
            case VpnConnectionState.EXITED:
            case VpnConnectionState.CONNECTED:
                _clientErrorHandler.AddVpnError(VpnClient!.Engine.GetLastError());
                break;
        }
        VpnStatusChanged(arg);
    }

    private void OnVpnError(VPNErrorArg arg)
    {
        if (arg.Error == ErrorType.TapNotFound)
        {
            _clientErrorHandler.AddTapError(TapStatus.NO_TAP_FOUND);
        }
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
