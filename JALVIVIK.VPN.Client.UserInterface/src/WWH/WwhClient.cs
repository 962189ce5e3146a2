using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.Heartbeat.Interfaces.Dto.Paramater;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH3.Client;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Serilog;

namespace JALVIVIK.VPN.Client.UserInterface.Wwh;

/// <summary>
/// The UI's one management-server connection, over the legacy client when one is handed to Start,
/// else over WWH3: its status (OnStatusChanged, errors to ClientErrorHandler), the VPN server
/// list and user info it fetches into AppContext, and the server's remote VPN requests.
/// </summary>
public class WwhClient
{
    private static ILogger log = Log.ForContext<WwhClient>();

    private readonly WWH3Client _wwh3Client;
    private readonly AppContext _appContext;
    private readonly UserDataStore _userDataStore;
    private readonly ClientErrorHandler _clientErrorHandler;
    private WWHClient? _legacyClient;

    public WwhClient(WWH3Client wwh3Client, AppContext appContext, UserDataStore userDataStore, ClientErrorHandler clientErrorHandler)
    {
        _wwh3Client = wwh3Client;
        _appContext = appContext;
        _userDataStore = userDataStore;
        _clientErrorHandler = clientErrorHandler;
        _wwh3Client.OnStatusChanged += (s, online) => UpdateStatus(online, _wwh3Client.CurrentError);
        _wwh3Client.OnAction += OnWwh3Action;
    }

    public bool IsOnline { get; private set; }

    /// <summary>
    /// Raised when the connection comes online or goes offline.
    /// </summary>
    public event EventHandler<bool>? OnStatusChanged;

    public void Start(WWHClient? legacyClient)
    {
        _legacyClient = legacyClient;
        if (_legacyClient != null)
        {
            _legacyClient.SubscribeWWHStatusChangedEvent(arg => UpdateStatus(arg.NewStatus == WWHStatus.Online, legacyClient!.CurrentError));
            _legacyClient.SubscribeWWHFunctionCallbackEvent(OnLegacyCall);
            _legacyClient.StartHeartbeat();
        }
        else
        {
            _wwh3Client.StartHeartbeat();
        }
    }

    public void Stop()
    {
        _legacyClient?.StopHeartbeat();
        _legacyClient = null;
        _wwh3Client.StopHeartbeat();
        UpdateStatus(false, WwhError.WWHOK);
    }

    private void UpdateStatus(bool online, WwhError error)
    {
        _clientErrorHandler.AddWwhError(error);
        if (online == IsOnline)
        {
            return;
        }
        IsOnline = online;
        log.Information("WWH " + (online ? "online" : "offline") + (_legacyClient != null ? " (legacy)" : ""));
        if (online)
        {
            Task.Run(FetchServerListAndUserInfo);
        }
        OnStatusChanged?.Invoke(this, online);
    }

    /// <summary>
    /// Keeps the VPN server list and the user info in AppContext; a failed fetch keeps what was
    /// there.
    /// </summary>
    public void FetchServerListAndUserInfo()
    {
        try
        {
            var legacyClient = _legacyClient;
            if (legacyClient != null)
            {
                var servers = legacyClient.GetVpnServerList();
                if (servers != "")
                {
                    _appContext.VpnServerList = JArray.Parse(servers)[0]["get_win_vpn_client_server"]!.ToObject<List<VpnServerListDto>>()!;
                }
                if (legacyClient.GetUserInfo(out var userInfo) == WwhError.WWHOK)
                {
                    _appContext.UserInfo = userInfo;
                }
            }
            else
            {
                _appContext.VpnServerList = _wwh3Client.Api.GetConfigAsync<List<VpnServerListDto>>(ConfigEndpoint.VpnServerList).Result;
                FetchUserInfo();
            }
            log.Information("WWH: " + _appContext.VpnServerList.Count + " VPN servers, user " + _appContext.UserInfo?.Login);
        }
        catch (Exception e)
        {
            log.Error("WWH: could not fetch the VPN server list or user info: " + e.Message);
        }
    }

    private void FetchUserInfo()
    {
        var user = _wwh3Client.Api.GetConfigAsync<UserInfoDto>(ConfigEndpoint.UserInfo).Result;
        _appContext.UserInfo = new UserInfoResponse
        {
            Login = user.login ?? "",
            FirstName = user.firstName ?? "",
            LastName = user.lastName ?? "",
            DisplayName = user.displayName ?? "",
            Customer = user.customer ?? "",
            VmCnt = user.vmCnt,
        };
    }

    /// <summary>
    /// Starts or stops the VPN for the server unless the user turned remote VPN off; answers
    /// "ok", "failed" or "refused".
    /// </summary>
    private string RemoteVpn(bool connect)
    {
        if (_userDataStore.GetDisableRemoteVpn())
        {
            log.Information("WWH: remote VPN " + (connect ? "start" : "stop") + " refused, remote VPN is off");
            return "refused";
        }
        var vpnClient = _appContext.VpnClient;
        var done = vpnClient != null && (connect ? vpnClient.Connect(_appContext.VpnServerList) : vpnClient.Disconnect());
        log.Information("WWH: remote VPN " + (connect ? "start" : "stop") + (done ? " done" : " failed"));
        return done ? "ok" : "failed";
    }

    private JsonRpcFunctionResponse OnLegacyCall(WWHFunctionEventArg arg)
    {
        var result = arg.Key switch
        {
            "connectvpn" => RemoteVpn(true),
            "disconnectvpn" => RemoteVpn(false),
            _ => "unsupported",
        };
        return new JsonRpcFunctionResponse(result, arg.Key, arg.Action);
    }

    private WwhActionResultDto? OnWwh3Action(HeartbeatParameterDto action)
    {
        string result;
        switch (action.Action)
        {
            case WwhParameterAction.StartVpn:
                result = RemoteVpn(true);
                break;
            case WwhParameterAction.StopVpn:
                result = RemoteVpn(false);
                break;
            case WwhParameterAction.PullConfig when action.SerializeParameter<PullConfigParameter>()?.Config == WwhParameterAction.PullConfigParameter.UserInfo:
                FetchUserInfo();
                result = "ok";
                break;
            default:
                return null;
        }
        return new WwhActionResultDto { Id = action.ActionId, Status = result == "ok" ? WwhActionStatus.Successful : WwhActionStatus.Failed, Data = result };
    }
}

/// <summary>
/// Builds the UI's management-server connection for the protocol the user chose (legacy or WWH3)
/// and builds it anew when that setting or the selected profile changes.
/// </summary>
public class WwhClientFactory
{
    private static ILogger log = Log.ForContext<WwhClientFactory>();

    private readonly UserDataStore _userDataStore;
    private readonly WwhClient _wwhClient;
    private readonly IConfiguration _configuration;
    private readonly ITokenApi _tokenApi;
    private readonly object _lock = new();

    public WwhClientFactory(UserDataStore userDataStore, WwhClient wwhClient, IConfiguration configuration, AppContext appContext, ITokenApi tokenApi)
    {
        _userDataStore = userDataStore;
        _wwhClient = wwhClient;
        _configuration = configuration;
        _tokenApi = tokenApi;
        appContext.OnSelectedProfileUpdated += (s, e) => Task.Run(Create);
        userDataStore.OnWwhLegacyUpdated += (s, e) => Task.Run(Create);
    }

    /// <summary>
    /// Stops the connection there is and starts it again for the current setting and profile.
    /// </summary>
    public WwhClient Create()
    {
        lock (_lock)
        {
            _wwhClient.Stop();
            if (_userDataStore.GetWwhIsLegacyVersion())
            {
                var profile = _userDataStore.GetUserDataList().Find(x => x.isSelected);
                var servers = _configuration.GetSection("Settings:WwhServerListLegacy").GetChildren().Select(x => new Uri(x.Value!)).ToList();
                log.Information("WWH: legacy connection to " + string.Join(", ", servers));
                _wwhClient.Start(new WWHClient(CertificateHelper.GetCert(profile?.CertificateCommonName ?? ""), _userDataStore.GetProxy() as WebProxy, servers));
            }
            else
            {
                log.Information("WWH: WWH3 connection to " + _configuration["Settings:WwhServer"]);
                // A new profile has another certificate, and so another token.
                _tokenApi.InvalidateToken();
                _wwhClient.Start(null);
            }
            return _wwhClient;
        }
    }
}

/// <summary>
/// Puts the access token on each request; a refused token is fetched anew once and the request
/// sent again.
/// </summary>
public class TokenRefreshHandler : DelegatingHandler
{
    private readonly ITokenApi _tokenApi;

    public TokenRefreshHandler(ITokenApi tokenApi)
    {
        _tokenApi = tokenApi;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _tokenApi.GetTokenAsync());
        var response = await base.SendAsync(request, cancellationToken);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            _tokenApi.InvalidateToken();
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _tokenApi.GetTokenAsync());
            response = await base.SendAsync(request, cancellationToken);
        }
        return response;
    }
}
