using JALVIVIK.VPN.Client.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;
using JALVIVIK.VPN.Client.UserInterface.Wwh;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;

/// <summary>
/// The connect page: the connect/disconnect button, the VPN status (progress circle and text),
/// the connection time, VPN address and traffic, the current error and the management-server
/// status icon, following the VPN status events AppContext passes on.
/// </summary>
public class ConnectView : Form
{
    private readonly AppContext _appContext;
    private readonly ClientErrorHandler _clientErrorHandler;
    private readonly TrafficCalculator _trafficCalculator = new();
    private readonly Label lblHeaderStatus = new();
    private readonly PictureBox imgStatus = new();
    private readonly Label lblStatus = new();
    private readonly PictureBox imgWwhStatus = new();
    private readonly Label lblTime = new();
    private readonly Label lblIp = new();
    private readonly Label lblTraffic = new();
    private readonly Button btnConnect = new();
    private readonly Label lblError = new();
    /// <summary>
    /// One tick a second drives both the connection clock and the traffic sampling.
    /// </summary>
    private readonly System.Windows.Forms.Timer timer = new() { Interval = 1000 };
    /// <summary>
    /// Starts idle, so the button offers Connect until the first status event arrives.
    /// </summary>
    private VpnConnectionState _state = VpnConnectionState.DISCONNECTED;
    private DateTime _connectedSince;
    private long _lastReceived;
    private long _lastSent;
    private double _speedIn;
    private double _speedOut;
    private int _ticks;

    public ConnectView(AppContext appContext, UserDataStore userDataStore, WwhClient wwhClient, ClientErrorHandler clientErrorHandler)
    {
        _appContext = appContext;
        _clientErrorHandler = clientErrorHandler;
        BackColor = SystemColors.Window;
        ClientSize = new Size(784, 484);

        lblHeaderStatus.Font = new Font("Arial", 12F, FontStyle.Bold);
        lblHeaderStatus.ForeColor = _appContext.GetPrimaryColor();
        lblHeaderStatus.Location = new Point(42, 15);
        lblHeaderStatus.AutoSize = true;

        imgStatus.Location = new Point(317, 45);
        imgStatus.Size = new Size(150, 150);
        imgStatus.SizeMode = PictureBoxSizeMode.Zoom;

        lblStatus.Font = ResourceCollection.Fonts.FontConnectStatusBold;
        lblStatus.Location = new Point(42, 205);
        lblStatus.Size = new Size(700, 25);
        lblStatus.TextAlign = ContentAlignment.MiddleCenter;

        foreach (var (label, top) in new[] { (lblTime, 235), (lblIp, 260), (lblTraffic, 285) })
        {
            label.Font = new Font("Arial", 10.2F);
            label.ForeColor = ResourceCollection.Colors.WindowFrame;
            label.Location = new Point(42, top);
            label.Size = new Size(700, 25);
            label.TextAlign = ContentAlignment.MiddleCenter;
        }

        btnConnect.Location = new Point(317, 320);
        btnConnect.Size = new Size(150, 36);
        btnConnect.FlatStyle = FlatStyle.Flat;
        btnConnect.BackColor = _appContext.GetPrimaryBackColor();
        btnConnect.ForeColor = _appContext.GetPrimaryForeColor();
        btnConnect.Click += BtnConnect_Click;

        lblError.Font = new Font("Arial", 10.2F);
        lblError.ForeColor = ResourceCollection.Colors.Red;
        lblError.Location = new Point(42, 370);
        lblError.Size = new Size(700, 45);
        lblError.TextAlign = ContentAlignment.MiddleCenter;

        imgWwhStatus.Location = new Point(740, 15);
        imgWwhStatus.Size = new Size(24, 24);
        imgWwhStatus.SizeMode = PictureBoxSizeMode.Zoom;
        imgWwhStatus.Image = ResourceCollection.Images.WWH_Status_Disconnected;

        Controls.AddRange(new Control[] { lblHeaderStatus, imgStatus, lblStatus, lblTime, lblIp, lblTraffic, btnConnect, lblError, imgWwhStatus });

        ShowStatus();
        // The VPN ends once more when the client exits, after this page is gone.
        _appContext.VPNStatusChangedEventHandler += arg =>
        {
            if (!IsDisposed)
            {
                this.SafeInvoke(x => x.OnVpnStatusChanged(arg.NewStatus));
            }
        };
        userDataStore.OnLanguageUpdated += (s, e) => this.SafeInvoke(x => x.ShowStatus());
        // The connection is stopped once more when the client exits, after this page is gone.
        wwhClient.OnStatusChanged += (s, online) =>
        {
            if (!IsDisposed)
            {
                imgWwhStatus.SafeInvoke(x => x.Image = online ? ResourceCollection.Images.WWH_Status_Connected : ResourceCollection.Images.WWH_Status_Disconnected);
            }
        };
        timer.Tick += Timer_Tick;
        timer.Start();
    }

    /// <summary>
    /// Both DISCONNECTED and EXITED count as idle. Any other state, connecting included, makes the
    /// button disconnect.
    /// </summary>
    private bool IsIdle => _state == VpnConnectionState.DISCONNECTED || _state == VpnConnectionState.EXITED;

    private void BtnConnect_Click(object? sender, EventArgs e)
    {
        if (IsIdle)
        {
            _appContext.ConnectVpn();
        }
        else
        {
            _appContext.DisconnectVpn();
        }
    }

    private void OnVpnStatusChanged(VpnConnectionState state)
    {
        // Only the step into CONNECTED resets the clock and counters. A repeated CONNECTED event
        // keeps the start time and the byte baselines.
        if (state == VpnConnectionState.CONNECTED && _state != VpnConnectionState.CONNECTED)
        {
            _connectedSince = DateTime.Now;
            // With the baselines at 0, the first speed sample covers every byte the engine has
            // counted so far.
            _lastReceived = _lastSent = _ticks = 0;
            _speedIn = _speedOut = 0;
        }
        _state = state;
        ShowStatus();
    }

    /// <summary>
    /// Every second the status is shown anew; every second tick the traffic speed is taken from the
    /// bytes moved since, the two seconds between the VPN's byte counts.
    /// </summary>
    private void Timer_Tick(object? sender, EventArgs e)
    {
        // _ticks counts only connected ticks, and the increment comes before the modulo. So
        // sampling happens on ticks 2, 4, 6 and so on, never on the first tick after connecting.
        if (_state == VpnConnectionState.CONNECTED && ++_ticks % 2 == 0)
        {
            // Assumes a VPN client exists whenever the state is CONNECTED.
            var connection = _appContext.VpnClient!.Engine.CurrentState;
            _speedIn = _trafficCalculator.CalcSpeed(connection.ReceivedBytes - _lastReceived);
            _speedOut = _trafficCalculator.CalcSpeed(connection.SendBytes - _lastSent);
            _lastReceived = connection.ReceivedBytes;
            _lastSent = connection.SendBytes;
        }
        // Runs in every state, so the error text and the red or grey circle follow the error
        // handler without an event of their own.
        ShowStatus();
    }

    private void ShowStatus()
    {
        lblHeaderStatus.Text = ConnectViewLanguageRsrc.status;
        btnConnect.Text = IsIdle ? ConnectViewLanguageRsrc.connect : ConnectViewLanguageRsrc.disconnect;
        var error = _clientErrorHandler.GetCurrentError();
        lblError.Text = error?.Message ?? "";
        // The base timer text stands until the CONNECTED branch replaces it.
        lblTime.Text = ResourceCollection.Strings.BaseTimer;
        lblIp.Text = "";
        lblTraffic.Text = "";
        switch (_state)
        {
            case VpnConnectionState.CONNECTED:
                imgStatus.Image = ResourceCollection.Images.ProgressCircle_Green;
                lblStatus.Text = ConnectViewLanguageRsrc.connected;
                var connection = _appContext.VpnClient!.Engine.CurrentState;
                lblTime.Text = (DateTime.Now - _connectedSince).ToString(@"hh\:mm\:ss");
                lblIp.Text = string.Format(ConnectViewLanguageRsrc.vpnIp, connection.ClientIp);
                // The traffic resource takes received bytes, incoming speed, sent bytes and
                // outgoing speed, in that order.
                lblTraffic.Text = string.Format(ConnectViewLanguageRsrc.traffic, connection.ReceivedBytes, _speedIn, connection.SendBytes, _speedOut);
                break;
            case VpnConnectionState.DISCONNECTED:
            case VpnConnectionState.EXITED:
                // An idle page shows red while the error handler holds an error, grey otherwise.
                imgStatus.Image = error != null ? ResourceCollection.Images.ProgressCircle_Red : ResourceCollection.Images.ProgressCircle_Grey;
                lblStatus.Text = ConnectViewLanguageRsrc.disconnected;
                break;
            // Every state that is neither connected nor idle is shown as connecting.
            default:
                imgStatus.Image = ResourceCollection.Images.ProgressCircle_Loading;
                lblStatus.Text = ConnectViewLanguageRsrc.connecting;
                break;
        }
    }
}
