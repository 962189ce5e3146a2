using System.Reflection;
using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.DetailDialogs;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using Microsoft.Extensions.Configuration;
using Xunit;
using AppContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

public class ProfilesOverViewDetailDialogTests
{
    /// <summary>
    /// Reads a private field by name. A renamed field makes GetField return null, and the test then
    /// fails on GetValue.
    /// </summary>
    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    [Fact]
    public void SwitchingSavesTheChosenProfileAsTheOnlySelectedOneAndTellsTheViews()
    {
        // Each run gets its own file, which is deleted in finally.
        var file = Path.Combine(Path.GetTempPath(), "profiles-" + Guid.NewGuid().ToString("N") + ".json");
        var store = new UserDataStore(file);
        store.AddUserData(new UserData { Username = "Work", AuthenticationType = AuthenticationType.SoftwareCertificate, CertificateCommonName = "user-a1", isSelected = true });
        store.AddUserData(new UserData { Username = "Home", AuthenticationType = AuthenticationType.Smartcard, CertificateCommonName = "card-user9" });
        var appContext = new AppContext(new ConfigurationBuilder().Build(), new ClientErrorHandler());
        UserData announced = null;
        appContext.OnSelectedProfileUpdated += (s, userData) => announced = userData;
        try
        {
            using var dialog = new ProfilesOverViewDetailDialog(appContext, store, new ConfigurationBuilder().Build());
            dialog.Show();
            Application.DoEvents();
            var list = Field<ListView>(dialog, "listViewProfiles");
            Assert.Equal(new[] { "Work", "Home" }, list.Items.Cast<ListViewItem>().Select(x => x.Text));
            // The dialog opens with the stored selected profile already marked.
            Assert.True(list.Items[0].Selected);

            list.Items[1].Selected = true;
            Field<Button>(dialog, "btnSwitch").PerformClick();

            Assert.Equal("Home", announced?.Username);
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            var saved = new UserDataStore(file).GetUserDataList();
            // Only the chosen profile stays flagged, and Work's flag is cleared in the file.
            Assert.Equal(new[] { false, true }, saved.Select(x => x.isSelected));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
