using System.Reflection;
using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SoftwareCertViews;
using JALVIVIK.VPN.Client.UserInterface.Views.Wizard;
using Microsoft.Extensions.Configuration;
using Xunit;
using AppContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

public class AddProfileWizardTests
{
    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    [Fact]
    public void CommonNameGoesOnOnlyWhenNotBlankAndNotUsedByAProfile()
    {
        var file = Path.Combine(Path.GetTempPath(), "i9-wizard-" + Guid.NewGuid().ToString("N") + ".json");
        var store = new UserDataStore(file);
        store.AddUserData(new UserData { Username = "Work", AuthenticationType = AuthenticationType.SoftwareCertificate, CertificateCommonName = "user-a1" });
        var appContext = new AppContext(new ConfigurationBuilder().Build(), new ClientErrorHandler());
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
