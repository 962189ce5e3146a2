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
    public ProxyServerDetailDialogTests()
    {
        ViewTestHelpers.ClaimWinFormsThread();
    }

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
        // Once the proxy is switched on, the empty host and port block saving.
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

        // With the proxy on, an empty port disables saving again. Switching the proxy off enables
        // it even though the port is still empty.
        port.Text = "";
        Assert.False(save.Enabled);
        Click(toggle);
        Assert.True(save.Enabled);
    }

    [Fact]
    public void PastedPortKeepsOnlyItsDigitsWithinThePortRange()
    {
        var appContext = new AppContext(new ConfigurationBuilder().Build(), new ClientErrorHandler());
        using var dialog = new ProxyServerDetailDialog(appContext, new ProxySetting());
        dialog.Show();
        Application.DoEvents();
        var port = Find<TextBox>(dialog, "txtBxPort");

        // Pasted text bypasses the key filter.
        port.Text = "80a80";
        // Non-digits are dropped: "80a80" becomes "8080".
        Assert.Equal("8080", port.Text);
        port.Text = "99999999999";
        // A value above the range is clamped: eleven nines become 65535.
        Assert.Equal("65535", port.Text);
    }

    [Fact]
    public void NtlmProxySwitchedOnTakesUserAndPassword()
    {
        var appContext = new AppContext(new ConfigurationBuilder().Build(), new ClientErrorHandler());
        // A stored Ntlm proxy that was switched off.
        using var dialog = new ProxyServerDetailDialog(appContext, new ProxySetting { UseProxy = false, IP = "127.0.0.1", Port = "3128", Method = "ntlm" });
        dialog.Show();
        Application.DoEvents();
        var user = Find<TextBox>(dialog, "txtBxUsername");
        var password = Find<TextBox>(dialog, "txtBxPassword");

        Click(Find<CheckBox>(dialog, "toggleBtnActiveProxyServerDetails"));
        // Ntlm enables the credential fields once the proxy is switched on.
        Assert.True(user.Enabled && password.Enabled);
        user.Text = "bob";
        password.Text = "pw";
        Assert.True(Find<Button>(dialog, "btnSaveProxyServerDetails").Enabled);
    }
}
