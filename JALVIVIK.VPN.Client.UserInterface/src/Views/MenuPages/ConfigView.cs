/*
 * Backs a borderless settings page that shows the language choice, the proxy status and the
 * selected profile's name, authentication type and certificate name, plus checkboxes for the
 * taskbar icon, the legacy protocol, autostart and disabling remote VPN. The constructor
 * subscribes to profile and VPN status events on the app context, builds the controls, sets the
 * language selection and fills every label from resource strings. When the form is first shown, it
 * loads the selected profile into the labels. Checkbox handlers write each change at once to the
 * user data store or to a settings manager. A language change refills all texts through the same
 * label routine.
 */
using JALVIVIK.VPN.Client.UserInterface.Views.DetailDialogs;
using JALVIVIK.VPN.Client.UserInterface.Views.Wizard;
using Microsoft.Extensions.Configuration;
using System.Drawing;
using JALVIVIK.VPN.Client.Models;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.DetailDialogs;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using Serilog;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages
{
    public partial class ConfigView : Form
    {
        /// <summary>
        /// Only passed on to the profile dialogs and the wizard that this view opens.
        /// </summary>
        private readonly IConfiguration _configuration;
        private static ILogger log = Serilog.Log.ForContext(typeof(ConfigView));
        private AppContext _appContext;
        private UserDataStore _userDataStore;
        /// <summary>
        /// Set while the language is selected from code, so that the change handler neither stores
        /// the language again nor refills the labels.
        /// </summary>
        private bool _suppressSelectedIndexChanged = false;
        /// <summary>
        /// One tooltip shared by all hover handlers; each SetToolTip call replaces the text for the
        /// control it is given.
        /// </summary>
        private ToolTip toolTip = new();
        private ResourceCollection ResourceCollection = new();

        /// <summary>
        /// The steps after InitializeComponent use its controls, so they must stay after it.
        /// </summary>
        public ConfigView(UserDataStore userDataStore, AppContext appContext, IConfiguration configuration)
        {
            _configuration = configuration;
            _appContext = appContext;
            _userDataStore = userDataStore;

            _appContext.OnSelectedProfileUpdated += OnSelectedProfileChanged;
            _appContext.VPNStatusChangedEventHandler += OnVpnStatusChanged;
            InitializeComponent();
            SetLanguageComboBoxSelectionByOS();
            SetBottomBorderForAllComboBoxes();
            SetLabelValues();

            // Loading the profile waits for the first Shown event, so a dialog it may open appears
            // after this form is on screen.
            Shown += ConfigView_Shown;
        }

        private void OnVpnStatusChanged(VPNStatusChangedEventArg arg)
        {
            // Only these three states enable the legacy checkbox; any other state leaves it as it
            // is.
            switch (arg.NewStatus)
            {
                case VpnConnectionState.RUNNING:
                case VpnConnectionState.EXCEPTION:
                case VpnConnectionState.RECONNECT_TRIGGERED:
                    checkBoxWwhLegacy.SafeInvoke(x => x.Enabled = true);
                    break;
            }
        }

        private void ConfigView_Shown(object sender, EventArgs? e)
        {
            SelectCurrentUserData();
        }


        private void OnSelectedProfileChanged(object? sender, UserData userData)
        {
            lblContentUsername.SafeInvoke(lbl => lbl.Text = userData.Username);
            // A Smartcard profile shows the smartcard text; any other authentication type shows
            // the software certificate text from the app context.
            lblContentAuthType.SafeInvoke((lbl) => lbl.Text = userData.AuthenticationType == AuthenticationType.Smartcard ? GenericContentsRsrc.smartcard : _appContext.GetSoftwareCertificateText());
            lblCommonName.SafeInvoke((lbl) => lbl.Text = userData.CertificateCommonName);
        }

        private void SelectCurrentUserData()
        {
            // Find returns the first profile with isSelected set, or null when none is selected;
            // in that case the labels keep their current text.
            UserData? userData = _userDataStore.GetUserDataList().Find((userData) => userData.isSelected == true);

            if (userData is null)
                return;

            // A selected profile without a username opens the profiles dialog modally. Afterwards
            // the labels are filled from the profile selected then.
            if (String.IsNullOrEmpty(userData.Username))
            {
                new ProfilesOverViewDetailDialog(_appContext, _userDataStore, _configuration).ShowDialog();
                // The list is read again because the dialog may have changed which profile is
                // selected.
                userData = _userDataStore.GetUserDataList().Find((userData) => userData.isSelected == true);
            }

            OnSelectedProfileChanged(this, userData);
            Refresh();
        }

        private void SetBottomBorderForAllComboBoxes()
        {
            // Only direct children of the form are searched, so comboBoxLanguage is the one box
            // that gets the border.
            foreach (ComboBox comboBox in Controls.OfType<ComboBox>())
            {
                SetBottomBorder(comboBox);
            }
        }

        private void SetBottomBorder(ComboBox comboBox)
        {
            // A 1-pixel black panel docked to the combo box's bottom edge draws a line under it.
            Panel bottomBorder = new Panel();
            bottomBorder.Height = 1;
            bottomBorder.BackColor = Color.Black;
            bottomBorder.Dock = DockStyle.Bottom;
            comboBox.Controls.Add(bottomBorder);
        }

        private void SetLanguageComboBoxSelectionByOS()
        {
            // An empty or missing stored language falls back to "en", and that value is saved
            // back. The index relies on the designer's item order: "de" selects item 0, "Deutsch";
            // any other code, for example "fr", selects item 1, "English".
            string? userLanguage = _userDataStore.GetLanguage();

            if (String.IsNullOrEmpty(userLanguage))
            {
                userLanguage = "en";
                _userDataStore.UpdateLanguage(userLanguage);
            }

            _suppressSelectedIndexChanged = true;
            comboBoxLanguage.SelectedItem = comboBoxLanguage.Items[userLanguage == "de" ? 0 : 1];
            _suppressSelectedIndexChanged = false;
        }

        private void ShowView(Form form, Button btn)
        {
            // ShowDialog blocks until the dialog closes; the form is then disposed and the
            // button's border colour is reset.
            form.ShowDialog();
            form.Dispose();
            RemoveFocusBorder(btn);
        }

        private void EditProxyServer_Click(object sender, EventArgs e)
        {
            var proxySettings = _userDataStore.GetProxySetting();
            ProxyServerDetailDialog proxyServerDetailsView = new ProxyServerDetailDialog(_appContext, proxySettings);

            Button? btn = sender as Button;
            RemoveFocusBorder(btn);
            ShowView(proxyServerDetailsView, sender as Button);

            // The status label is updated only when the dialog reports Saved; otherwise the stored
            // proxy setting stays unchanged.
            if (proxyServerDetailsView.Saved)
            {
                _userDataStore.UpdateProxySettings(proxyServerDetailsView.ProxySetting);
                lblContentProxyServerStatus.SafeInvoke(x => x.Text = proxyServerDetailsView.ProxySetting.UseProxy ? GenericContentsRsrc.activeY : GenericContentsRsrc.activeN);
            }
        }

        private void EditProfiles_Click(object sender, EventArgs e)
        {
            Button? btn = sender as Button;
            RemoveFocusBorder(btn);

            ProfilesOverViewDetailDialog profilesView = new ProfilesOverViewDetailDialog(_appContext, _userDataStore, _configuration);
            ShowView(profilesView, sender as Button);
        }

        /// <summary>
        /// Opens the add-profile wizard modally, in the same way as the other dialog buttons.
        /// </summary>
        private void AddNewProfile_Click(object sender, EventArgs e)
        {
            AddProfileWizard wizard = new AddProfileWizard(_appContext, _userDataStore, _configuration);

            Button? btn = sender as Button;
            RemoveFocusBorder(btn);
            ShowView(wizard, sender as Button);
        }

        private void buttonEditProxyServerSettings_MouseHover(object sender, EventArgs e)
        {
            // The tooltip text is read from the resources each time the pointer hovers over the
            // button.
            toolTip.SetToolTip(sender as Button, ConfigViewLanguageRsrc.TtipProxyEdit);
        }

        private void buttonAddProfile_MouseHover(object sender, EventArgs e)
        {
            toolTip.SetToolTip(sender as Button, ConfigViewLanguageRsrc.TtipAddProfile);
        }

        private void checkBoxLegacyWwh_MouseHover(object sender, EventArgs e)
        {
            toolTip.SetToolTip(checkBoxWwhLegacy, ConfigViewLanguageRsrc.TooltipLegacyWwh);
        }

        private void buttonSwitchProfile_MouseHover(object sender, EventArgs e)
        {
            toolTip.SetToolTip(sender as Button, ConfigViewLanguageRsrc.TtipSwitchProfile);
        }

        private void buttonRemoveProfile_MouseHover(object sender, EventArgs e)
        {
            toolTip.SetToolTip(sender as Button, ConfigViewLanguageRsrc.TtipRemoveProfile);
        }

        private void RemoveFocusBorder(Button btn)
        {
            // Sets the flat border to the parent's background colour, so the border blends into
            // the page.
            btn.SafeInvoke(x => x.FlatAppearance.BorderColor = x.Parent.BackColor);
        }

        public void UpdateProfileName(object sender, string name)
        {
            // Written directly, without SafeInvoke, unlike the other label updates here.
            this.lblContentUsername.Text = name;
        }

        public void UpdateProfilesAuthType(object sender, string authType)
        {
            this.lblContentAuthType.Text = authType;
        }

        public string GetCurrentProfilesAuthType()
        {
            return lblContentAuthType.Text;
        }

        public string GetCurrentProfileName()
        {
            // Returns the label's current text; before any profile is loaded this is the
            // designer's "-".
            return this.lblContentUsername.Text;
        }


        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppressSelectedIndexChanged)
                return;

            string? userLanguage = String.Empty;

            // The item text is compared case-insensitively: "Deutsch" maps to "de", and every
            // other item maps to "en".
            if (comboBoxLanguage.SelectedItem.ToString().Equals("Deutsch", StringComparison.OrdinalIgnoreCase))
            {
                userLanguage = "de";
            }
            else
            {
                userLanguage = "en";
            }

            _userDataStore.UpdateLanguage(userLanguage);
            // The store is updated before SetLabelValues runs, so the refilled texts follow the
            // new language setting.
            SetLabelValues();
        }

        private void SetLabelValues()
        {
            lblContentAuthType.SafeInvoke(x => x.Text = "");
            lblTitleUsername.SafeInvoke((x) => x.Text = GenericContentsRsrc.activeProfile);
            lblTitleCommonName.SafeInvoke((x) => x.Text = _appContext.GetCertificateText());
            lblHeaderLanguage.SafeInvoke(x => x.Text = ConfigViewLanguageRsrc.language);
            lblHeaderProfile.SafeInvoke(x => x.Text = GenericContentsRsrc.profile);

            var proxySettings = _userDataStore.GetProxySetting();

            // A disabled proxy shows NoProxyServerConfigured here, while a save in
            // EditProxyServer_Click shows activeN.
            lblContentProxyServerStatus.SafeInvoke(x => x.Text = proxySettings.UseProxy ? GenericContentsRsrc.activeY : GenericContentsRsrc.NoProxyServerConfigured);
            lblTitleAuthType.SafeInvoke(x => x.Text = GenericContentsRsrc.authType);
            UserData? selected = _userDataStore.GetUserDataList().Find((userData) => userData.isSelected == true);
            // When no profile is selected, selected is null, the comparison is false, and the
            // software certificate text is shown.
            lblContentAuthType.SafeInvoke((x) => x.Text = selected?.AuthenticationType == AuthenticationType.Smartcard ? GenericContentsRsrc.smartcard : _appContext.GetSoftwareCertificateText());
            bool showTaskBar = _userDataStore.GetShowTaskbarSetting();
            // The CheckedChanged handlers are already attached by InitializeComponent, so any
            // assignment that changes a box's state also writes that same value back through its
            // handler.
            checkboxTaskbar.SafeInvoke(x => x.Checked = showTaskBar);
            checkBoxWwhLegacy.SafeInvoke(x => x.Checked = _userDataStore.GetWwhIsLegacyVersion());
            cbDisableRemoteVpn.SafeInvoke(x => x.Checked = _userDataStore.GetDisableRemoteVpn());

            var settingsManager = new SettingsManager("", "");
            // A new SettingsManager is created for this read, in the same way as in
            // cbAutostart_CheckedChanged.
            cbAutostart.SafeInvoke(x => x.Checked = settingsManager.IsAutoStartOnSystemStartUp());
            checkboxTaskbar.SafeInvoke(x => x.Text = ConfigViewLanguageRsrc.CheckBoxShowTaskbarIcon);
            checkBoxWwhLegacy.SafeInvoke(x => x.Text = ConfigViewLanguageRsrc.CheckBoxWwhLegacy);
            cbDisableRemoteVpn.SafeInvoke(x => x.Text = ConfigViewLanguageRsrc.CheckBoxDisableRemoteVpn);
            cbAutostart.SafeInvoke(x => x.Text = ConfigViewLanguageRsrc.Autostart);
            lblSettings.SafeInvoke(x => x.Text = ConfigViewLanguageRsrc.Settings);
        }

        private void btnManageProfile_Leave(object sender, EventArgs e)
        {
            Button? btn = sender as Button;
            RemoveFocusBorder(btn);
        }


        internal void InitializeView()
        {
            // Gives the section headings the app's primary colour; nothing in this class calls
            // this method, so the colours stay as designed until another class does.
            var primaryColor = _appContext.GetPrimaryColor();
            lblHeaderProfile.ForeColor = primaryColor;
            lblHeaderProxyServer.ForeColor = primaryColor;
            lblHeaderLanguage.ForeColor = primaryColor;
            lblSettings.ForeColor = primaryColor;
        }


        private void checkboxTaskbar_CheckedChanged(object sender, EventArgs e)
        {
            // Saved on every toggle, including toggles made from code in SetLabelValues.
            _userDataStore.UpdateShowInTaskbar(checkboxTaskbar.Checked);
        }

        private void checkBoxWwhLegacy_CheckedChanged(object sender, EventArgs e)
        {
            // Unlike the other checkbox handlers, this store update is handed to
            // AsyncHelper.RunAsync instead of running inline.
            AsyncHelper.RunAsync(() => { _userDataStore.UpdateWwhLegacy(checkBoxWwhLegacy.Checked); });
        }

        private void cbAutostart_CheckedChanged(object sender, EventArgs e)
        {
            var settingsManager = new SettingsManager("", "");

            // The checkbox state goes to SetAutoStartOnSystemStartUp unchanged: checked passes
            // true and unchecked passes false.
            if (cbAutostart.Checked)
            {
                // Autostart aktivieren
                settingsManager.SetAutoStartOnSystemStartUp(true);
            }
            else
            {
                // Autostart deaktivieren
                settingsManager.SetAutoStartOnSystemStartUp(false);
            }
            
        }

        private void cbDisableRemoteVpn_CheckedChanged(object sender, EventArgs e)
        {
            // Saved at once on every toggle, with no confirmation step.
            _userDataStore.UpdateDisableRemoteVpn(cbDisableRemoteVpn.Checked);
        }

        private void pictureBox2_MouseHover(object sender, EventArgs e)
        {
            // Uses the same text as the legacy checkbox, so hovering over either control shows the
            // same explanation.
            toolTip.SetToolTip(pictureBox2, ConfigViewLanguageRsrc.TooltipLegacyWwh);
        }
    }
}
