using System.Globalization;
using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.DetailDialogs;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.DetailDialogs;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.UI.ViewTestHelpers;
using AppContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

/// <summary>
/// The settings page with two profiles in userdata.json; every change is read back from the file
/// (or the registry for autostart). The autostart keys the page writes are put back afterwards.
/// </summary>
public class ConfigViewTests : IDisposable
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string RunValue = "MELLARA-Vpn-Client";

    private readonly string _dir = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N"));
    private readonly string _file;
    private readonly string _oldDir = Environment.CurrentDirectory;
    private readonly CultureInfo _oldCulture = Thread.CurrentThread.CurrentUICulture;
    /// <summary>
    /// Both are read before any test writes, so Dispose can put the user's registry back as it was.
    /// </summary>
    private readonly bool _autostartKeyExisted = Registry.CurrentUser.OpenSubKey(@"Software\MELLARA") != null;
    private readonly object _runValue = Registry.CurrentUser.OpenSubKey(RunKey)?.GetValue(RunValue);
    private readonly IConfiguration _configuration = new ConfigurationBuilder().Build();

    public ConfigViewTests()
    {
        ViewTestHelpers.ClaimWinFormsThread();
        _file = Path.Combine(_dir, "Telsarel", "userdata.json");
        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        // The views load their images from ./Resources, as the UI runs in its own folder.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
    }

    public void Dispose()
    {
        // The language switch can leave a process-wide default UI culture. It is cleared so that
        // later tests do not inherit the German texts.
        CultureInfo.DefaultThreadCurrentUICulture = null;
        Thread.CurrentThread.CurrentUICulture = _oldCulture;
        Environment.CurrentDirectory = _oldDir;
        // The test writes its own Run value, so the user's old value is restored, or the test's
        // value is removed if there was none.
        if (_runValue != null)
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\" + RunKey, RunValue, _runValue);
        }
        else
        {
            Registry.CurrentUser.OpenSubKey(RunKey, true)?.DeleteValue(RunValue, false);
        }
        // The key is removed only if the test created it.
        if (!_autostartKeyExisted)
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\MELLARA", false);
        }
        Directory.Delete(_dir, true);
    }

    private (ConfigView view, UserDataStore store, AppContext appContext) Open(string firstUsername = "Office", bool plantSelected = false)
    {
        // Office is selected unless plantSelected is set. AuthenticationType 1 is shown as
        // "Software certificate" and 0 as "Smartcard", as the assertions below read them.
        File.WriteAllText(_file, "{\"Language\":\"en\",\"UserDataList\":[" +
            "{\"Username\":\"" + firstUsername + "\",\"AuthenticationType\":1,\"CertificateCommonName\":\"cn-office\",\"isSelected\":" + (!plantSelected).ToString().ToLower() + "}," +
            "{\"Username\":\"Plant\",\"AuthenticationType\":0,\"CertificateCommonName\":\"cn-plant\",\"isSelected\":" + plantSelected.ToString().ToLower() + "}]}");
        var store = new UserDataStore(_file);
        store.UpdateLanguage("en");
        var appContext = new AppContext(_configuration, new ClientErrorHandler());
        return (new ConfigView(store, appContext, _configuration), store, appContext);
    }

    [Fact]
    public void LanguageSwitchChangesTheTextsOfEveryPageAtOnceAndIsSaved()
    {
        var (view, store, appContext) = Open(plantSelected: true);
        using var support = new SupportView(appContext, store);
        using (view)
        {
            // Index 0 is German, as the texts asserted next show.
            Find<ComboBox>(view, "comboBoxLanguage").SelectedIndex = 0;

            Assert.Equal("Einstellungen", Find<Label>(view, "lblSettings").Text);
            Assert.Equal("In der Taskleiste anzeigen", Find<CheckBox>(view, "checkboxTaskbar").Text);
            // The support page was opened before the switch, yet it changes too.
            Assert.Equal("Protokolldatei des Clients", Find<Label>(support, "lblTitleLogging").Text);
            // The selected profile is a smartcard one, and stays shown as such.
            Assert.Equal("Smartcard", Find<Label>(view, "lblContentAuthType").Text);
            // A fresh store reads the file, so this proves the language was saved and not just
            // kept in memory.
            Assert.Equal("de", new UserDataStore(_file).GetLanguage());
        }
    }

    [Fact]
    public void TaskbarLegacyAndRemoteVpnSwitchesAreSaved()
    {
        var (view, _, _) = Open();
        using (view)
        {
            Find<CheckBox>(view, "checkboxTaskbar").Checked = true;
            Find<CheckBox>(view, "cbDisableRemoteVpn").Checked = true;
            Find<CheckBox>(view, "checkBoxWwhLegacy").Checked = true;

            // The legacy switch is saved on a worker.
            var reread = new UserDataStore(_file);
            // Polls for up to 10 s, reading the file anew every 50 ms.
            for (var until = DateTime.Now.AddSeconds(10); !reread.GetWwhIsLegacyVersion() && DateTime.Now < until; reread = new UserDataStore(_file))
            {
                Thread.Sleep(50);
            }
            Assert.True(reread.GetWwhIsLegacyVersion());
            Assert.True(reread.GetShowTaskbarSetting());
            Assert.True(reread.GetDisableRemoteVpn());
        }
    }

    [Fact]
    public void AutostartSetsAndRemovesTheRunEntry()
    {
        var (view, _, _) = Open();
        using (view)
        {
            var autostart = Find<CheckBox>(view, "cbAutostart");
            autostart.Checked = true;
            // The Run value is the quoted program path followed by the start-minimized switch.
            Assert.EndsWith("\" --start-minimized", (string)Registry.CurrentUser.OpenSubKey(RunKey).GetValue(RunValue));
            Assert.True(new SettingsManager("", "").IsAutoStartOnSystemStartUp());

            autostart.Checked = false;
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue(RunValue));
            Assert.False(new SettingsManager("", "").IsAutoStartOnSystemStartUp());
        }
    }

    [Fact]
    public void SettingsWrittenToTheRoamingCopyAreReadBack()
    {
        // The roaming copies the update methods write (Mono's %APPDATA% is XDG_CONFIG_HOME), without
        // the keys written here; the working folder's appsettings_IDA.json holds 1 for both.
        var roaming = Directory.CreateDirectory(Path.Combine(_dir, "testBLX")).FullName;
        // The two files use different key casing, Settings/Client and settings/client, and each is
        // written in its own casing.
        File.WriteAllText(Path.Combine(roaming, "appsettings_IDA.json"), "{\"Settings\":{\"Client\":{\"language\":\"de\"}}}");
        File.WriteAllText(Path.Combine(roaming, "appsettings_ZENTARIX.json"), "{\"settings\":{\"client\":{\"language\":\"de\"}}}");
        var oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // Restored in finally, so later tests read their settings from the default folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
        try
        {
            var sm = new SettingsManager("", "");
            sm.SetAuthenticationType(AuthenticationType.Smartcard);
            Assert.Equal(AuthenticationType.Smartcard, sm.GetAuthenticationType());
            sm.SetRemoteVpnAllowed(false);
            Assert.False(sm.IsRemoteVpnEnableAllowed());
            sm.SetRemoteVpnAllowed(true);
            Assert.True(sm.IsRemoteVpnEnableAllowed());

            ConfigManager.UpdateProxySettings("127.0.0.1:3128");
            var client = JObject.Parse(File.ReadAllText(Path.Combine(roaming, "appsettings_ZENTARIX.json")))["settings"]["client"];
            // The language survives, so the proxy is merged into the existing file and the file is
            // not replaced.
            Assert.Equal(("de", "127.0.0.1:3128"), ((string)client["language"], (string)client["proxy"]));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
        }
    }

    [Fact]
    public void ProxyDialogSettingIsSavedAndShown()
    {
        var (view, _, _) = Open();
        using (view)
        {
            view.Show();
            AnswerModal<ProxyServerDetailDialog>(() => Find<Button>(view, "button1").PerformClick(), dialog =>
            {
                Click(Find<CheckBox>(dialog, "toggleBtnActiveProxyServerDetails"));
                Find<TextBox>(dialog, "txtBxIp").Text = "127.0.0.1";
                Find<TextBox>(dialog, "txtBxPort").Text = "3128";
                Find<Button>(dialog, "btnSaveProxyServerDetails").PerformClick();
            });

            Assert.Equal("Active", Find<Label>(view, "lblContentProxyServerStatus").Text);
            var proxy = new UserDataStore(_file).GetProxySetting();
            Assert.True(proxy.UseProxy);
            // With no authentication chosen, the method is saved as "none".
            Assert.Equal(("127.0.0.1", "3128", "none"), (proxy.IP, proxy.Port, proxy.Method));
        }
    }

    [Fact]
    public void ProfileChosenInTheProfilesDialogIsSavedAndShownOnThePage()
    {
        // A selected profile without a name makes the page ask for a profile when it is shown.
        var (view, _, _) = Open(firstUsername: "");
        using (view)
        {
            // The dialog opens while the page is being shown, so showing the page is the action
            // that brings up the modal.
            AnswerModal<ProfilesOverViewDetailDialog>(() =>
            {
                view.Show();
                Application.DoEvents();
            }, dialog =>
            {
                var list = Find<ListView>(dialog, "listViewProfiles");
                // The profile with no name is listed with empty text.
                Assert.Equal(new[] { "", "Plant" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                list.Items[1].Selected = true;
                Find<Button>(dialog, "btnSwitch").PerformClick();
            });

            Assert.Equal(("Plant", "Smartcard", "cn-plant"),
                (Find<Label>(view, "lblContentUsername").Text, Find<Label>(view, "lblContentAuthType").Text, Find<Label>(view, "lblCommonName").Text));
            Assert.Equal("Plant", new UserDataStore(_file).GetUserDataList().Single(u => u.isSelected).Username);

            // The page's switch button: the labels follow the choice.
            AnswerModal<ProfilesOverViewDetailDialog>(() => Find<Button>(view, "btnSwitchProfile").PerformClick(), dialog =>
            {
                Find<ListView>(dialog, "listViewProfiles").Items[0].Selected = true;
                Find<Button>(dialog, "btnSwitch").PerformClick();
            });
            Assert.Equal(("Software certificate", "cn-office"), (Find<Label>(view, "lblContentAuthType").Text, Find<Label>(view, "lblCommonName").Text));
            Assert.Equal("cn-office", new UserDataStore(_file).GetUserDataList().Single(u => u.isSelected).CertificateCommonName);
        }
    }
}
