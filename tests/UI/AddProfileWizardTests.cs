using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SoftwareCertViews;
using JALVIVIK.VPN.Client.UserInterface.Views.Wizard;
using Microsoft.Extensions.Configuration;
using Xunit;
using UiContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

// The add-profile wizard's software-certificate path through its own buttons, on the sscep stand-in
// (beside the tests) and Debian's openssl; a loopback listener stands for the SCEP server.
public class AddProfileWizardTests : IDisposable
{
    private const string CnPrefix = "wizard-test-";
    /// <summary>
    /// Port 0 lets the OS pick a free port, read back from LocalEndpoint.
    /// </summary>
    private readonly TcpListener _scepServer = new TcpListener(IPAddress.Loopback, 0);
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N"));
    private readonly IConfiguration _configuration;
    private readonly UiContext _appContext;
    private readonly UserDataStore _store;
    private readonly SynchronizationContext _oldContext = SynchronizationContext.Current;

    public AddProfileWizardTests()
    {
        ViewTestHelpers.ClaimWinFormsThread();
        // as under Application.Run, the wizard's awaits come back to the UI thread
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        _scepServer.Start();
        // A port is bound and released so nothing listens on it, and the connectivity check is
        // refused quickly.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        _configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Settings:ScepUrl"] = $"http://127.0.0.1:{((IPEndPoint)_scepServer.LocalEndpoint).Port}/scep/pkiclient.exe",
            ["Settings:ScepPath"] = "/sscep.exe",
            ["Settings:OpensslPath"] = "/../../../../../../../../../../usr/bin/openssl",
            ["Settings:ConnectivityCheckUrl"] = $"http://127.0.0.1:{closedPort}/",
        }).Build();
        _appContext = new UiContext(_configuration, new ClientErrorHandler());
        // The store file lies in _dir, which Dispose deletes.
        _store = new UserDataStore(Path.Combine(_dir, "userdata.json"));
    }

    public void Dispose()
    {
        SynchronizationContext.SetSynchronizationContext(_oldContext);
        _scepServer.Stop();
        if (Directory.Exists(_dir))
        {
            Directory.Delete(_dir, true);
        }
        var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // Iterates a copy so removals do not disturb the enumeration. Only certificates with the
        // test prefix are removed.
        foreach (var certificate in new X509Certificate2Collection(store.Certificates))
        {
            if (certificate.Subject.Contains(CnPrefix))
            {
                store.Remove(certificate);
            }
        }
        store.Close();
    }

    /// <summary>
    /// Private instance fields by exact name. A renamed field gives null here and a
    /// NullReferenceException.
    /// </summary>
    private static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    private static Form Page(AddProfileWizard wizard)
    {
        return Field<Form>(wizard, "_currentForm");
    }

    // pumps the UI until the condition holds (checks and the certificate request run on workers)
    private static void WaitFor(Func<bool> condition, int seconds = 60)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    [Fact]
    public void FirstProfileGetsItsCertificateOverScepAndIsStored()
    {
        using var wizard = new AddProfileWizard(_appContext, _store, _configuration);
        wizard.Show();
        var next = Field<Button>(wizard, "btnNext");

        // the connectivity check's address is unreachable: the page offers the proxy setting
        var firstProfile = Assert.IsType<FirstProfile>(Page(wizard));
        WaitFor(() => firstProfile.Controls["btnProxy"].Visible, 10);

        next.PerformClick();
        var basics = Assert.IsType<ProfileBasics>(Page(wizard));
        basics.ProfileNameTextBox.Text = "Work";
        next.PerformClick();
        Assert.IsType<SwCertWelcome>(Page(wizard));
        next.PerformClick();
        var setup = Assert.IsType<SwCertSetup>(Page(wizard));
        Assert.False(next.Enabled);
        // the name is taken as the setup page checks it, without surrounding blanks
        setup.SoftwareCertTextBox.Text = " " + CnPrefix + "a ";
        Assert.True(next.Enabled);
        // Enter in the name box goes on as Next does
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(setup.SoftwareCertTextBox, new object[] { new KeyEventArgs(Keys.Enter) });
        WaitFor(() => Page(wizard) is SwCertSuccess or SwCertError);
        Assert.IsType<SwCertSuccess>(Page(wizard));
        // The profile is stored after the success page appears, hence the second wait.
        WaitFor(() => _store.GetUserDataList().Any());

        // The certificate is issued for the trimmed name. Dispose removes it from the user store.
        Assert.NotNull(CertificateHelper.GetCert(CnPrefix + "a"));
        var profile = Assert.Single(_store.GetUserDataList());
        Assert.Equal(("Work", AuthenticationType.SoftwareCertificate, CnPrefix + "a"),
            (profile.Username, profile.AuthenticationType, profile.CertificateCommonName));

        next.PerformClick();
        Assert.True(wizard.NewProfileAdded);
        Assert.False(wizard.Visible);
    }

    [Fact]
    public void FailedEnrollmentShowsTheErrorPageAndBackReturnsToTheSetup()
    {
        // With a stored profile the first-profile page is skipped. The stopped listener makes
        // enrollment fail.
        _store.AddUserData(new UserData { Username = "Home", CertificateCommonName = CnPrefix + "home" });
        _scepServer.Stop();
        using var wizard = new AddProfileWizard(_appContext, _store, _configuration);
        wizard.Show();
        Application.DoEvents();
        var next = Field<Button>(wizard, "btnNext");

        // with a profile the wizard starts on the basics page, whose suggested name is valid
        Assert.IsType<ProfileBasics>(Page(wizard));
        Assert.True(next.Enabled);
        // Basics to welcome, then welcome to setup.
        next.PerformClick();
        next.PerformClick();
        var setup = Assert.IsType<SwCertSetup>(Page(wizard));
        setup.SoftwareCertTextBox.Text = CnPrefix + "b";
        next.PerformClick();
        WaitFor(() => Page(wizard) is SwCertError);
        Assert.False(next.Enabled);

        Field<Button>(wizard, "btnBack").PerformClick();
        // Back returns to the same setup instance with the entered name kept.
        Assert.Same(setup, Page(wizard));
        Assert.Equal(CnPrefix + "b", setup.SoftwareCertTextBox.Text);
        Assert.True(next.Enabled);
        // A failed enrollment adds neither a profile nor a certificate.
        Assert.Equal(new[] { "Home" }, _store.GetUserDataList().Select(x => x.Username));
        Assert.Null(CertificateHelper.GetCert(CnPrefix + "b"));
    }

    [Fact]
    public void CommonNameGoesOnOnlyWhenNotBlankAndNotUsedByAProfile()
    {
        // A separate store file in temp, removed in finally.
        var file = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N") + ".json");
        var store = new UserDataStore(file);
        store.AddUserData(new UserData { Username = "Work", AuthenticationType = AuthenticationType.SoftwareCertificate, CertificateCommonName = "user-a1" });
        // Empty configuration: only the name validation runs here, no enrollment.
        var appContext = new UiContext(new ConfigurationBuilder().Build(), new ClientErrorHandler());
        try
        {
            using var wizard = new AddProfileWizard(appContext, store, new ConfigurationBuilder().Build());
            wizard.Show();
            Application.DoEvents();
            var next = Field<Button>(wizard, "btnNext");
            var basics = Field<ProfileBasics>(wizard, "_profileBasics");
            var setup = Field<SwCertSetup>(wizard, "_swCertSetupView");

            // Basics (name, software certificate) -> welcome -> common name.
            basics.ProfileNameTextBox.Text = "Home";
            next.PerformClick();
            next.PerformClick();
            Application.DoEvents();
            Assert.Same(setup, Field<Form>(wizard, "_currentForm"));
            Assert.False(next.Enabled);

            setup.SoftwareCertTextBox.Text = "   ";
            Assert.False(setup.IsFormValid);
            Assert.False(next.Enabled);

            // Used by a profile, whatever the case and surrounding blanks.
            setup.SoftwareCertTextBox.Text = " USER-A1";
            Assert.False(setup.IsFormValid);
            Assert.False(next.Enabled);
            Assert.NotEqual(string.Empty, setup.ValidLabel.Text);

            setup.SoftwareCertTextBox.Text = "user-b2";
            Assert.True(setup.IsFormValid);
            Assert.True(next.Enabled);
            Assert.Equal(string.Empty, setup.ValidLabel.Text);

            // Enter on a blank name stays on the page and says why.
            setup.SoftwareCertTextBox.Text = string.Empty;
            // Captured so the Enter below can be shown to change the message.
            var validateText = setup.ValidLabel.Text;
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(setup.SoftwareCertTextBox, new object[] { new KeyEventArgs(Keys.Enter) });
            Application.DoEvents();
            Assert.Same(setup, Field<Form>(wizard, "_currentForm"));
            Assert.NotEqual(validateText, setup.ValidLabel.Text);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
