using JALVIVIK.VPN.Client.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;
using JALVIVIK.VPN.Client.UserInterface.Wwh;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;

/// <summary>
/// The connect page: the VPN status (progress circle and text), the management-server status
/// icon and the traffic time, following the VPN status events AppContext passes on.
/// </summary>
public class ConnectView : Form
{
    private readonly AppContext _appContext;
    private readonly Label lblHeaderStatus = new();
    private readonly PictureBox imgStatus = new();
    private readonly Label lblStatus = new();
    private readonly PictureBox imgWwhStatus = new();
    private readonly Label lblTime = new();
    private VpnConnectionState _state = VpnConnectionState.DISCONNECTED;

    public ConnectView(AppContext appContext, UserDataStore userDataStore, WwhClient wwhClient)
    {
        _appContext = appContext;
        BackColor = SystemColors.Window;
        ClientSize = new Size(784, 484);

        lblHeaderStatus.Font = new Font("Arial", 12F, FontStyle.Bold);
        lblHeaderStatus.ForeColor = _appContext.GetPrimaryColor();
        lblHeaderStatus.Location = new Point(42, 15);
        lblHeaderStatus.AutoSize = true;

        imgStatus.Location = new Point(292, 60);
        imgStatus.Size = new Size(200, 200);
        imgStatus.SizeMode = PictureBoxSizeMode.Zoom;

        lblStatus.Font = ResourceCollection.Fonts.FontConnectStatusBold;
        lblStatus.Location = new Point(42, 280);
        lblStatus.Size = new Size(700, 25);
        lblStatus.TextAlign = ContentAlignment.MiddleCenter;

        lblTime.Font = new Font("Arial", 10.2F);
        lblTime.ForeColor = ResourceCollection.Colors.WindowFrame;
        lblTime.Location = new Point(42, 310);
        lblTime.Size = new Size(700, 25);
        lblTime.TextAlign = ContentAlignment.MiddleCenter;
        lblTime.Text = ResourceCollection.Strings.BaseTimer;

        imgWwhStatus.Location = new Point(740, 15);
        imgWwhStatus.Size = new Size(24, 24);
        imgWwhStatus.SizeMode = PictureBoxSizeMode.Zoom;
        imgWwhStatus.Image = ResourceCollection.Images.WWH_Status_Disconnected;

        Controls.AddRange(new Control[] { lblHeaderStatus, imgStatus, lblStatus, lblTime, imgWwhStatus });

        ShowStatus();
        _appContext.VPNStatusChangedEventHandler += arg =>
        {
            _state = arg.NewStatus;
            this.SafeInvoke(x => x.ShowStatus());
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
    }

    private void ShowStatus()
    {
        lblHeaderStatus.Text = ConnectViewLanguageRsrc.status;
        switch (_state)
        {
            case VpnConnectionState.CONNECTED:
                imgStatus.Image = ResourceCollection.Images.ProgressCircle_Green;
                lblStatus.Text = ConnectViewLanguageRsrc.connected;
                break;
            case VpnConnectionState.DISCONNECTED:
            case VpnConnectionState.EXITED:
                imgStatus.Image = ResourceCollection.Images.ProgressCircle_Grey;
                lblStatus.Text = ConnectViewLanguageRsrc.disconnected;
                break;
            default:
                imgStatus.Image = ResourceCollection.Images.ProgressCircle_Loading;
                lblStatus.Text = ConnectViewLanguageRsrc.connecting;
                break;
        }
    }
}
