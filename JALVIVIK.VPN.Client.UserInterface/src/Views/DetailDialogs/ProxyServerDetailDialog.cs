/*
 * Edits a proxy configuration in a modal dialog. The ProxySetting passed to the constructor fills
 * the controls once the form is shown, and the save button builds a new ProxySetting from the
 * controls, sets Saved and closes. Nearly every input event ends in ValidateEntries, which decides
 * whether saving is allowed; an EnabledChanged handler then repaints the save button in the app's
 * primary or disabled colors. The toggle enables host, port and the authentication combo box, and
 * a combo index above 0 (Basic or Ntlm) enables user name and password. Methods are stored as the
 * lower-cased combo text: "none", "basic" or "ntlm".
 */
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;

namespace JALVIVIK.VPN.Client.UserInterface.Views.DetailDialogs
{
    public partial class ProxyServerDetailDialog : Form
    {
        /// <summary>
        /// Result for the caller: null until save is clicked, then a new instance built from the
        /// controls.
        /// </summary>
        public ProxySetting ProxySetting { get; private set; }
        /// <summary>
        /// True only after save; closing through the close button or the window frame leaves it
        /// false, so callers should check it before reading ProxySetting.
        /// </summary>
        public bool Saved { get; private set; }
        private ResourceCollection ResourceCollection = new ResourceCollection();
        /// <summary>
        /// The incoming setting, used only to fill the controls and never written back.
        /// </summary>
        private ProxySetting _proxySetting;
        /// <summary>
        /// Supplies the theme colors for the save button and the toggle.
        /// </summary>
        private AppContext _appContext;

        public ProxyServerDetailDialog(AppContext appContext, ProxySetting proxySetting)
        {
            // The borders are added after InitializeComponent because they are attached to the
            // text boxes and combo boxes it creates.
            InitializeComponent();
            SetBottomBorderForAllTextBoxes();
            SetBottomBorderForAllComboBoxes();
            _proxySetting = proxySetting;
            Shown += ProxyServerDetailDialog_Shown;
            MaximizeBox = false;
            MinimizeBox = false;
            _appContext = appContext;
            // The designer gives the button a fixed back color, so the enabled and disabled looks
            // are applied here by hand.
            btnSaveProxyServerDetails.EnabledChanged += (s, o) =>
            {
                if (btnSaveProxyServerDetails.Enabled)
                {
                    btnSaveProxyServerDetails.BackColor = appContext.GetPrimaryBackColor();
                    btnSaveProxyServerDetails.ForeColor = appContext.GetPrimaryForeColor();
                }
                else
                {
                    btnSaveProxyServerDetails.BackColor = appContext.GetDisabledBackColor();
                    btnSaveProxyServerDetails.ForeColor = appContext.GetDisabledForeColor();
                }
            };
            // The button starts enabled from the designer, so assigning true changes nothing and
            // the following false is a real change that raises EnabledChanged and paints the
            // disabled colors.
            btnSaveProxyServerDetails.Enabled = true;
            btnSaveProxyServerDetails.Enabled = false;
        }

        private static Serilog.ILogger log = Serilog.Log.ForContext<ProxyServerDetailDialog>();

        /// <summary>
        /// The toggle color is set before SetControlInputs sets the toggle, and PrepareLanguage
        /// replaces the designer texts with resource strings last.
        /// </summary>
        private void ProxyServerDetailDialog_Shown(object? sender, EventArgs e)
        {
            toggleBtnActiveProxyServerDetails.OnBackColor = _appContext.GetPrimaryBackColor();
            SetControlInputs(_proxySetting);
            PrepareLanguage();
        }

        /// <summary>
        /// Setting Checked does not raise the toggle's Click handler, so enabled states are set
        /// here directly: all off first, then host, port and combo when UseProxy is true, plus
        /// credentials for any method other than "none". Assigning SelectedIndex and Text raises
        /// SelectedIndexChanged and TextChanged, which run EnableCredentialControls and
        /// ValidateEntries.
        /// </summary>
        private void SetControlInputs(ProxySetting proxySetting)
        {
            toggleBtnActiveProxyServerDetails.SafeInvoke(x => { x.Checked = proxySetting.UseProxy; });
            SetEnabledTextBoxViewControls(false);

            if (proxySetting.UseProxy)
            {
                txtBxIp.Enabled = true;
                txtBxPort.Enabled = true;
                comboBoxAuthenticationType.Enabled = true;
                if (proxySetting.Method != "none")
                {
                    txtBxUsername.Enabled = true;
                    txtBxPassword.Enabled = true;
                }
            }

            // With no stored host the fields are blanked and None is selected.
            if (string.IsNullOrEmpty(proxySetting?.IP))
            {
                txtBxIp.Text = string.Empty;
                txtBxPort.Text = string.Empty;
                txtBxUsername.Text = string.Empty;
                comboBoxAuthenticationType.SelectedIndex = 0;
            }
            else
            {
                // The index is chosen before the boxes are filled because selecting index 0 runs
                // EnableCredentialControls(false), which empties user name and password; filling
                // afterwards keeps the stored credentials. A method other than these three leaves
                // the index as it was.
                if (proxySetting.Method == "none")
                {
                    comboBoxAuthenticationType.SelectedIndex = 0;
                }
                else if (proxySetting.Method == "basic")
                {
                    comboBoxAuthenticationType.SelectedIndex = 1;
                }
                else if (proxySetting.Method == "ntlm")
                {
                    comboBoxAuthenticationType.SelectedIndex = 2;
                }

                txtBxIp.Text = proxySetting.IP;
                txtBxPort.Text = proxySetting.Port;
                txtBxUsername.Text = proxySetting.User;
                txtBxPassword.Text = proxySetting.Password;
            }
        }

        private void PrepareLanguage()
        {
            lblUseProxyServer.Text = ProxyServerViewLanguageRsrc.useProxy;

            lblTitleUsername.Text = ProxyServerViewLanguageRsrc.username;
            lblIpAddress.Text = ProxyServerViewLanguageRsrc.ip;
            lblPassword.Text = GenericContentsRsrc.Password;
            lblAuthType.Text = GenericContentsRsrc.authType;

            buttonClose.Text = GenericContentsRsrc.cancel;
            btnSaveProxyServerDetails.Text = GenericContentsRsrc.save;
        }

        /// <summary>
        /// Only direct children of the form are visited, and all text boxes here are direct
        /// children.
        /// </summary>
        private void SetBottomBorderForAllTextBoxes()
        {
            foreach (var textBox in Controls.OfType<TextBox>())
            {
                SetTextBoxBottomBorder(textBox);
            }
        }

        private void SetBottomBorderForAllComboBoxes()
        {
            foreach (var comboBox in Controls.OfType<ComboBox>())
            {
                SetBottomBorder(comboBox);
            }
        }

        /// <summary>
        /// Combo boxes keep their own border and also get the bottom line.
        /// </summary>
        private void SetBottomBorder(ComboBox comboBox)
        {
            var borderBottom = BuildPanel();

            comboBox.Controls.Add(borderBottom);
        }

        /// <summary>
        /// The text box loses its own border, so the 1-pixel panel docked at its bottom is the only
        /// visible edge.
        /// </summary>
        private void SetTextBoxBottomBorder(TextBox textBox)
        {
            textBox.BorderStyle = BorderStyle.None;
            var borderBottom = BuildPanel();

            textBox.Controls.Add(borderBottom);
        }

        /// <summary>
        /// A new panel per call, because each control needs its own child panel.
        /// </summary>
        private Panel BuildPanel()
        {
            return new Panel { Height = 1, BackColor = Color.Black, Dock = DockStyle.Bottom };
        }

        private void EmptyControlInputs()
        {
        }

        private void SetEnabledTextBoxViewControls(bool isEnabled)
        {
            txtBxIp.Enabled = isEnabled;
            txtBxPort.Enabled = isEnabled;
            comboBoxAuthenticationType.Enabled = isEnabled;
            // The credential boxes always start disabled, and Basic or Ntlm (index 1 or 2)
            // re-enables them here.
            txtBxUsername.Enabled = false;
            txtBxPassword.Enabled = false;

            // Only when enabling are entries validated and credentials reopened for Basic or Ntlm;
            // when disabling, the caller validates afterwards.
            if (isEnabled)
            {
                ValidateEntries();
                if (comboBoxAuthenticationType.SelectedIndex > 0)
                {
                    txtBxUsername.Enabled = isEnabled;
                    txtBxPassword.Enabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Update view elements, if input type is changed
        /// </summary>
        private void toggleBtn_CheckChanged(object sender, EventArgs e)
        {
            var toggleEnabled = false;
            // The handler is attached to Click, so it runs on user clicks only; the cast treats
            // the toggle as a CheckBox.
            if (((CheckBox)sender).Checked)
            {
                toggleEnabled = true;
            }

            SetEnabledTextBoxViewControls(toggleEnabled);
            ValidateEntries();
        }

        /// <summary>
        /// Saves the inputs as this dialog's ProxySetting
        /// </summary>
        private void btnSaveProxyServerDetails_Click(object sender, EventArgs e)
        {
            log.Information("Saving proxy settings...");
            ProxySetting = new ProxySetting();

            // Get the inputs from the controls
            var ip = txtBxIp.Text;
            var port = txtBxPort.Text;
            var user = txtBxUsername.Text;
            // SelectedItem is the combo text, and lower-casing it yields the "none", "basic" or
            // "ntlm" that SetControlInputs compares against.
            var method = comboBoxAuthenticationType.SelectedItem;

            // Create the proxy setting based on the collected data
            ProxySetting = new ProxySetting
            {
                IP = ip,
                Port = port,
                User = user,
                Method = method.ToString().ToLower(),
                UseProxy = toggleBtnActiveProxyServerDetails.Checked,
                Password = txtBxPassword.Text
            };

            // Saved is set before Close so it is already true when the caller regains control.
            Saved = true;

            Close();
        }

        private void txtBx_TextChanged(object sender, EventArgs e)
        {
            ValidateEntries();
        }

        //Deactivate Username and Passw, when none is selected
        private void comboBoxAuthenticationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is None; switching to it clears the credential boxes, so switching back
            // requires them to be typed again.
            var isEnabled = comboBoxAuthenticationType.SelectedIndex > 0;
            EnableCredentialControls(isEnabled);
            ValidateEntries();
        }

        private void EnableCredentialControls(bool isEnabled)
        {
            txtBxUsername.Enabled = isEnabled;
            txtBxPassword.Enabled = isEnabled;
            if (!isEnabled)
            {
                txtBxUsername.Text = string.Empty;
                txtBxPassword.Text = string.Empty;
            }
        }

        private void ValidateEntries()
        {
            bool entryMissing = true;
            // With "None" the credential boxes are ignored; for Basic or Ntlm all four text boxes
            // must be non-empty.
            if (comboBoxAuthenticationType.SelectedItem != null && comboBoxAuthenticationType.SelectedItem.ToString().Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                // With "None" selected, only the host, port and a selection are required.
                entryMissing = (txtBxIp.Text == string.Empty || txtBxPort.Text == string.Empty || comboBoxAuthenticationType.SelectedIndex == -1);
            }
            else
            {
                entryMissing = (txtBxIp.Text == string.Empty || txtBxPort.Text == string.Empty || txtBxUsername.Text == string.Empty || txtBxPassword.Text == string.Empty || comboBoxAuthenticationType.SelectedIndex == -1);
            }
            var ipDnsResult = ValidateIPandDNS(txtBxIp.Text);
            var isEnabled = true;
            if (toggleBtnActiveProxyServerDetails.Checked && (entryMissing || !ipDnsResult || comboBoxAuthenticationType.SelectedIndex == -1))
            {
                isEnabled = false;
            }
            btnSaveProxyServerDetails.Enabled = isEnabled;
        }
        private bool ValidateIPandDNS(string textBoxContent)
        {
            // Only IPv4 and Dns pass, so an IPv6 literal such as "::1" is rejected, and so is an
            // empty host, which is classed as Unknown.
            UriHostNameType hostType = Uri.CheckHostName(textBoxContent);
            switch (hostType)
            {
                case UriHostNameType.IPv4:
                case UriHostNameType.Dns:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        private void txtBx_Leave(object sender, EventArgs e)
        {
            ValidateEntries();
        }

        private void labelIpDns_MouseHover(object sender, EventArgs e)
        {
            log.Information("");
            // A new ToolTip is created on each hover and attached to the hovered label with the
            // expected address format.
            ToolTip toolTip = new();
            toolTip.SetToolTip(sender as Label, "IP-Format: xxx.xxx.xxx.xxx");
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void lblAuthType_Click(object sender, EventArgs e)
        {
        }

        private void txtBoxPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as backspace pass through; every other non-digit key is
            // discarded before it reaches the box.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void ProxyServerDetailDialog_Load(object sender, EventArgs e)
        {
        }

        private void txtBxPort_TextChanged(object sender, EventArgs e)
        {
            // Pasted text bypasses the key filter, so its non-digits are dropped here as typed ones
            // are. Values above the port range, however long, are clamped. For example, typing
            // 70000 becomes 65535. Setting Text moves the caret to the start, so it is put back at
            // the end. The new value is digits within the range, so the re-raised TextChanged stops.
            string port = new string(txtBxPort.Text.Where(c => c >= '0' && c <= '9').ToArray());
            if (port.Length > 0 && (!int.TryParse(port, out var number) || number > 65535))
            {
                port = "65535";
            }
            if (port != txtBxPort.Text)
            {
                txtBxPort.Text = port;
                txtBxPort.SelectionStart = txtBxPort.Text.Length;
            }
            ValidateEntries();
        }
    }
}
