using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.Views.Wizard;
using JALVIVIK.VPN.Client.UserInterface.Views.Wizard.Details;
using Microsoft.Extensions.Configuration;
using Xunit;
using AppContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

/// <summary>
/// CertificateHelper and PinCryptoHelper on the native stand-in's card and DPAPI, with the card,
/// the DPAPI key and the PIN files in a folder of the test's own.
/// </summary>
public class SmartcardTests : IDisposable
{
    /// <summary>
    /// The environment variable through which the PIN is handed on. It is cleared at start so that
    /// no leftover value makes a test pass.
    /// </summary>
    private const string PinVariable = "{5D4523F2-7C03-40e0-8599-A0B8904C1618}";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "card-" + Guid.NewGuid().ToString("N"));
    private readonly Dictionary<string, string> _oldVariables = new();
    private readonly string _oldDir = Environment.CurrentDirectory;

    public SmartcardTests()
    {
        ViewTestHelpers.ClaimWinFormsThread();
        Directory.CreateDirectory(Path.Combine(_dir, "card"));
        // The reader takes its card from this folder: cert.der, atr and pin.
        SetVariable("WINSTUB_CARD_DIR", Path.Combine(_dir, "card"));
        // The config and data homes put the DPAPI key and the PIN files under the test's folder.
        SetVariable("XDG_CONFIG_HOME", Path.Combine(_dir, "config"));
        SetVariable("XDG_DATA_HOME", Path.Combine(_dir, "data"));
        SetVariable(PinVariable, null);
        // Reading a card sets this flag, so each test starts with it off.
        GlobalContext.IsNextGenSc = false;
        // The PIN tools are started from the program's folder, as the program runs in it.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = _oldDir;
        // This also restores XDG_CONFIG_HOME after a test has changed it directly.
        foreach (var variable in _oldVariables)
        {
            Environment.SetEnvironmentVariable(variable.Key, variable.Value);
        }
        GlobalContext.IsNextGenSc = false;
        Directory.Delete(_dir, true);
    }

    private void SetVariable(string name, string value)
    {
        // Call this once per name, since a second call would record the test's value as the old
        // one.
        _oldVariables[name] = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>Puts a card with a certificate of this subject and key usage in the reader.</summary>
    private void InsertCard(string subject, string keyUsage, string atr = null)
    {
        var certificate = Path.Combine(_dir, "card", "cert.der");
        var openssl = Process.Start(new ProcessStartInfo("openssl",
            $"req -x509 -newkey rsa:2048 -nodes -keyout \"{Path.Combine(_dir, "key.pem")}\" -subj \"{subject}\" -days 2 " +
            $"-addext keyUsage=critical,{keyUsage} -outform DER -out \"{certificate}\"")
        { UseShellExecute = false, RedirectStandardError = true });
        // Standard error is drained before waiting, so a full pipe cannot keep openssl from
        // exiting.
        openssl.StandardError.ReadToEnd();
        openssl.WaitForExit();
        Assert.Equal(0, openssl.ExitCode);
        var atrFile = Path.Combine(_dir, "card", "atr");
        // With no atr file, the card is read as next-generation and judged by its issuer.
        if (atr == null)
        {
            File.Delete(atrFile);
        }
        else
        {
            File.WriteAllText(atrFile, atr);
        }
    }

    [Fact]
    public void CardCommonNameComesOnlyFromASignatureCertificateTheCardKindAccepts()
    {
        // With no card in the reader, there is no subject.
        Assert.Null(CertificateHelper.GetCertificateSubject(false));

        // A next-generation card is accepted by its issuer.
        InsertCard("/CN=card-user1/O=AWCP", "digitalSignature");
        Assert.Equal("card-user1", CertificateHelper.GetCertificateSubject(false));
        Assert.True(GlobalContext.UsesNextGenSc());
        Assert.Equal("WinStub Virtual Reader 0", GlobalContext.SmartcardReader);

        // A certificate for key encipherment only is not a signature certificate, so it is
        // refused.
        InsertCard("/CN=card-user1/O=AWCP", "keyEncipherment");
        Assert.Null(CertificateHelper.GetCertificateSubject(false));

        // An older card needs its organisation and unit in the subject.
        GlobalContext.IsNextGenSc = false;
        InsertCard("/CN=card-user2/O=velretro/OU=smartcard", "digitalSignature", "3B959540FFAE01030000");
        Assert.Equal("card-user2", CertificateHelper.GetCertificateSubject(false));
        Assert.False(GlobalContext.UsesNextGenSc());

        InsertCard("/CN=card-user2/O=velretro", "digitalSignature", "3B959540FFAE01030000");
        Assert.Null(CertificateHelper.GetCertificateSubject(false));

        // A card of another kind is not taken.
        InsertCard("/CN=card-user2/O=velretro/OU=smartcard", "digitalSignature", "3B0102");
        Assert.Null(CertificateHelper.GetCertificateSubject(false));
    }

    [Fact]
    public void SavedPinIsPublishedOnlyAsTheFourDigitsOfThisUsersIntactFile()
    {
        Assert.False(PinCryptoHelper.CheckIfPinsExists());
        // Surrounding spaces are trimmed from the name: " card-user1 " is found again as
        // "card-user1 ".
        Assert.True(PinCryptoHelper.SavePin(" card-user1 ", "1234"));
        Assert.True(PinCryptoHelper.CheckIfPinsExists());
        Assert.True(new PinCryptoHelper().IsPinAvailable("card-user1 "));
        Assert.False(new PinCryptoHelper().IsPinAvailable("card-user9"));

        Assert.True(PinCryptoHelper.SetPinForSmartcard("card-user1"));
        Assert.Equal("1234", Environment.GetEnvironmentVariable(PinVariable));
        Environment.SetEnvironmentVariable(PinVariable, null);

        // Only a four-digit PIN is handed on.
        Assert.True(PinCryptoHelper.SavePin("card-user3", "123456"));
        Assert.False(PinCryptoHelper.SetPinForSmartcard("card-user3"));

        // The stored PIN is encrypted, and a changed file or another user's key does not restore it.
        var pinFile = Directory.GetFiles(Path.Combine(_dir, "data"), "*card-user1*", SearchOption.AllDirectories).Single();
        var stored = File.ReadAllBytes(pinFile);
        Assert.DoesNotContain("1234", System.Text.Encoding.ASCII.GetString(stored));
        // Flips the lowest bit of the last byte, which is enough to break the stored data.
        stored[stored.Length - 1] ^= 1;
        File.WriteAllBytes(pinFile, stored);
        Assert.False(PinCryptoHelper.SetPinForSmartcard("card-user1"));

        Assert.True(PinCryptoHelper.SavePin("card-user1", "4321"));
        // Another config home gives another DPAPI key, so the same file cannot be decrypted.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_dir, "other-user"));
        Assert.False(PinCryptoHelper.SetPinForSmartcard("card-user1"));
        Assert.Null(Environment.GetEnvironmentVariable(PinVariable));
    }

    [Fact]
    public void SmartcardPageWaitsForACardThenTakesAPinOfTheCardsLength()
    {
        var store = new UserDataStore(Path.Combine(_dir, "userdata.json"));
        store.AddUserData(new UserData { Username = "Work", AuthenticationType = AuthenticationType.SoftwareCertificate, CertificateCommonName = "user-a1" });
        var appContext = new AppContext(new ConfigurationBuilder().Build(), new ClientErrorHandler());
        using var wizard = new AddProfileWizard(appContext, store, new ConfigurationBuilder().Build());
        wizard.Show();
        Application.DoEvents();
        T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        void WaitFor(Func<bool> condition)
        {
            // Gives up after 600 × 50 ms = 30 s without failing; the assertions that follow catch
            // a timeout.
            for (var i = 0; i < 600 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
        var next = Field<Button>(wizard, "btnNext");
        Field<ProfileBasics>(wizard, "_profileBasics").SmartcardRadioButton.Checked = true;
        next.PerformClick();
        var page = Field<SmartcardSetup>(wizard, "_smartcardSetupView");
        var info = Field<Label>(page, "lblInfo");
        // The validation message shows first and is replaced once the first look finds no card.
        WaitFor(() => info.Text != ProfileWizardText("lblValidateSmartCard"));
        Assert.Null(page.CommonName);
        Assert.Equal(ProfileWizardText("pleaseInsertSc"), info.Text);
        Assert.False(next.Enabled);

        // The page looks again while it is shown and no card is in.
        InsertCard("/CN=card-user1/O=AWCP", "digitalSignature");
        WaitFor(() => page.CommonName != null);
        Assert.Equal("card-user1", page.CommonName);
        Assert.False(page.UsesDefaultPin);

        var pin = Field<TextBox>(page, "txtBxPin");
        // Here four digits leave Next disabled, while six enable it.
        pin.Text = "1234";
        Assert.False(next.Enabled);
        pin.Text = "123456";
        Assert.True(next.Enabled);
        Assert.Equal("123456", page.Pin);
    }

    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    /// <summary>
    /// Polls for up to 30 s and returns silently; callers assert the outcome afterwards.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 600 && !condition(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// Puts a card with this PIN in the reader, takes the add-profile wizard to its smartcard page
    /// and waits until the page has read the card; Next then runs the wizard's smartcard setup.
    /// </summary>
    private (AddProfileWizard Wizard, UserDataStore Store, Button Next, SmartcardSetup Page) OpenSmartcardPage(
        string subject, string cardPin, string atr = null)
    {
        InsertCard(subject, "digitalSignature", atr);
        // The card's own PIN is read back by CardPin to see whether the wizard changed it.
        File.WriteAllText(Path.Combine(_dir, "card", "pin"), cardPin);
        var store = new UserDataStore(Path.Combine(_dir, "userdata.json"));
        store.AddUserData(new UserData { Username = "Work", AuthenticationType = AuthenticationType.SoftwareCertificate, CertificateCommonName = "user-a1" });
        var wizard = new AddProfileWizard(new AppContext(new ConfigurationBuilder().Build(), new ClientErrorHandler()), store, new ConfigurationBuilder().Build());
        wizard.Show();
        Application.DoEvents();
        var next = Field<Button>(wizard, "btnNext");
        Field<ProfileBasics>(wizard, "_profileBasics").SmartcardRadioButton.Checked = true;
        next.PerformClick();
        var page = Field<SmartcardSetup>(wizard, "_smartcardSetupView");
        WaitFor(() => page.CommonName != null);
        return (wizard, store, next, page);
    }

    private string CardPin => File.ReadAllText(Path.Combine(_dir, "card", "pin"));

    /// <summary>
    /// Returns an empty list when nothing was ever stored, because the data folder is then never
    /// created.
    /// </summary>
    private string[] PinFiles => Directory.Exists(Path.Combine(_dir, "data"))
        ? Directory.GetFiles(Path.Combine(_dir, "data"), "*", SearchOption.AllDirectories) : new string[0];

    [Fact]
    public void CardsPinCheckedByPinverifAddsTheProfileAndStoresThePin()
    {
        var (wizard, store, next, page) = OpenSmartcardPage("/CN=card-user2/O=velretro/OU=smartcard", "2468", "3B959540FFAE01030000");
        using (wizard)
        {
            Assert.Equal("card-user2", page.CommonName);
            Assert.False(page.UsesDefaultPin);
            Field<TextBox>(page, "txtBxPin").Text = "2468";
            next.PerformClick();
            Application.DoEvents();

            Assert.IsType<SmartcardSuccess>(Field<Form>(wizard, "_currentForm"));
            var profile = store.GetUserDataList().Single(x => x.CertificateCommonName == "card-user2");
            Assert.Equal(AuthenticationType.Smartcard, profile.AuthenticationType);
            // The stored PIN can be decrypted and is handed on.
            Assert.True(PinCryptoHelper.SetPinForSmartcard("card-user2"));
            Assert.Equal("2468", Environment.GetEnvironmentVariable(PinVariable));
            // Next on the success page finishes the wizard.
            next.PerformClick();
            Assert.True(wizard.NewProfileAdded);
        }
    }

    [Fact]
    public void WrongPinIsRefusedAndNothingIsStored()
    {
        var (wizard, store, next, page) = OpenSmartcardPage("/CN=card-user1/O=AWCP", "13572468");
        using (wizard)
        {
            Assert.Equal("card-user1", page.CommonName);
            Assert.False(page.UsesDefaultPin);
            Field<TextBox>(page, "txtBxPin").Text = "86427531";

            // The refusal is a message box; close it when it shows.
            var boxes = 0;
            // A Windows Forms timer ticks on the UI thread while the modal message box pumps
            // messages. PerformClick returns only after the box has been closed.
            using var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                // The message box is found by its type name.
                foreach (var box in Application.OpenForms.OfType<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToList())
                {
                    boxes++;
                    box.Close();
                }
            };
            closer.Start();
            next.PerformClick();
            closer.Stop();

            Assert.Equal(1, boxes);
            Assert.Same(page, Field<Form>(wizard, "_currentForm"));
            Assert.DoesNotContain(store.GetUserDataList(), x => x.CertificateCommonName == "card-user1");
            Assert.Empty(PinFiles);
            // The card's PIN is left untouched after a refusal.
            Assert.Equal("13572468", CardPin);
        }
    }

    [Fact]
    public void CardWithTheDefaultPinGetsTheNewPin()
    {
        var (wizard, store, next, page) = OpenSmartcardPage("/CN=card-user1/O=AWCP", "48132173");
        using (wizard)
        {
            Assert.True(page.UsesDefaultPin);
            Field<TextBox>(page, "txtBxPin").Text = "24681357";
            // The default PIN must be replaced, and Next stays off until the repeat field matches.
            Assert.False(next.Enabled);
            Field<TextBox>(page, "txtBxPinRepeat").Text = "24681357";
            Assert.True(next.Enabled);
            next.PerformClick();
            Application.DoEvents();

            Assert.Equal("24681357", CardPin);
            Assert.IsType<SmartcardSuccess>(Field<Form>(wizard, "_currentForm"));
            Assert.Contains(store.GetUserDataList(), x => x.CertificateCommonName == "card-user1" && x.AuthenticationType == AuthenticationType.Smartcard);
            // Exactly one PIN file is stored, named after the common name.
            Assert.Single(PinFiles, x => Path.GetFileName(x) == "card-user1");
        }
    }

    /// <summary>
    /// Reads the non-public generated resource property, so the text is in the current UI culture.
    /// </summary>
    private static string ProfileWizardText(string name) =>
        (string)typeof(SmartcardSetup).Assembly.GetType("JALVIVIK.VPN.Client.UserInterface.Resources.Languages.ProfileWizardViewLanguageRsrc")
            .GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
}
