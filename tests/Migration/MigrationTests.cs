using System.Diagnostics;
using System.Xml.Linq;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Migration;

// Runs Migration.exe as its users do, in a child process whose Mono registry (HOME, MONO_REGISTRY_PATH),
// %APPDATA% (XDG_CONFIG_HOME) and working directory lie in a temp folder. Keys are seeded and read as
// the files Mono keeps them in: one folder per key (lower case), values in values.xml.
public class MigrationTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own root. The seeded
    /// registry, config and logs of one test never reach another.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "migration-" + Guid.NewGuid().ToString("N"));
    private readonly string _exeDir = AppDomain.CurrentDomain.BaseDirectory;

    public MigrationTests()
    {
        Directory.CreateDirectory(_root);
        // The child runs with _root as its working directory, so its log settings must lie there.
        // The log it writes under logs is read in the machine-part test.
        File.Copy(Path.Combine(_exeDir, "migration_log_settings.json"), Path.Combine(_root, "migration_log_settings.json"));
    }

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// MONO_REGISTRY_PATH points at _root/machine. The key names below it must be lower case, as
    /// Mono stores them.
    /// </summary>
    private string Hklm(string key) => Path.Combine(_root, "machine", "LocalMachine", "software", "wow6432node", key);
    /// <summary>
    /// HOME is _root/home, so the current user's keys lie under .mono/registry there.
    /// </summary>
    private string Hkcu(string key) => Path.Combine(_root, "home", ".mono", "registry", "CurrentUser", "software", key);
    /// <summary>
    /// XDG_CONFIG_HOME stands for %APPDATA% in the child.
    /// </summary>
    private string UserDataJson => Path.Combine(_root, "home", ".config", "Telsarel", "userdata.json");

    /// <summary>
    /// Ints are written with type "int" and everything else as "string". With no values the key is
    /// just an empty &lt;values/&gt;, which still counts as an existing key.
    /// </summary>
    private static void Seed(string keyDir, params (string Name, object Value)[] values)
    {
        Directory.CreateDirectory(keyDir);
        var xml = new XElement("values", values.Select(v => new XElement("value",
            new XAttribute("name", v.Name), new XAttribute("type", v.Value is int ? "int" : "string"), v.Value)));
        File.WriteAllText(Path.Combine(keyDir, "values.xml"), xml.ToString());
    }

    /// <summary>
    /// Returns null when the key has no value of that name. Load throws when the key has no
    /// values.xml at all.
    /// </summary>
    private static string Value(string keyDir, string name) =>
        XDocument.Load(Path.Combine(keyDir, "values.xml")).Root.Elements("value")
            .FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;

    private void Run(params string[] args)
    {
        // Arguments are joined with single spaces and not quoted, so none may contain a space.
        var psi = new ProcessStartInfo(Path.Combine(_exeDir, "Migration.exe"), string.Join(" ", args))
        {
            WorkingDirectory = _root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        psi.EnvironmentVariables["HOME"] = Path.Combine(_root, "home");
        psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_root, "home", ".config");
        psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "machine");
        using var process = Process.Start(psi);
        // Stderr is drained in the background while stdout is read. Reading them one after the
        // other could block once the unread pipe's buffer fills.
        var error = process.StandardError.ReadToEndAsync();
        // Returns once certadd, which inherits the output, has exited as well.
        process.StandardOutput.ReadToEnd();
        error.Wait();
        // Waits for exit only after both streams are drained, so ExitCode is set.
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }

    [Fact]
    public void MachinePart_MovesVelretroValuesToAwcp_AndAddsCertificatesThroughCertadd()
    {
        // The empty Channel checks that empty strings survive the move.
        Seed(Hklm("velretro/blx"), ("InstallDir", @"C:\Program Files\velretro"), ("Channel", ""));
        // An int value, checked further down to keep its "int" type under awcp.
        Seed(Hklm("velretro/openvpn"), ("Verbose", 3));
        // A key without values must still be created under awcp.
        Seed(Hklm("velretro/scep"));
        // On the machine part this key is deleted, not moved.
        Seed(Hklm("velretro/openvpnsettings"), ("LogFile", "openvpn.log"));
        var externals = Path.Combine(_exeDir, "Externals");
        var certificates = new[] { "DigiCertHighAssuranceEVRootCA.crt", "openvpn234.cer" };
        try
        {
            foreach (var name in certificates)
            {
                // Throwaway self-signed certificates with the file names the exe looks for in
                // Externals. The key goes to /dev/null. This needs openssl on PATH, and its exit
                // code is not checked.
                Process.Start(new ProcessStartInfo("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout /dev/null -days 1 -subj /CN={name} -out {Path.Combine(externals, name)}")
                    { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            }

            Run();

            Assert.Equal(@"C:\Program Files\velretro", Value(Hklm("awcp/blx"), "InstallDir"));
            Assert.Equal("", Value(Hklm("awcp/blx"), "Channel"));
            Assert.Equal("3", Value(Hklm("awcp/openvpn"), "Verbose"));
            Assert.Equal("int", (string)XDocument.Load(Path.Combine(Hklm("awcp/openvpn"), "values.xml")).Root.Element("value").Attribute("type"));
            Assert.Null(Value(Hklm("velretro/blx"), "InstallDir"));
            Assert.False(Directory.Exists(Hklm("velretro/openvpnsettings")));
            Assert.True(Directory.Exists(Hklm("awcp/scep")));
            // certadd inherits XDG_CONFIG_HOME, so its stores lie under the temp config folder.
            var certs = Path.Combine(_root, "home", ".config", ".mono", "certs");
            Assert.Single(Directory.GetFiles(Path.Combine(certs, "Trust")));
            Assert.Single(Directory.GetFiles(Path.Combine(certs, "TrustedPublisher")));
            // The run must leave exactly one log file, and that log must end with the closing
            // line.
            Assert.Contains("Closing Application", File.ReadAllText(Directory.GetFiles(Path.Combine(_root, "logs")).Single()));
        }
        finally
        {
            // Externals is beside the tests, not in _root, so the generated files must be removed
            // by hand.
            foreach (var name in certificates)
            {
                File.Delete(Path.Combine(externals, name));
            }
        }
    }

    [Fact]
    public void UserPart_WritesUserDataJson_MovesProxySettings_AndRemovesOldKeys()
    {
        Seed(Hkcu("velretro/blx"), ("CurrentCN", "jdoe-laptop"));
        Seed(Hkcu("awcp/client"), ("Language", "en-US"), ("AuthenticationType", 1));
        // UseProxy 1 and ProxyRetry 0 become true and false in the JSON.
        Seed(Hkcu("velretro/openvpnsettings"), ("UseProxy", 1), ("ProxyRetry", 0), ("ProxyIP", "proxy.example"),
            ("ProxyPort", "3128"), ("ProxyAuthMethod", "basic"), ("ProxyUser", "jdoe"));

        Run("-user");

        var settings = JsonConvert.DeserializeObject<Programm.UserSetting>(File.ReadAllText(UserDataJson));
        // Only the language part of "en-US" is kept.
        Assert.Equal("en", settings.Language);
        var profile = Assert.Single(settings.UserDataList);
        // One profile built from CurrentCN, with the fixed name "Default Profile", marked as
        // selected.
        Assert.Equal(("Default Profile", "jdoe-laptop", Programm.AuthenticationType.SoftwareCertificate, true),
            (profile.Username, profile.CertificateCommonName, profile.AuthenticationType, profile.isSelected));
        var proxy = settings.ProxySetting;
        Assert.Equal(("basic", "proxy.example", "3128", "jdoe", true, false),
            (proxy.Method, proxy.IP, proxy.Port, proxy.User, proxy.UseProxy, proxy.Retry));
        // Proxy values are copied to awcp before the old keys, including awcp/client, are removed.
        Assert.Equal("proxy.example", Value(Hkcu("awcp/openvpnsettings"), "ProxyIP"));
        Assert.False(Directory.Exists(Hkcu("velretro/blx")));
        Assert.False(Directory.Exists(Hkcu("velretro/openvpnsettings")));
        Assert.False(Directory.Exists(Hkcu("awcp/client")));
    }

    [Fact]
    public void MissingSourceKeys_MachinePartCreatesOnlyAwcp_UserPartWritesEmptyGermanSettings()
    {
        Run();
        Assert.True(Directory.Exists(Hklm("awcp")));
        Assert.False(Directory.Exists(Hklm("awcp/blx")));

        Run("-user");
        var settings = JsonConvert.DeserializeObject<Programm.UserSetting>(File.ReadAllText(UserDataJson));
        Assert.Empty(settings.UserDataList);
        // Without a client key the language falls back to "de".
        Assert.Equal("de", settings.Language);
        Assert.False(settings.ProxySetting.UseProxy);
    }

    [Fact]
    public void ExistingUserDataJson_IsKeptOnceTheOldKeysAreGone_AndRebuiltWhileTheyRemain()
    {
        Seed(Hkcu("velretro/blx"), ("CurrentCN", "jdoe-laptop"));
        Seed(Hkcu("awcp/client"), ("AuthenticationType", 0));
        Directory.CreateDirectory(Path.GetDirectoryName(UserDataJson));
        File.WriteAllText(UserDataJson, "{}");

        // While the old keys exist, an existing userdata.json is rebuilt from them.
        Run("-user");
        Assert.Equal("jdoe-laptop", Assert.Single(JsonConvert.DeserializeObject<Programm.UserSetting>(File.ReadAllText(UserDataJson)).UserDataList).CertificateCommonName);

        // The first run removed the old keys. Resetting the file shows whether the second run
        // writes it at all.
        File.WriteAllText(UserDataJson, "{}");
        Run("-user");
        Assert.Equal("{}", File.ReadAllText(UserDataJson));
    }
}
