using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Tests.UI;

public class ProgramStartTests
{
    [Fact]
    public void ContainerBuildsTheMainWindowWhoseMenuShowsEachPageInTheSavedLanguage()
    {
        var appData = Path.Combine(Path.GetTempPath(), "ui-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(appData, "Telsarel"));
        File.WriteAllText(Path.Combine(appData, "Telsarel", "userdata.json"),
            "{\"Language\":\"de\",\"UserDataList\":[{\"Username\":\"Profil 1\",\"AuthenticationType\":1,\"CertificateCommonName\":\"cn-1\",\"isSelected\":true}]}");
        var oldAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        var oldDir = Environment.CurrentDirectory;
        var oldCulture = Thread.CurrentThread.CurrentUICulture;
        var autostartKeyExisted = Registry.CurrentUser.OpenSubKey(@"Software\MELLARA") != null;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        // Program reads ./appsettings.json, as Main leaves the working directory at the exe's.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        // ConfigureServices is non-public static, so it is invoked through reflection, and the
        // provider it builds is read from the static property.
        var program = typeof(MainWindow).Assembly.GetType("JALVIVIK.VPN.Client.UserInterface.Program");
        try
        {
            program.GetMethod("ConfigureServices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // Disposing the provider also disposes the views it created.
            using var provider = (ServiceProvider)program.GetProperty("ServiceCollectionProvider").GetValue(null);

            var mainWindow = provider.GetRequiredService<MainWindow>();
            mainWindow.Show();
            Application.DoEvents();

            var items = mainWindow.MainMenuStrip.Items.Cast<ToolStripItem>().ToList();
            // The menu is German because userdata.json holds Language "de".
            Assert.Equal(new[] { "Verbindung", "Einstellungen", "Support" }, items.Select(x => x.Text));
            var pages = new Form[] { provider.GetRequiredService<ConnectView>(), provider.GetRequiredService<ConfigView>(), provider.GetRequiredService<SupportView>() };
            for (var i = 0; i < pages.Length; i++)
            {
                items[i].PerformClick();
                Application.DoEvents();
                // After each click, exactly the clicked page is visible.
                Assert.Equal(pages.Select((page, j) => j == i), pages.Select(page => page.Visible));
                // Each page is hosted inside the main window.
                Assert.Same(mainWindow, pages[i].Parent.FindForm());
            }
        }
        finally
        {
            // Start-up can change process-wide JSON and culture defaults, so they are reset for
            // the tests that follow.
            JsonConvert.DefaultSettings = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
            Thread.CurrentThread.CurrentUICulture = oldCulture;
            Environment.CurrentDirectory = oldDir;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldAppData);
            if (!autostartKeyExisted)
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\MELLARA", false);
            }
            Directory.Delete(appData, true);
        }
    }
}
