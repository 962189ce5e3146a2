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
/// by its common name when the handler is built.
/// </summary>
public class CertBasedHttpClientHandler : ProxyHttpClientHandler
{
    public CertBasedHttpClientHandler(UserDataStore userDataStore, IConfiguration configuration, ILogger<CertBasedHttpClientHandler> logger)
        : base(userDataStore, configuration, logger)
    {
        ClientCertificateOptions = ClientCertificateOption.Manual;
        var profile = userDataStore.GetUserDataList().Find(x => x.isSelected);
        var certificate = profile == null ? null : CertificateHelper.GetCert(profile.CertificateCommonName);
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
