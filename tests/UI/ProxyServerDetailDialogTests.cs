using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.DetailDialogs;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using Microsoft.Extensions.Configuration;
using Xunit;
using static Tests.UI.ViewTestHelpers;
using AppContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

public class ProxyServerDetailDialogTests
{
    [Fact]
    public void SaveStaysDisabledWhileARequiredFieldIsEmptyOrTheHostInvalid()
    {
        var appContext = new AppContext(new ConfigurationBuilder().Build(), new ClientErrorHandler());
        using var dialog = new ProxyServerDetailDialog(appContext, new ProxySetting());
        dialog.Show();
        Application.DoEvents();
        var toggle = Find<CheckBox>(dialog, "toggleBtnActiveProxyServerDetails");
        var ip = Find<TextBox>(dialog, "txtBxIp");
        var port = Find<TextBox>(dialog, "txtBxPort");
        var save = Find<Button>(dialog, "btnSaveProxyServerDetails");
        // No proxy is stored: switched off, there is nothing to check.
        Assert.True(save.Enabled);

        Click(toggle);
        Assert.False(save.Enabled);
        // A port typed into the host field leaves no valid host name.
        ip.Text = "10.0.0.1:3128";
        port.Text = "3128";
        Assert.False(save.Enabled);
        // The host typed first, then the port, as the fields come.
        ip.Text = "127.0.0.1";
        port.Text = "8080";
        Assert.True(save.Enabled);

        // Basic authentication needs a user name and a password too.
        Find<ComboBox>(dialog, "comboBoxAuthenticationType").SelectedIndex = 1;
        Assert.False(save.Enabled);
        Find<TextBox>(dialog, "txtBxUsername").Text = "bob";
        Assert.False(save.Enabled);
        Find<TextBox>(dialog, "txtBxPassword").Text = "pw";
        Assert.True(save.Enabled);

        port.Text = "";
        Assert.False(save.Enabled);
        Click(toggle);
        Assert.True(save.Enabled);
    }
}
