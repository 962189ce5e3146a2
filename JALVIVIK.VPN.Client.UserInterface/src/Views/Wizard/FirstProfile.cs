/*
 * Shows a borderless first-run welcome page and decides whether to offer proxy settings. The
 * constructor fills labels and picture from language resources chosen by the client type, then
 * sets the proxy button colours from the app context. When the form loads, a connectivity check
 * sends a GET request, through the stored proxy if there is one. Success hides the proxy hint and
 * button, and any failure shows them. Saving the proxy dialog writes the new settings to the user
 * data store and runs the check again, which reads that proxy back from the store.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.DetailDialogs;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using Microsoft.Extensions.Configuration;
namespace JALVIVIK.VPN.Client.UserInterface.Views.Wizard
{
    /// <summary>
    /// Adds no members of its own; the three constructors hand message and inner exception straight
    /// to Exception.
    /// </summary>
    [Serializable]
    class InvalidCertificateException : Exception
    {
        public InvalidCertificateException()
        {
        }

        public InvalidCertificateException(string message)
            : base(message)
        {
        }

        public InvalidCertificateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    /// <summary>
    /// Welcome page shown on first run. Its text and picture depend on the client type, and it
    /// offers proxy settings only when the connectivity check fails.
    /// </summary>
    public class FirstProfile : Form
    {
        private VPNClientParameters _vpnCLientParameters;
        #region Fields

        private bool _textEntered;
        private bool _itemSelected;
        private AppContext _appContext;
        private readonly UserDataStore _userDataStore;
        private readonly IConfiguration _configuration;
        private IContainer components;
        private Label lblWelcome;
        private Label lblWelcomeInfo;
        private PictureBox pictureBox1;
        private Button btnProxy;
        private Label lblProxy;
        #endregion
        #region Events
        public event EventHandler<bool> OnFormValidChanged;
        #endregion
        #region Properties

        public bool IsFormValid { get; private set; }
        #endregion
        #region Constructors

        /// <summary>
        /// The fields are assigned before InitializeComponent and PrepareLanguage because
        /// PrepareLanguage reads _appContext.ClientType.
        /// </summary>
        public FirstProfile(AppContext appContext, UserDataStore userDataStore, IConfiguration configuration)
        {
            _appContext = appContext;
            _userDataStore = userDataStore;
            _configuration = configuration;
            InitializeComponent();
            // Must run after InitializeComponent because it overwrites the designer's label text
            // and picture.
            PrepareLanguage();

            // Covers only direct children of the form. Controls nested in containers get no
            // border.
            SetBottomBorderForAllTextBoxes();
            SetBottomBorderForAllComboBoxes();

            // These set the starting colours, replacing the designer's fixed blue and window
            // colours. The handler below fires only on later changes of Enabled.
            btnProxy.BackColor = appContext.GetPrimaryBackColor();
            btnProxy.ForeColor = appContext.GetPrimaryForeColor();


            // Swaps to the disabled colours whenever the button is disabled, and back when it is
            // enabled again.
            this.btnProxy.EnabledChanged += (s, o) =>
            {
                if (this.btnProxy.Enabled)
                {
                    this.btnProxy.BackColor = appContext.GetPrimaryBackColor();
                    this.btnProxy.ForeColor = appContext.GetPrimaryForeColor();
                }
                else
                {
                    this.btnProxy.BackColor = appContext.GetDisabledBackColor();
                    this.btnProxy.ForeColor = appContext.GetDisabledForeColor();
                }
            };

            // Load fires once, just before the form is first shown, so the check runs then rather
            // than while the form is still being built.
            Load += FirstProfile_Load;
        }

        private void FirstProfile_Load(object sender, EventArgs e)
        {
            // Starts the check when the form loads, without holding up the constructor.
            AsyncHelper.RunAsync(CheckRenvoToDe);
        }

        /// <summary>
        /// The only result is whether lblProxy and btnProxy are visible. An exception from reading
        /// the store, building the client, sending the request or checking the status leads to the
        /// catch block, which shows both.
        /// </summary>
        private async Task CheckRenvoToDe()
        {
            try
            {
                var proxy = _userDataStore.GetProxy();
                var client = new HttpClient();
                // A custom handler is built only when a proxy is stored. Otherwise the client
                // keeps its default handler.
                if (proxy != null)
                {

                    var handler = new HttpClientHandler
                    {
                        Proxy = proxy,
                        UseProxy = true
                    };
                    client = new HttpClient(handler);
                }

                // The whole request must finish within 1.5 seconds. A timeout cancels it and
                // throws, so a slow server is handled the same as an unreachable one.
                var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(1.5));
                // The URL comes from the configuration key Settings:ConnectivityCheckUrl, and the
                // fixed fallback is used when that key is missing. The token source is created
                // after the proxy lookup, so the 1.5 seconds count from just before the request.
                // With GetAsync's default option, the time to read the response body counts as
                // well.
                var response = await client.GetAsync(_configuration["Settings:ConnectivityCheckUrl"] ?? "http://www.connectivity-check.example/", timeout.Token);
                // A non-success HTTP status also counts as a failure and lands in the catch below.
                response.EnsureSuccessStatusCode();
                // A check that passes after the proxy was set takes the hint away again.
                this.SafeInvoke(x => x.lblProxy.Visible = x.btnProxy.Visible = false);
            }
            catch (Exception)
            {
                // The first check runs on a worker; the page, whose window exists, carries the
                // change to the UI thread (the hidden label and button have no window yet).
                this.SafeInvoke(x => x.lblProxy.Visible = x.btnProxy.Visible = true);
            }

        }

        /// <summary>
        /// OfType filters the top-level controls by type. The designer adds only labels, a button
        /// and a picture box, so on this form this loop and the combo box loop find nothing.
        /// </summary>
        private void SetBottomBorderForAllTextBoxes()
        {
            foreach (var textBox in this.Controls.OfType<TextBox>())
            {
                SetBottomBorder(textBox);
            }
        }

        private void SetBottomBorderForAllComboBoxes()
        {
            foreach (var comboBox in this.Controls.OfType<ComboBox>())
            {
                SetBottomBorderComboBox(comboBox);
            }
        }

        /// <summary>
        /// Unlike SetBottomBorder, this keeps the combo box's own border and only docks a one-pixel
        /// black panel inside it. Each call adds another panel.
        /// </summary>
        private void SetBottomBorderComboBox(ComboBox comboBox)
        {

            Panel borderPanel = new Panel();
            borderPanel.Height = 1;
            borderPanel.BackColor = Color.Black;
            borderPanel.Dock = DockStyle.Bottom;
            comboBox.Controls.Add(borderPanel);
        }

        private void SetBottomBorder(TextBox textBox)
        {
            // The border is removed so only the one-pixel panel docked at the bottom shows as an
            // underline.
            textBox.BorderStyle = BorderStyle.None;
            Panel borderPanel = new Panel();
            borderPanel.Height = 1;
            borderPanel.BackColor = Color.Black;
            borderPanel.Dock = DockStyle.Bottom;
            textBox.Controls.Add(borderPanel);
        }

        /// <summary>
        /// The proxy hint text is set for every client type. The ULINK branch loads its picture by
        /// the key ulinkprofile from the form's resources. The other branch takes a ready image
        /// from ResourceHelper.
        /// </summary>
        private void PrepareLanguage()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FirstProfile));
            this.lblProxy.Text = ProfileWizardViewLanguageRsrc.lblAddProxySetting;
            if (_appContext.ClientType == ClientType.ULINK)
            {
                lblWelcome.Text = ProfileWizardViewLanguageRsrc.lblWelcomeUlink;
                lblWelcomeInfo.Text = ProfileWizardViewLanguageRsrc.lblWelcomeInfoUlink;
                pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("ulinkprofile")));
            }
            else
            {
                lblWelcome.Text = ProfileWizardViewLanguageRsrc.lblWelcomeBlx;
                lblWelcomeInfo.Text = ProfileWizardViewLanguageRsrc.lblWelcomeInfoBlx;
                pictureBox1.Image = ViewHelpers.ResourceHelper.ResourceCollection.Images.FirstProfile_BLX;
            }
        }

        private void ValidateForm()
        {

        }
        /// <summary>
        /// The stored proxy setting is passed to the dialog, and Saved decides whether anything is
        /// written back.
        /// </summary>
        private void btnProxy_Click(object sender, EventArgs e)
        {
            var proxySetting = _userDataStore.GetProxySetting();
            var dialog = new ProxyServerDetailDialog(_appContext, proxySetting);
            // ShowDialog blocks until the dialog closes, so Saved is read only after the user has
            // finished.
            this.ShowView(dialog, sender as Button);
            if (dialog.Saved)
            {
                // The settings are stored first, so the repeated check reads the new proxy from
                // the store.
                _userDataStore.UpdateProxySettings(dialog.ProxySetting);
                // The call is not awaited, so the click handler returns while the request may
                // still be running. The outcome reaches the labels through SafeInvoke.
                CheckRenvoToDe();
            }
        }
        #endregion

        /// <summary>
        /// The form is shown modally and then disposed, so a caller must not show the same instance
        /// again.
        /// </summary>
        private void ShowView(Form form, Button btn)
        {
            form.ShowDialog();
            form.Dispose();
        }

        /// <summary>
        /// The designer container is released only when disposing managed resources. Form's own
        /// Dispose then releases the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnProxy and lblProxy start hidden, so the hint appears only after a check fails.
        /// pictureBox1 uses AutoSize, so it takes the size of its image instead of the size given
        /// here. BeginInit/EndInit and SuspendLayout/ResumeLayout keep the picture box and form
        /// layout from updating until every property is set.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FirstProfile));
            this.lblWelcome = new Label();
            this.lblWelcomeInfo = new Label();
            this.pictureBox1 = new PictureBox();
            this.btnProxy = new Button();
            this.lblProxy = new Label();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblWelcome
            // 
            this.lblWelcome.Anchor = AnchorStyles.None;
            this.lblWelcome.AutoSize = true;
            this.lblWelcome.Font = new Font("Arial", 11.25F, FontStyle.Bold);
            this.lblWelcome.Location = new Point(187, 27);
            this.lblWelcome.Margin = new Padding(0, 5, 0, 10);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new Size(92, 18);
            this.lblWelcome.TabIndex = 0;
            this.lblWelcome.Text = "Willkommen";
            // 
            // lblWelcomeInfo
            // 
            this.lblWelcomeInfo.Anchor = AnchorStyles.None;
            this.lblWelcomeInfo.Font = new Font("Arial", 10.2F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblWelcomeInfo.Location = new Point(187, 55);
            this.lblWelcomeInfo.Margin = new Padding(0);
            this.lblWelcomeInfo.Name = "lblWelcomeInfo";
            this.lblWelcomeInfo.Size = new Size(381, 98);
            this.lblWelcomeInfo.TabIndex = 13;
            this.lblWelcomeInfo.Text = resources.GetString("lblWelcomeInfo.Text");
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(8, -10);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(161, 314);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 17;
            this.pictureBox1.TabStop = false;
            // 
            // btnProxy
            // 
            this.btnProxy.BackColor = Color.FromArgb(19, 113, 195);
            this.btnProxy.FlatAppearance.BorderSize = 0;
            this.btnProxy.FlatStyle = FlatStyle.Flat;
            this.btnProxy.Font = new Font("Arial", 9F, FontStyle.Bold);
            this.btnProxy.ForeColor = SystemColors.Window;
            this.btnProxy.Location = new Point(187, 194);
            this.btnProxy.Margin = new Padding(4);
            this.btnProxy.Name = "btnProxy";
            this.btnProxy.Size = new Size(140, 33);
            this.btnProxy.TabIndex = 25;
            this.btnProxy.Text = "Proxy Setting";
            this.btnProxy.UseVisualStyleBackColor = false;
            this.btnProxy.Visible = false;
            this.btnProxy.Click += new EventHandler(this.btnProxy_Click);
            // 
            // lblProxy
            // 
            this.lblProxy.Anchor = AnchorStyles.None;
            this.lblProxy.Font = new Font("Arial", 10.2F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblProxy.Location = new Point(187, 153);
            this.lblProxy.Margin = new Padding(0);
            this.lblProxy.Name = "lblProxy";
            this.lblProxy.Size = new Size(381, 35);
            this.lblProxy.TabIndex = 26;
            this.lblProxy.Text = "Server is unreachable. Please set Proxy Setting to bypass Firewall";
            this.lblProxy.Visible = false;
            // 
            // FirstProfile
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(622, 274);
            this.Controls.Add(this.lblProxy);
            this.Controls.Add(this.btnProxy);
            this.Controls.Add(this.lblWelcomeInfo);
            this.Controls.Add(this.lblWelcome);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(3, 2, 3, 2);
            this.Name = "FirstProfile";
            this.Text = "ProfileBasics";
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
