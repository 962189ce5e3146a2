using System.ComponentModel;
using JALVIVIK.VPN.Client.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;
using JALVIVIK.VPN.Client.UserInterface.Views.Wizard;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace JALVIVIK.VPN.Client.UserInterface;

/// <summary>
/// The client's window: header, a menu switching between the connect, settings and support pages,
/// and the tray icon. A start without any profile opens the add-profile wizard.
/// </summary>
public class MainWindow : Form
{
    private static ILogger log = Log.ForContext<MainWindow>();

    private readonly AppContext _appContext;
    private readonly UserDataStore _userDataStore;
    private readonly IConfiguration _configuration;
    private readonly IContainer components = new Container();
    private readonly NotifyIcon notifyIcon;
    private readonly MenuStrip menu = new();
    private readonly ToolStripMenuItem menuConnect = new();
    private readonly ToolStripMenuItem menuConfig = new();
    private readonly ToolStripMenuItem menuSupport = new();
    private readonly Panel pagePanel = new();
    private bool _startMinimized;
    private bool _exiting;

    public MainWindow(AppContext appContext, UserDataStore userDataStore, IConfiguration configuration,
        ConnectView connectView, ConfigView configView, SupportView supportView)
    {
        _appContext = appContext;
        _userDataStore = userDataStore;
        _configuration = configuration;

        Text = "VPN Client";
        ClientSize = new Size(784, 600);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = SystemColors.Window;
        ShowInTaskbar = _userDataStore.GetShowTaskbarSetting();
        Icon = _appContext.ClientType == ClientType.ULINK ? ResourceCollection.Images.Icon_Ulink : ResourceCollection.Images.Icon_Blx;

        var header = new PictureBox
        {
            Dock = DockStyle.Top,
            Height = 80,
            SizeMode = PictureBoxSizeMode.StretchImage,
            Image = _appContext.ClientType switch
            {
                ClientType.ULINK => ResourceCollection.Images.Header_WM,
                ClientType.BLXE => ResourceCollection.Images.Header_BLXE,
                _ => ResourceCollection.Images.Header_BLX,
            },
        };

        menu.BackColor = _appContext.GetPrimaryColor();
        menu.ForeColor = _appContext.GetPrimaryForeColor();
        menu.Items.AddRange(new ToolStripItem[] { menuConnect, menuConfig, menuSupport });
        menuConnect.Click += (s, e) => ShowPage(connectView);
        menuConfig.Click += (s, e) => ShowPage(configView);
        menuSupport.Click += (s, e) => ShowPage(supportView);

        pagePanel.Dock = DockStyle.Fill;
        Controls.Add(pagePanel);
        Controls.Add(menu);
        Controls.Add(header);
        MainMenuStrip = menu;

        configView.InitializeView();
        supportView.InitializeView();
        foreach (Form page in new Form[] { connectView, configView, supportView })
        {
            page.TopLevel = false;
            page.FormBorderStyle = FormBorderStyle.None;
            page.Dock = DockStyle.Fill;
            pagePanel.Controls.Add(page);
        }
        ShowPage(connectView);

        notifyIcon = new NotifyIcon(components) { Icon = Icon };
        new NotifyIconBuilder(this).SetupNotifyIcon(notifyIcon, components, new ContextMenuStrip());
        ShowVpnStatusInTray(VpnConnectionState.DISCONNECTED);
        _appContext.VPNStatusChangedEventHandler += arg =>
        {
            if (!IsDisposed)
            {
                this.SafeInvoke(x => x.ShowVpnStatusInTray(arg.NewStatus));
            }
        };

        PrepareLanguage();
        _userDataStore.OnLanguageUpdated += (s, e) => this.SafeInvoke(x => x.PrepareLanguage());
        FormClosing += MainWindow_FormClosing;
        Shown += MainWindow_Shown;
    }

    private void PrepareLanguage()
    {
        menuConnect.Text = MainWindowLanguageRsrc.menuConnect;
        menuConfig.Text = MainWindowLanguageRsrc.menuSettings;
        menuSupport.Text = MainWindowLanguageRsrc.menuSupport;
    }

    /// <summary>
    /// The tray icon shows the connected icon while the VPN is connected, else the disconnected one.
    /// </summary>
    private void ShowVpnStatusInTray(VpnConnectionState state)
    {
        var connected = state == VpnConnectionState.CONNECTED;
        notifyIcon.Icon = _appContext.ClientType == ClientType.ULINK
            ? (connected ? ResourceCollection.Images.Icon_Ulink_Connect : ResourceCollection.Images.Icon_Ulink_Disconnect)
            : (connected ? ResourceCollection.Images.Icon_Blx_Connect : ResourceCollection.Images.Icon_Blx_Disconnect);
        notifyIcon.Text = connected ? "Big LinX VPN Client - (Connected)" : "Big LinX VPN Client - (Not Connected)";
    }

    private void ShowPage(Form page)
    {
        foreach (Form other in pagePanel.Controls.OfType<Form>())
        {
            other.Visible = other == page;
        }
    }

    /// <summary>
    /// A first start without any profile goes straight into the add-profile wizard.
    /// </summary>
    private void MainWindow_Shown(object? sender, EventArgs e)
    {
        if (!_userDataStore.GetUserDataList().Any())
        {
            new AddProfileWizard(_appContext, _userDataStore, _configuration).ShowDialog(this);
        }
    }

    /// <summary>
    /// Ends an OpenVPN process that an earlier run of the client left behind.
    /// </summary>
    public void CleanupOpenVpnProcess()
    {
        OVProcessCleanup.KillByID();
    }

    /// <summary>
    /// Minimized, the window starts hidden with only the tray icon; double-clicking that shows it.
    /// </summary>
    public void SetMinimized(bool minimized)
    {
        _startMinimized = minimized;
        if (minimized)
        {
            WindowState = FormWindowState.Minimized;
        }
    }

    protected override void SetVisibleCore(bool value)
    {
        if (_startMinimized && !IsHandleCreated)
        {
            _startMinimized = false;
            CreateHandle();
            value = false;
        }
        base.SetVisibleCore(value);
    }

    /// <summary>
    /// Closing the window or Exit in the tray ends the client: the VPN's OpenVPN process first,
    /// then the tray icon and the application.
    /// </summary>
    public void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (_exiting)
        {
            return;
        }
        _exiting = true;
        log.Information("Exiting");
        CleanupOpenVpnProcess();
        // The VPN's run ends while the pages can still take its last status changes.
        _appContext.VpnClient?.Engine.WaitForStop(5000);
        notifyIcon.Visible = false;
        Application.Exit();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
