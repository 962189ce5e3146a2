using System.Globalization;
using System.Net;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using Xunit;

namespace Tests.UI;

public class UserDataStoreTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
    private readonly string _file;

    public UserDataStoreTests()
    {
        // The nested folder is not created here, so a store may start where neither folder nor
        // file exists.
        _file = Path.Combine(_dir, "Telsarel", "userdata.json");
    }

    public void Dispose()
    {
        if (Directory.Exists(_dir))
        {
            Directory.Delete(_dir, true);
        }
    }

    [Fact]
    public void ReadsTheFileTheMigrationToolWrites()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        // AuthenticationType 1 must read as SoftwareCertificate. Port is a string in this file.
        File.WriteAllText(_file, "{\"UserDataList\":[{\"Username\":\"Home\",\"AuthenticationType\":1,\"SmartCardPassword\":null," +
            "\"CertificateCommonName\":\"cn-home\",\"AuthStatus\":false,\"isSelected\":true,\"DisableRemoteVpn\":false}]," +
            "\"Language\":\"en\",\"IsMinimized\":false,\"ShowInTaskbar\":true,\"IsWwhLegacy\":true," +
            "\"ProxySetting\":{\"Method\":\"basic\",\"IP\":\"proxy.test\",\"Port\":\"3128\",\"Retry\":false,\"UseProxy\":true,\"Password\":\"secret\",\"User\":\"bob\",\"Verbose\":null}}");

        var store = new UserDataStore(_file);

        Assert.Equal("en", store.GetLanguage());
        var profile = Assert.Single(store.GetUserDataList());
        Assert.Equal(AuthenticationType.SoftwareCertificate, profile.AuthenticationType);
        Assert.Equal("cn-home", profile.CertificateCommonName);
        Assert.True(profile.isSelected);
        Assert.True(store.GetShowTaskbarSetting());
        Assert.True(store.GetWwhIsLegacyVersion());
        var proxy = Assert.IsType<WebProxy>(store.GetProxy());
        Assert.Equal(new Uri("http://proxy.test:3128/"), proxy.Address);
        Assert.Equal("bob", ((NetworkCredential)proxy.Credentials).UserName);
    }

    [Fact]
    public void MissingOrBrokenFileGivesEmptySettingsAndLeavesTheFile()
    {
        var missing = new UserDataStore(_file);
        Assert.Empty(missing.GetUserDataList());
        Assert.Null(missing.GetLanguage());
        Assert.False(missing.GetProxySetting().UseProxy);
        Assert.Null(missing.GetProxy());
        // Only reading defaults must not create the file.
        Assert.False(File.Exists(_file));

        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        File.WriteAllText(_file, "{ not json");
        var broken = new UserDataStore(_file);
        Assert.Empty(broken.GetUserDataList());
        // The unreadable file stays as it was and is not overwritten with defaults.
        Assert.Equal("{ not json", File.ReadAllText(_file));
    }

    [Fact]
    public void EachChangeIsSavedAndReadBackButNotTheProxyPassword()
    {
        // UpdateLanguage changes the thread's UI culture, as asserted below, so the old one is
        // kept for restoring.
        var oldCulture = Thread.CurrentThread.CurrentUICulture;
        try
        {
            var store = new UserDataStore(_file);
            var languageEvents = 0;
            store.OnLanguageUpdated += (s, e) => languageEvents++;

            store.UpdateLanguage("de");
            store.AddUserData(new UserData { Username = "Work", AuthenticationType = AuthenticationType.Smartcard, CertificateCommonName = "cn-work" });
            store.UpdateProxySettings(new ProxySetting { UseProxy = true, IP = "10.0.0.1", Port = "8080", User = "alice", Password = "pw-not-stored" });
            store.UpdateDisableRemoteVpn(true);

            Assert.Equal(1, languageEvents);
            Assert.Equal("de", Thread.CurrentThread.CurrentUICulture.Name);
            // The password given to UpdateProxySettings must never reach the file.
            Assert.DoesNotContain("pw-not-stored", File.ReadAllText(_file));

            // A second store reads back from disk what the first one wrote.
            var reread = new UserDataStore(_file);
            Assert.Equal("de", reread.GetLanguage());
            var profile = Assert.Single(reread.GetUserDataList());
            Assert.Equal(AuthenticationType.Smartcard, profile.AuthenticationType);
            Assert.Equal("cn-work", profile.CertificateCommonName);
            Assert.Equal("10.0.0.1", reread.GetProxySetting().IP);
            Assert.True(reread.GetDisableRemoteVpn());
        }
        finally
        {
            // The default for new threads and this thread's culture are both reset, so later tests
            // do not start in "de".
            CultureInfo.DefaultThreadCurrentUICulture = null;
            Thread.CurrentThread.CurrentUICulture = oldCulture;
        }
    }
}
