using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SmartcardViews;
using Serilog;
using Language = JALVIVIK.VPN.Client.UserInterface.Resources.Languages.ProfileWizardViewLanguageRsrc;

namespace JALVIVIK.VPN.Client.UserInterface.Views.Wizard.Details;

/// <summary>
/// Wizard page of the smartcard path: reads the common name from the inserted card, tells whether
/// the card still has its default PIN (then a new PIN is chosen and repeated) and takes the PIN.
/// Without a card it says so and looks for one every two seconds while it is shown.
/// </summary>
public class SmartcardSetup : Form
{
    private static ILogger log = Log.ForContext<SmartcardSetup>();

    private readonly AppContext _appContext;
    private readonly UserDataStore _userDataStore;
    private readonly List<string> _usedCNs;
    private bool _reading;
    private bool _cardReady;
    private string _checkedCommonName;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Timer cardPollTimer;
    private Label lblTitle;
    private Label lblInfo;
    private Label lblTitleCommonName;
    private Label lblCommonName;
    private Label lblPin;
    private TextBox txtBxPin;
    private Label lblPinRepeat;
    private TextBox txtBxPinRepeat;
    private Label lblError;

    public event EventHandler<bool> OnFormValidChanged;

    public bool IsFormValid { get; private set; }
    public string CommonName { get; private set; }
    public string Pin => txtBxPin.Text;
    public bool UsesDefaultPin { get; private set; }

    public SmartcardSetup(AppContext appContext, UserDataStore userDataStore, List<string> usedCNs)
    {
        _appContext = appContext;
        _userDataStore = userDataStore;
        // A null list counts as empty, so no common name is taken.
        _usedCNs = usedCNs ?? new List<string>();
        InitializeComponent();
        lblTitle.Text = Language.infoSmartcardBlx;
        lblTitle.ForeColor = _appContext.GetPrimaryColor();
        lblTitleCommonName.Text = _appContext.GetCertificateText();
        lblPinRepeat.Text = Language.RepeatPin;
        // The PIN boxes exist only after InitializeComponent; each loses its border for a
        // one-pixel black line docked at its bottom.
        foreach (var textBox in Controls.OfType<TextBox>())
        {
            textBox.BorderStyle = BorderStyle.None;
            textBox.Controls.Add(new Panel { Height = 1, BackColor = Color.Black, Dock = DockStyle.Bottom });
        }
        // Starts in the no-card state, which also enables the poll timer; a tick while the page is
        // hidden only stops it again.
        ShowCard(null);

        // The card is read each time the wizard shows this page, so a card inserted or changed
        // meanwhile is seen.
        VisibleChanged += (s, e) =>
        {
            if (Visible && Parent != null)
            {
                ReadCard();
            }
        };
    }

    private async void ReadCard()
    {
        // A timer tick or a VisibleChanged during a read is dropped rather than starting a second
        // read.
        if (_reading)
        {
            return;
        }
        _reading = true;
        lblInfo.Text = Language.lblValidateSmartCard;
        string commonName = null;
        try
        {
            // A failed read leaves commonName null, so it shows as no card.
            commonName = await Task.Run(() =>
            {
                string cn = CertificateHelper.GetCertificateSubject(false);
                // The PIV tool's check of the default PIN runs once per card; only next-generation
                // cards come with one.
                if (cn != null && cn != _checkedCommonName)
                {
                    // Set on the worker thread and read by ShowCard after the await; reinserting
                    // the same card keeps the earlier answer.
                    UsesDefaultPin = GlobalContext.UsesNextGenSc() && new YubicoManager().CheckDefaultPin();
                    _checkedCommonName = cn;
                }
                return cn;
            });
        }
        catch (Exception e)
        {
            log.Error("Reading the smartcard failed: " + e.Message);
        }
        _reading = false;
        // The page may have been disposed while the card was read.
        if (!IsDisposed)
        {
            ShowCard(commonName);
        }
    }

    private void ShowCard(string commonName)
    {
        CommonName = commonName;
        // Only the card's name is trimmed, and case is ignored, so "cn1 " counts as taken when the
        // list holds "CN1".
        bool used = commonName != null && _usedCNs.Contains(commonName.Trim(), StringComparer.OrdinalIgnoreCase);
        _cardReady = commonName != null && !used;

        lblCommonName.Text = commonName ?? "-";
        lblInfo.ForeColor = used ? Color.Red : SystemColors.ControlText;
        lblInfo.Text = commonName == null ? Language.pleaseInsertSc
            : used ? Language.lblErrSmartcardExists
            : UsesDefaultPin ? Language.infoNewSmartcardBlxWithDefaultPin : Language.infoNewSmartcardBlx;
        lblPin.Text = UsesDefaultPin ? Language.InitPin : Language.EnterPin;
        lblPin.Visible = txtBxPin.Visible = _cardReady;
        lblPinRepeat.Visible = txtBxPinRepeat.Visible = _cardReady && UsesDefaultPin;

        // Without a card, look again until one is inserted.
        cardPollTimer.Enabled = commonName == null;
        ValidateForm();
    }

    private void ValidateForm()
    {
        string pin = txtBxPin.Text;
        // Next-generation cards follow the validator's length rule, older ones need exactly 4
        // digits; both boxes cap input at 8.
        bool lengthOk = GlobalContext.UsesNextGenSc() ? SCardPINValidator.NewPinHasCorrectLength(pin) : pin.Length == 4;
        bool repeatOk = !UsesDefaultPin || SCardPINValidator.NewPinsAreEqual(pin, txtBxPinRepeat.Text);
        IsFormValid = _cardReady && lengthOk && repeatOk;

        string error = string.Empty;
        // An empty box shows no message, though the form stays invalid.
        if (_cardReady && pin != string.Empty && !lengthOk)
        {
            error = GlobalContext.UsesNextGenSc() ? Language.lblErrPinIsTooShort : Language.lblErrPinIsTooShortOldSc;
        }
        else if (_cardReady && txtBxPinRepeat.Text != string.Empty && !repeatOk)
        {
            error = Language.lblErrNewPinsNotEqual;
        }
        lblError.Text = error;
        lblError.Visible = error != string.Empty;

        // Only the page the wizard shows decides its Next button.
        if (Parent != null)
        {
            OnFormValidChanged?.Invoke(this, IsFormValid);
        }
    }

    private void txtBxPin_TextChanged(object sender, EventArgs e)
    {
        ValidateForm();
    }

    private void txtBxPin_KeyPress(object sender, KeyPressEventArgs e)
    {
        // Digits and control keys such as Backspace only.
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
        {
            e.Handled = true;
        }
    }

    private void cardPollTimer_Tick(object sender, EventArgs e)
    {
        // Polling stops once the page is hidden or detached; showing it again reads the card and
        // re-enables polling if there is none.
        if (!Visible || Parent == null)
        {
            cardPollTimer.Enabled = false;
            return;
        }
        ReadCard();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        cardPollTimer = new System.Windows.Forms.Timer(components);
        lblTitle = new Label();
        lblInfo = new Label();
        lblTitleCommonName = new Label();
        lblCommonName = new Label();
        lblPin = new Label();
        txtBxPin = new TextBox();
        lblPinRepeat = new Label();
        txtBxPinRepeat = new TextBox();
        lblError = new Label();
        SuspendLayout();

        cardPollTimer.Interval = 2000;
        cardPollTimer.Tick += cardPollTimer_Tick;

        lblTitle.AutoSize = true;
        lblTitle.Font = new Font("Arial", 11.25F, FontStyle.Bold);
        lblTitle.Location = new Point(15, 15);
        lblTitle.Name = "lblTitle";

        lblInfo.Font = new Font("Arial", 10.2F);
        lblInfo.Location = new Point(15, 42);
        lblInfo.Size = new Size(580, 46);
        lblInfo.Name = "lblInfo";

        lblTitleCommonName.AutoSize = true;
        lblTitleCommonName.Font = new Font("Arial", 10.2F, FontStyle.Bold);
        lblTitleCommonName.Location = new Point(15, 90);
        lblTitleCommonName.Name = "lblTitleCommonName";

        lblCommonName.AutoSize = true;
        lblCommonName.Font = new Font("Arial", 10.2F);
        lblCommonName.Location = new Point(180, 90);
        lblCommonName.Name = "lblCommonName";

        lblPin.AutoSize = true;
        lblPin.Font = new Font("Arial", 10.2F, FontStyle.Bold);
        lblPin.Location = new Point(15, 125);
        lblPin.Name = "lblPin";

        txtBxPin.Font = new Font("Microsoft Sans Serif", 10.2F);
        txtBxPin.Location = new Point(180, 123);
        txtBxPin.MaxLength = 8;
        txtBxPin.Name = "txtBxPin";
        txtBxPin.PasswordChar = '*';
        txtBxPin.Size = new Size(146, 23);
        txtBxPin.TabIndex = 1;
        txtBxPin.TextChanged += txtBxPin_TextChanged;
        txtBxPin.KeyPress += txtBxPin_KeyPress;

        lblPinRepeat.AutoSize = true;
        lblPinRepeat.Font = new Font("Arial", 10.2F, FontStyle.Bold);
        lblPinRepeat.Location = new Point(15, 160);
        lblPinRepeat.Name = "lblPinRepeat";

        txtBxPinRepeat.Font = new Font("Microsoft Sans Serif", 10.2F);
        txtBxPinRepeat.Location = new Point(180, 158);
        txtBxPinRepeat.MaxLength = 8;
        txtBxPinRepeat.Name = "txtBxPinRepeat";
        txtBxPinRepeat.PasswordChar = '*';
        txtBxPinRepeat.Size = new Size(146, 23);
        txtBxPinRepeat.TabIndex = 2;
        txtBxPinRepeat.TextChanged += txtBxPin_TextChanged;
        txtBxPinRepeat.KeyPress += txtBxPin_KeyPress;

        lblError.AutoSize = true;
        lblError.Font = new Font("Arial", 9F);
        lblError.ForeColor = Color.Red;
        lblError.Location = new Point(15, 195);
        lblError.Name = "lblError";
        lblError.Visible = false;

        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = SystemColors.Window;
        ClientSize = new Size(622, 274);
        Controls.Add(lblError);
        Controls.Add(txtBxPinRepeat);
        Controls.Add(lblPinRepeat);
        Controls.Add(txtBxPin);
        Controls.Add(lblPin);
        Controls.Add(lblCommonName);
        Controls.Add(lblTitleCommonName);
        Controls.Add(lblInfo);
        Controls.Add(lblTitle);
        FormBorderStyle = FormBorderStyle.None;
        Name = "SmartcardSetup";
        Text = "SmartcardSetup";
        ResumeLayout(false);
        PerformLayout();
    }
}
