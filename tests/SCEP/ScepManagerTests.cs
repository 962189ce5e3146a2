using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using JALVIVIK.SCEP;
using JALVIVIK.SCEP.Models;
using Xunit;

namespace Tests.SCEP;

// ScepManager with the sscep stand-in (stubs/sscep, copied beside the tests) and Debian's openssl;
// a loopback listener stands for the SCEP server the URL names.
public class ScepManagerTests : IDisposable
{
    private const string Openssl = "/usr/bin/openssl";
    private const string CnPrefix = "scep-test-";
    private static readonly string Sscep = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sscep.exe");
    private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
    private readonly List<string> folders = new();

    private readonly string Url;

    public ScepManagerTests()
    {
        server.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/scep/pkiclient.exe";
    }

    public void Dispose()
    {
        server.Stop();
        folders.ForEach(folder => Directory.Delete(folder, true));
        var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        foreach (var certificate in new X509Certificate2Collection(store.Certificates))
        {
            if (certificate.Subject.Contains(CnPrefix))
            {
                store.Remove(certificate);
            }
        }
        store.Close();
    }

    private static X509Certificate2 FindInStore(string commonName)
    {
        var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        var found = store.Certificates.Cast<X509Certificate2>().SingleOrDefault(certificate => certificate.Subject == "CN=" + commonName);
        store.Close();
        return found;
    }

    // a copy of the stand-in and its test CA whose getca answers the CA's certificates in the order given
    private string StandInAnswering(params int[] order)
    {
        Assert.True(new ScepManager(Url, Sscep, Openssl).GetCa());
        var folder = Path.Combine(Path.GetTempPath(), "sscep-" + Guid.NewGuid().ToString("N"));
        folders.Add(folder);
        Directory.CreateDirectory(Path.Combine(folder, "sscep-ca"));
        File.Copy(Sscep, Path.Combine(folder, "sscep.exe"));
        foreach (var file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Sscep), "sscep-ca")))
        {
            File.Copy(file, Path.Combine(folder, "sscep-ca", Path.GetFileName(file)));
        }
        var answer = Path.Combine(folder, "sscep-ca", "getca.pem");
        var certificates = Regex.Matches(File.ReadAllText(answer), "-----BEGIN CERTIFICATE-----[^-]+-----END CERTIFICATE-----\n");
        File.WriteAllText(answer, string.Concat(order.Select(index => certificates[index].Value)));
        return Path.Combine(folder, "sscep.exe");
    }

    [Fact]
    public void RequestCertificatePutsEachCommonNameIntoTheUserStore()
    {
        var manager = new ScepManager(Url, Sscep, Openssl);

        Assert.Equal(ScepStatus.OK, manager.RequestCertificate(CnPrefix + "a"));
        Assert.Equal(ScepStatus.OK, manager.RequestCertificate(CnPrefix + "a1"));
        // a second request for a name replaces its certificate, and only its own
        Assert.Equal(ScepStatus.OK, manager.RequestCertificate(CnPrefix + "a"));

        Assert.Contains("SUB CA", FindInStore(CnPrefix + "a").Issuer);
        Assert.NotNull(FindInStore(CnPrefix + "a1"));
        Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "awcpscep*"));
    }

    [Fact]
    public void CaCertificatesAreSortedBySubjectInAnyPosition()
    {
        // the stand-in answers RA signature, RA encryption, SUB, ROOT: here SUB, ROOT, RA signature, RA encryption
        var manager = new ScepManager(Url, StandInAnswering(2, 3, 0, 1), Openssl);

        Assert.Equal(ScepStatus.OK, manager.RequestCertificate(CnPrefix + "sorted"));
    }

    [Theory]
    [InlineData(new[] { 3 })]       // one certificate: not the pinned CA
    [InlineData(new[] { 0, 1, 2 })] // several, but not all four
    public void BadCaAnswerFailsGetCa(int[] order)
    {
        var manager = new ScepManager(Url, StandInAnswering(order), Openssl);

        Assert.Equal(ScepStatus.GET_CA_FAILED, manager.RequestCertificate(CnPrefix + "bad-ca"));
        Assert.Null(FindInStore(CnPrefix + "bad-ca"));
    }

    [Theory]
    [InlineData(false)] // no ROOT in the answer: the SUB CA twice
    [InlineData(true)]  // a ROOT that did not sign the SUB CA, e.g. a renewed one
    public void AnswerWithoutTheIssuingRootFailsTheCertificateCheck(bool otherRoot)
    {
        var sscep = StandInAnswering(0, 1, 2, 2);
        var answer = Path.Combine(Path.GetDirectoryName(sscep), "sscep-ca", "getca.pem");
        if (otherRoot)
        {
            var root = Path.ChangeExtension(answer, "g2");
            Process.Start(new ProcessStartInfo(Openssl, $"req -x509 -newkey rsa:2048 -nodes -keyout \"{root}.key\" -out \"{root}\" -subj \"/CN=JALVIVIK Test ROOT CA G2\" -days 30") { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            var text = File.ReadAllText(answer);
            File.WriteAllText(answer, text.Substring(0, text.LastIndexOf("-----BEGIN")) + File.ReadAllText(root));
        }
        var manager = new ScepManager(Url, sscep, Openssl);

        Assert.Equal(ScepStatus.CERTIFICAT_INVALID, manager.RequestCertificate(CnPrefix + "no-root"));
        Assert.Null(FindInStore(CnPrefix + "no-root"));
    }

    [Fact]
    public void UnreachableServerFailsGetCa()
    {
        server.Stop();

        Assert.Equal(ScepStatus.GET_CA_FAILED, new ScepManager(Url, Sscep, Openssl).RequestCertificate(CnPrefix + "unreachable"));
    }

    [Fact]
    public void ServerGoneAfterGetCaFailsEnroll()
    {
        // the listener takes the getca connection, then closes before the enroll
        server.AcceptTcpClientAsync().ContinueWith(accepted => { accepted.Result.Close(); server.Stop(); });

        Assert.Equal(ScepStatus.ENROLL_FAILED, new ScepManager(Url, Sscep, Openssl).RequestCertificate(CnPrefix + "gone"));
        Assert.Null(FindInStore(CnPrefix + "gone"));
    }

    [Fact]
    public void MissingOpensslFailsTheCsr()
    {
        Assert.Equal(ScepStatus.CSR_FAILED, new ScepManager(Url, Sscep, "/nonexistent/openssl").RequestCertificate(CnPrefix + "csr"));
    }
}
