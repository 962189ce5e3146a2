using System.Net.Http;

namespace JALVIVIK.WWH3.Client;

public interface IWwhApi
{
}

/// <summary>
/// The management server's API over the "wwh-jwt" client (client certificate plus token); its
/// calls belong to the UI's WWH work.
/// </summary>
public class WwhApi : IWwhApi
{
    private readonly IHttpClientFactory _httpClientFactory;

    public WwhApi(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }
}

/// <summary>
/// The WWH3 protocol client the UI uses when the legacy protocol is off.
/// </summary>
public class WWH3Client
{
    private readonly IWwhApi _wwhApi;

    public WWH3Client(IWwhApi wwhApi)
    {
        _wwhApi = wwhApi;
    }
}
