using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH3.Client;

public interface ITokenApi
{
    Task<string> GetTokenAsync();
}

/// <summary>
/// Gets the management server's access token (JWT) over the certificate-authenticated "wwh"
/// client, which has no token handler of its own, and keeps it until it is refused.
/// </summary>
public class TokenApi : ITokenApi
{
    private readonly IHttpClientFactory _httpClientFactory;
    private string? _token;

    public TokenApi(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<string> GetTokenAsync()
    {
        if (_token == null)
        {
            var response = await _httpClientFactory.CreateClient("wwh").PostAsync("token", null);
            response.EnsureSuccessStatusCode();
            _token = (string?)JObject.Parse(await response.Content.ReadAsStringAsync())["token"];
        }
        return _token!;
    }

    public void InvalidateToken()
    {
        _token = null;
    }
}
