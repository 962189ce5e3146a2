using System.Net.Http;
using System.Net.Http.Headers;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.WWH3.Client;

namespace JALVIVIK.VPN.Client.UserInterface.Wwh;

/// <summary>
/// The UI's side of the management-server connection over WWH3.
/// </summary>
public class WwhClient
{
    private readonly WWH3Client _wwh3Client;

    public WwhClient(WWH3Client wwh3Client)
    {
        _wwh3Client = wwh3Client;
    }
}

/// <summary>
/// Hands out the management-server client for the protocol the user chose (legacy or WWH3).
/// </summary>
public class WwhClientFactory
{
    private readonly UserDataStore _userDataStore;
    private readonly WwhClient _wwhClient;

    public WwhClientFactory(UserDataStore userDataStore, WwhClient wwhClient)
    {
        _userDataStore = userDataStore;
        _wwhClient = wwhClient;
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
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && _tokenApi is TokenApi tokenApi)
        {
            tokenApi.InvalidateToken();
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _tokenApi.GetTokenAsync());
            response = await base.SendAsync(request, cancellationToken);
        }
        return response;
    }
}
