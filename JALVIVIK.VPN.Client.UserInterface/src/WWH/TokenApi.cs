using System.Net.Http;
using System.Text;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using Newtonsoft.Json;

namespace JALVIVIK.WWH3.Client;

public interface ITokenApi
{
    Task<string> GetTokenAsync();

    void InvalidateToken();
}

/// <summary>
/// Gets the management server's access token (JWT) over the "no-auth-client", which carries no
/// token handler of its own, and keeps it until it runs out or is refused.
/// </summary>
public class TokenApi : ITokenApi
{
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// One caller at a time, so concurrent callers with an expired token cause one token request,
    /// not one each.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    private HeartbeatAccessTokenDto? _token;

    public TokenApi(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<string> GetTokenAsync()
    {
        await _lock.WaitAsync();
        try
        {
            // EndDate of Unspecified kind is taken as local time. There is no margin: a token
            // ending a second from now is still handed out.
            if (_token == null || _token.EndDate.ToUniversalTime() <= DateTime.UtcNow)
            {
                var request = new HeartbeatTokenRequest { Scopes = new List<HeartbeatScopeDto> { HeartbeatScopeDto.Heartbeat } };
                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                var response = await _httpClientFactory.CreateClient("no-auth-client").PostAsync("token", content);
                if (!response.IsSuccessStatusCode)
                {
                    throw new WwhServerException(response.StatusCode);
                }
                _token = JsonConvert.DeserializeObject<HeartbeatAccessTokenDto>(await response.Content.ReadAsStringAsync());
            }
            return _token!.Jwt;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Not under the lock; the next GetTokenAsync then requests a new token.
    /// </summary>
    public void InvalidateToken()
    {
        _token = null;
    }
}
