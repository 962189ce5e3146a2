using System;
using System.Linq;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.Views.Wizard;
using Microsoft.Extensions.Configuration;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.DetailDialogs
{
    /// <summary>
    /// Lists the stored profiles with the selected one marked. Switching (button or double-click)
    /// saves the chosen profile as the selected one, tells the views through the AppContext and
    /// closes; Add opens the add-profile wizard and lists the new profile.
    /// </summary>
    public class ProfilesOverViewDetailDialog : Form
    {
        private readonly AppContext _appContext;
        private readonly UserDataStore _userDataStore;
        private readonly IConfiguration _configuration;

        private ListView listViewProfiles;
        private Button btnSwitch;
        private Button btnAdd;
        private Button btnClose;

        public ProfilesOverViewDetailDialog(AppContext appContext, UserDataStore userDataStore, IConfiguration configuration)
        {
            _appContext = appContext;
            _userDataStore = userDataStore;
            _configuration = configuration;
            InitializeComponent();

            Text = ProfileWizardViewLanguageRsrc.profileOverview;
            listViewProfiles.Columns.Add(GenericContentsRsrc.profile, 180);
            listViewProfiles.Columns.Add(GenericContentsRsrc.authType, 160);
            listViewProfiles.Columns.Add(_appContext.GetCertificateText(), 200);
            btnSwitch.Text = ConfigViewLanguageRsrc.TtipSwitchProfile;
            btnAdd.Text = ConfigViewLanguageRsrc.TtipAddProfile;
            btnClose.Text = GenericContentsRsrc.close;
            foreach (var button in new[] { btnSwitch, btnAdd })
            {
                button.BackColor = _appContext.GetPrimaryBackColor();
                button.ForeColor = _appContext.GetPrimaryForeColor();
                // Flat buttons with their own BackColor keep it when disabled, so the colours are
                // swapped here to make the disabled state visible.
                button.EnabledChanged += (s, e) =>
                {
                    var btn = (Button)s;
                    btn.BackColor = btn.Enabled ? _appContext.GetPrimaryBackColor() : _appContext.GetDisabledBackColor();
                    btn.ForeColor = btn.Enabled ? _appContext.GetPrimaryForeColor() : _appContext.GetDisabledForeColor();
                };
            }
            FillProfiles();
        }

        private void FillProfiles()
        {
            // Cleared first so refilling after an added profile does not list entries twice.
            listViewProfiles.Items.Clear();
            foreach (UserData userData in _userDataStore.GetUserDataList())
            {
                var item = new ListViewItem(new[]
                {
                    userData.Username ?? string.Empty,
                    userData.AuthenticationType == AuthenticationType.Smartcard ? GenericContentsRsrc.smartcard : _appContext.GetSoftwareCertificateText(),
                    userData.CertificateCommonName ?? string.Empty,
                })
                {
                    // Tag holds the UserData that SwitchProfile saves and reports.
                    Tag = userData,
                    Selected = userData.isSelected,
                };
                // The selected profile is both bold and preselected, so Switch is usable at once.
                if (userData.isSelected)
                {
                    item.Font = new Font(listViewProfiles.Font, FontStyle.Bold);
                }
                listViewProfiles.Items.Add(item);
            }
            // Switch state is set after filling, as the list has only now received its selection.
            UpdateSwitchButton();
        }

        private void UpdateSwitchButton()
        {
            // Switching needs exactly one chosen row. With an empty selection the button stays
            // disabled.
            btnSwitch.Enabled = listViewProfiles.SelectedItems.Count == 1;
        }

        private void SwitchProfile()
        {
            // Guards the double-click path, which can fire without a selected row.
            if (listViewProfiles.SelectedItems.Count != 1)
            {
                return;
            }
            var userData = (UserData)listViewProfiles.SelectedItems[0].Tag;
            // The profile is stored as selected before the views are told and the dialog closes
            // with OK.
            _userDataStore.SelectUserData(userData);
            _appContext.SelectedProfileUpdated(userData);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            var wizard = new AddProfileWizard(_appContext, _userDataStore, _configuration);
            wizard.ShowDialog(this);
            // The list is refilled only when the wizard reports a new profile. A cancelled wizard
            // leaves it as it was.
            if (wizard.NewProfileAdded)
            {
                FillProfiles();
            }
        }

        private void InitializeComponent()
        {
            listViewProfiles = new ListView();
            btnSwitch = new Button();
            btnAdd = new Button();
            btnClose = new Button();
            SuspendLayout();

            listViewProfiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listViewProfiles.Font = new Font("Arial", 9.75F);
            listViewProfiles.FullRowSelect = true;
            listViewProfiles.HideSelection = false;
            listViewProfiles.Location = new Point(12, 12);
            listViewProfiles.MultiSelect = false;
            listViewProfiles.Name = "listViewProfiles";
            listViewProfiles.Size = new Size(560, 200);
            listViewProfiles.View = View.Details;
            listViewProfiles.SelectedIndexChanged += (s, e) => UpdateSwitchButton();
            listViewProfiles.DoubleClick += (s, e) => SwitchProfile();

            foreach (var button in new[] { btnSwitch, btnAdd, btnClose })
            {
                button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                button.AutoSize = true;
                button.FlatAppearance.BorderSize = 0;
                button.FlatStyle = FlatStyle.Flat;
                button.Font = new Font("Arial", 9F, FontStyle.Bold);
                button.Size = new Size(130, 27);
                button.UseVisualStyleBackColor = false;
            }
            btnSwitch.Location = new Point(442, 224);
            btnSwitch.Name = "btnSwitch";
            btnSwitch.Click += (s, e) => SwitchProfile();

            btnAdd.Location = new Point(304, 224);
            btnAdd.Name = "btnAdd";
            btnAdd.Click += btnAdd_Click;

            btnClose.BackColor = SystemColors.Control;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.ForeColor = SystemColors.ControlDarkDark;
            btnClose.Location = new Point(12, 224);
            btnClose.Name = "btnClose";

            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            CancelButton = btnClose;
            ClientSize = new Size(584, 263);
            Controls.Add(btnClose);
            Controls.Add(btnAdd);
            Controls.Add(btnSwitch);
            Controls.Add(listViewProfiles);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ProfilesOverViewDetailDialog";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
