using System.Net.Http;
using System.Text;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using Newtonsoft.Json;

namespace JALVIVIK.WWH3.Client;

public interface IWwhApi
{
    /// <summary>
    /// The server holds the heartbeat for up to serverDelay seconds and answers with the tasks
    /// it has for this client.
    /// </summary>
    Task<HeartbeatResultDto> HeartbeatAsync(int serverDelay, CancellationToken cancellationToken);

    Task SendActionResultAsync(WwhActionResultDto result);

    /// <summary>
    /// One part of the client's configuration, by its ConfigEndpoint name.
    /// </summary>
    Task<T> GetConfigAsync<T>(string configEndpoint);
}

/// <summary>
/// The management server's API over the "wwh-jwt" client (client certificate plus token).
/// </summary>
public class WwhApi : IWwhApi
{
    private readonly IHttpClientFactory _httpClientFactory;

    public WwhApi(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<HeartbeatResultDto> HeartbeatAsync(int serverDelay, CancellationToken cancellationToken)
    {
        var client = _httpClientFactory.CreateClient("wwh-jwt");
        // The request may stay open as long as the server holds it, plus time to answer.
        client.Timeout = TimeSpan.FromSeconds(serverDelay + 30);
        var response = await client.PostAsync("heartbeat", new StringContent("", Encoding.UTF8, "application/json"), cancellationToken);
        return await ReadAsync<HeartbeatResultDto>(response);
    }

    public async Task SendActionResultAsync(WwhActionResultDto result)
    {
        var content = new StringContent(JsonConvert.SerializeObject(result), Encoding.UTF8, "application/json");
        EnsureSuccess(await _httpClientFactory.CreateClient("wwh-jwt").PostAsync("action_result", content));
    }

    public async Task<T> GetConfigAsync<T>(string configEndpoint)
    {
        return await ReadAsync<T>(await _httpClientFactory.CreateClient("wwh-jwt").GetAsync("config/" + configEndpoint));
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        EnsureSuccess(response);
        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync())!;
    }

    private static void EnsureSuccess(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            throw new WwhServerException(response.StatusCode);
        }
    }
}

/// <summary>
/// The server answered with an error status (net48's HttpRequestException does not carry it).
/// </summary>
public class WwhServerException : HttpRequestException
{
    public WwhServerException(System.Net.HttpStatusCode statusCode) : base("WWH server answered " + (int)statusCode + " " + statusCode)
    {
        StatusCode = statusCode;
    }

    public System.Net.HttpStatusCode StatusCode { get; }
}
