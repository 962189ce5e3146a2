using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace JALVIVIK.VPN.Client.UserInterface.WWH;

/// <summary>
/// Sends through the user's proxy (UserDataStore), no client certificate.
/// </summary>
public class ProxyHttpClientHandler : HttpClientHandler
{
    protected readonly ILogger _logger;

    public ProxyHttpClientHandler(UserDataStore userDataStore, IConfiguration configuration, ILogger logger)
    {
        _logger = logger;
        var proxy = userDataStore.GetProxy();
        UseProxy = proxy != null;
        Proxy = proxy;
    }
}

/// <summary>
/// Sends through the user's proxy with the client certificate of the selected profile, looked up
/// by its common name when a request goes out and the selected profile is another than before
/// (the handler lives as long as the program).
/// </summary>
public class CertBasedHttpClientHandler : ProxyHttpClientHandler
{
    private readonly UserDataStore _userDataStore;
    private string? _commonName;

    public CertBasedHttpClientHandler(UserDataStore userDataStore, IConfiguration configuration, ILogger<CertBasedHttpClientHandler> logger)
        : base(userDataStore, configuration, logger)
    {
        _userDataStore = userDataStore;
        ClientCertificateOptions = ClientCertificateOption.Manual;
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var commonName = _userDataStore.GetUserDataList().Find(x => x.isSelected)?.CertificateCommonName ?? "";
        lock (ClientCertificates)
        {
            if (commonName != _commonName)
            {
                _commonName = commonName;
                ClientCertificates.Clear();
                var certificate = CertificateHelper.GetCert(commonName);
                if (certificate != null)
                {
                    ClientCertificates.Add(certificate);
                }
                else
                {
                    _logger.LogWarning("No client certificate for the selected profile");
                }
            }
        }
        return base.SendAsync(request, cancellationToken);
    }
}
