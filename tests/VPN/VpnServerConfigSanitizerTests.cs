using System.Text.RegularExpressions;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client;
using Xunit;

namespace Tests.VPN;

[Collection("VPN")]
public class VpnServerConfigSanitizerTests
{
    [Fact]
    public void OptionsAreRebuiltWithQuotedValuesAndOneFilePerPlaceholder()
    {
        // Quotes are dropped around a value without spaces and kept around one with a space. %CA%
        // and %ca% resolve to the same file, and the quoted "--ping 10" stays a single value.
        VpnServerListDto server = Server("--cipher \"AES-256-GCM\" --verify-x509-name \"vpn server\" name --ca %CA% --tls-auth %ca% 1 --float \"--ping 10\"");
        server.Files.Add(new VpnConfigFile { Id = "ca", Content = "-----BEGIN CERTIFICATE-----" });

        string options = new VpnServerConfigSanitizer().BuildServerOptions(server);

        // The back-reference \1 requires the same temp file for both placeholders.
        Match match = Regex.Match(options, @"^ --cipher AES-256-GCM --verify-x509-name ""vpn server"" name --ca (\S+) --tls-auth \1 1 --float ""--ping 10""$");
        Assert.True(match.Success, options);
        string caFile = match.Groups[1].Value;
        Assert.Equal("-----BEGIN CERTIFICATE-----", File.ReadAllText(caFile));

        // DeleteTempFiles is static, so it is not tied to the instance that wrote the file.
        VpnServerConfigSanitizer.DeleteTempFiles();
        Assert.False(File.Exists(caFile));
    }

    /// <summary>
    /// The rows cover a denied option, a denied option in upper case, a management binding, a
    /// placeholder without a file, a stray %, an unclosed quote, and a value before any option.
    /// </summary>
    [Theory]
    [InlineData("--cipher AES-256-GCM --up /bin/sh")]
    [InlineData("--REMOTE 192.0.2.1 1194")]
    [InlineData("--management 0.0.0.0 7505")]
    [InlineData("--ca %missing%")]
    [InlineData("--cipher AES%256")]
    [InlineData("--cipher \"AES-256-GCM")]
    [InlineData("AES-256-GCM --cipher")]
    public void UnsafeOrMalformedConfigsAreRejected(string config)
    {
        Assert.Throws<InvalidVpnServerConfigException>(() => new VpnServerConfigSanitizer().BuildServerOptions(Server(config)));
    }

    [Fact]
    public void UnlistedOptionsPassUntilTheAllowListIsEnforced()
    {
        Assert.Equal(" --nobind", new VpnServerConfigSanitizer().BuildServerOptions(Server("--nobind")));

        // The flag is static. It is reset in finally so the other tests of the serial "VPN"
        // collection see the default.
        VpnServerConfigSanitizer.EnforceAllowList = true;
        try
        {
            Assert.Throws<InvalidVpnServerConfigException>(() => new VpnServerConfigSanitizer().BuildServerOptions(Server("--nobind")));
        }
        finally
        {
            VpnServerConfigSanitizer.EnforceAllowList = false;
        }
    }

    /// <summary>
    /// The rows cover a missing address, an octet above 255, a host name with a space and "!",
    /// ports 0 and 65536 outside 1..65535, and an unknown or missing protocol.
    /// </summary>
    [Theory]
    [InlineData(null, null, 1194, "udp")]
    [InlineData("300.1.2.3", null, 1194, "udp")]
    [InlineData(null, "bad host!", 1194, "udp")]
    [InlineData("192.0.2.1", null, 0, "udp")]
    [InlineData("192.0.2.1", null, 65536, "tcp")]
    [InlineData("192.0.2.1", null, 1194, "icmp")]
    [InlineData("192.0.2.1", null, 1194, null)]
    public void EntriesWithoutUsableConnectionDataStayOutOfThePool(string ip, string dns, int port, string protocol)
    {
        var bad = new VpnServerListDto { Ip = ip, Dns = dns, Port = port, Protocol = protocol };
        // An empty config still leaves this entry usable, so the config plays no part in the pool
        // check.
        VpnServerListDto good = Server("");

        var context = new VpnSessionContext("cn", null, "openvpn.exe", "", -1, new List<VpnServerListDto> { bad, good });

        Assert.Equal(1, context.ServerCount);
        Assert.Same(good, context.CurrentServer);
    }

    [Fact]
    public void CommandLineCarriesServerManagementProxyAndShaper()
    {
        var proxy = new ProxyConfig("proxy.test", "3128", "ntlm", "user", "secret");
        var context = new VpnSessionContext("Test User", proxy, "openvpn.exe", "TAP VPN", 5000, new List<VpnServerListDto> { Server("--cipher AES-256-GCM") });

        string cmdLine = new OpenVPNCmdLineFactory(context).GetCmdLine();

        // Proxy credentials and the management password reach the command line only as file paths.
        // --remote takes Dns rather than Ip.
        Match match = Regex.Match(cmdLine, @"^--client --dev tun --dev-node ""TAP VPN"" --proto udp --remote vpn\.test 1194 --cryptoapicert ""SUBJ:Test User"" " +
            @"--http-proxy proxy\.test 3128 ""([^""]+)"" ntlm --management 127\.0\.0\.1 (\d+) ""([^""]+)"" --management-hold --shaper 5000 --cipher AES-256-GCM$");
        Assert.True(match.Success, cmdLine);
        Assert.Equal(OpenVPNCmdLineFactory.ManagementPort.ToString(), match.Groups[2].Value);
        // Each credential sits on its own line, and the last line also ends with a newline.
        Assert.Equal("user\nsecret\n", File.ReadAllText(match.Groups[1].Value));
        Assert.Equal(OpenVPNCmdLineFactory.MgmtPassword + "\n", File.ReadAllText(match.Groups[3].Value));

        OpenVPNCmdLineFactory.DeletePasswordFile();
        OpenVPNCmdLineFactory.DeleteManagementPasswordFile();
        Assert.False(File.Exists(match.Groups[1].Value) || File.Exists(match.Groups[3].Value));
    }

    private static VpnServerListDto Server(string config)
    {
        return new VpnServerListDto { Name = "vpn", Ip = "192.0.2.1", Dns = "vpn.test", Port = 1194, Protocol = "udp", Config = config };
    }
}
