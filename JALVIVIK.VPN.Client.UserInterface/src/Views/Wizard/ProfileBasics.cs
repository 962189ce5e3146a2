/*
 * Builds the first wizard page, where the user names a profile and, outside the ULINK edition,
 * picks software certificate or smartcard authentication. The constructor builds the controls,
 * fills in the profile name, hides the authentication choice for ULINK, loads localized texts and
 * gives the text boxes an underline border. Each change to the name or to either radio button
 * reruns ValidateForm, which stores IsFormValid and raises OnFormValidChanged. Enter in the name
 * box raises OnEnterPressed only while the form is valid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JALVIVIK.VPN.Client.UserInterface.Models;
using Languages = JALVIVIK.VPN.Client.UserInterface.Resources.Languages;

namespace JALVIVIK.VPN.Client.UserInterface.Views.Wizard;

public class ProfileBasics : Form
{
    private VPNClientParameters _vpnCLientParameters;

    /// <summary>
    /// The argument passed is always true; the event fires only from the name box's KeyDown
    /// handler.
    /// </summary>
    public event EventHandler<bool> OnEnterPressed;
    /// <summary>
    /// Raised on every validation run, even when the value did not change, so subscribers can
    /// receive the same value several times in a row.
    /// </summary>
    public event EventHandler<bool> OnFormValidChanged;

    /// <summary>
    /// Only ValidateForm writes this, so it stays false until the first validation runs.
    /// </summary>
    public bool IsFormValid { get; private set; }
    /// <summary>
    /// Updated only by the text handler, so it reflects the last TextChanged event rather than a
    /// fresh read of the box.
    /// </summary>
    private bool _textEntered;
    private bool _itemSelected;
    private AppContext _appContext;

    private IContainer components;
    private TextBox txtBxName;
    private Label lblInfoSwCert;
    private Label lblSwCert;
    private RadioButton softwareCertRadioButton;
    private RadioButton smartcardRadioButton;
    private Label lblName;
    private FlowLayoutPanel flowLayoutPanel1;
    private Panel pnlRadioButton;
    private Label lblNameInfo;

    /// <summary>
    /// This returns the smartcard button whenever the software certificate is unchecked, even if
    /// the smartcard is unchecked too.
    /// </summary>
    public RadioButton SelectedRadioButton => softwareCertRadioButton.Checked ? softwareCertRadioButton : SmartcardRadioButton;
    public RadioButton SmartcardRadioButton => smartcardRadioButton;
    public RadioButton SoftwareCertRadioButton => softwareCertRadioButton;
    public TextBox ProfileNameTextBox => txtBxName;

    public ProfileBasics(AppContext appContext, string profileName)
    {
        _appContext = appContext;

        InitializeComponent();
        // If this changes the text, TextChanged sets _textEntered, so a prefilled name already
        // counts as entered when the form is shown.
        txtBxName.SafeInvoke(x => x.Text = profileName);

        // The radio panel is hidden but the software certificate stays checked, so the form can
        // still become valid.
        if (appContext.ClientType == ClientType.ULINK)
        {
            pnlRadioButton.SafeInvoke(panel => panel.Visible = false);
            lblSwCert.SafeInvoke(lbl => lbl.Visible = false);
            lblInfoSwCert.SafeInvoke(lbl => lbl.Visible = false);
        }

        PrepareLanguage();
        SetBottomBorderForAllTextBoxes();
        SetBottomBorderForAllComboBoxes();

        // Subscribers can only attach after construction, so the initial validity is raised again
        // once the form is shown.
        this.Shown += ProfileBasics_Shown;
    }

    private void ProfileBasics_Shown(object sender, EventArgs e)
    {
        ValidateForm();
    }

    /// <summary>
    /// Only text boxes placed directly in flowLayoutPanel1 get the underline; here that is the name
    /// box.
    /// </summary>
    private void SetBottomBorderForAllTextBoxes()
    {
        foreach (var textBox in flowLayoutPanel1.Controls.OfType<TextBox>())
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
    /// Gives the same underline as for text boxes, but the combo box keeps its own border style.
    /// </summary>
    private static void SetBottomBorderComboBox(ComboBox comboBox)
    {
        var bottomBorderPanel = new Panel
        {
            Height = 1,
            BackColor = Color.Black,
            Dock = DockStyle.Bottom
        };

        comboBox.Controls.Add(bottomBorderPanel);
    }

    /// <summary>
    /// Removing the native border and docking a 1-pixel black panel to the bottom leaves only an
    /// underline.
    /// </summary>
    private static void SetBottomBorder(TextBox textBox)
    {
        textBox.BorderStyle = BorderStyle.None;

        var bottomBorderPanel = new Panel
        {
            Height = 1,
            BackColor = Color.Black,
            Dock = DockStyle.Bottom
        };

        textBox.Controls.Add(bottomBorderPanel);
    }
    private void PrepareLanguage()
    {
        lblName.Text = Languages.ProfileWizardViewLanguageRsrc.lblName;
        lblNameInfo.Text = Languages.ProfileWizardViewLanguageRsrc.lblNameInfo;
        lblSwCert.Text = Languages.ProfileWizardViewLanguageRsrc.headerBasic;
        // This runs after the constructor hid the label for ULINK, so it is shown again in every
        // edition, with the ULINK text in that case.
        lblInfoSwCert.Visible = true;

        if (_appContext.ClientType == ClientType.ULINK)
            lblInfoSwCert.Text = Languages.ProfileWizardViewLanguageRsrc.infoBasicUlink;
        else
            lblInfoSwCert.Text = Languages.ProfileWizardViewLanguageRsrc.infoBasicBlx;

        // This label comes from the app context, not from the resource class like the other texts.
        softwareCertRadioButton.Text = _appContext.GetSoftwareCertificateText();
    }
    private void txtBxName_TextChanged(object sender, EventArgs e)
    {
        // Any non-empty text counts, including whitespace. MaxLength caps the name at 16
        // characters.
        _textEntered = txtBxName.Text != string.Empty;

        ValidateForm();
    }

    private void softwareCertRadioButton_CheckedChanged(object sender, EventArgs e)
    {
        ValidateForm();
    }

    private void smartcardRadioButton_CheckedChanged(object sender, EventArgs e)
    {
        ValidateForm();
    }

    private void ValidateForm()
    {
        // A choice is missing only if neither radio button is checked, because SelectedRadioButton
        // falls back to the smartcard button. The software certificate button starts checked, so
        // with the choice hidden only the name decides validity.
        IsFormValid = SelectedRadioButton.Checked && _textEntered;

        OnFormValidChanged?.Invoke(this, IsFormValid);
    }

    /// <summary>
    /// While the form is invalid, Enter is neither handled nor suppressed, and nothing advances.
    /// </summary>
    private void ProfileTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter && this.IsFormValid)
        {
            e.Handled = true;
            // SuppressKeyPress keeps Enter from reaching the text box as a key press once it has
            // been used to advance.
            e.SuppressKeyPress = true;

            OnEnterPressed?.Invoke(this, true);
        }
    }

    /// <summary>
    /// The designer container is released first, then the base form disposes the child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// flowLayoutPanel1 stacks the name label, hint, name box, authentication header,
    /// authentication hint and radio panel top-down, so hidden controls take no space.
    /// PrepareLanguage replaces the texts set here, and the software certificate button starts
    /// checked. Layout is suspended until every property is set.
    /// </summary>
    private void InitializeComponent()
    {
        txtBxName = new TextBox();
        lblInfoSwCert = new Label();
        lblSwCert = new Label();
        softwareCertRadioButton = new RadioButton();
        smartcardRadioButton = new RadioButton();
        lblName = new Label();
        flowLayoutPanel1 = new FlowLayoutPanel();
        lblNameInfo = new Label();
        pnlRadioButton = new Panel();
        flowLayoutPanel1.SuspendLayout();
        pnlRadioButton.SuspendLayout();
        SuspendLayout();
        // 
        // txtBxName
        // 
        txtBxName.Font = new Font("Microsoft Sans Serif", 10.2F);
        txtBxName.Location = new Point(0, 60);
        txtBxName.Margin = new Padding(0, 5, 0, 10);
        txtBxName.MaxLength = 16;
        txtBxName.Name = "txtBxName";
        txtBxName.Size = new Size(281, 23);
        txtBxName.TabIndex = 1;
        txtBxName.TextChanged += txtBxName_TextChanged;
        txtBxName.KeyDown += ProfileTextBox_KeyDown;
        // 
        // lblInfoSwCert
        // 
        lblInfoSwCert.Font = new Font("Arial", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblInfoSwCert.Location = new Point(0, 131);
        lblInfoSwCert.Margin = new Padding(0, 0, 0, 5);
        lblInfoSwCert.Name = "lblInfoSwCert";
        lblInfoSwCert.Size = new Size(572, 35);
        lblInfoSwCert.TabIndex = 11;
        lblInfoSwCert.Text = "Der Big-LinX Client unterstützt zur Authentifizierung Smartcard und Software Zertifikat. Wählen sie eine Methode zum Authentifizieren.\r\n";
        // 
        // lblSwCert
        // 
        lblSwCert.AutoSize = true;
        lblSwCert.Font = new Font("Arial", 11.25F, FontStyle.Bold);
        lblSwCert.Location = new Point(0, 108);
        lblSwCert.Margin = new Padding(0, 15, 0, 5);
        lblSwCert.Name = "lblSwCert";
        lblSwCert.Size = new Size(200, 18);
        lblSwCert.TabIndex = 12;
        lblSwCert.Text = "Authentifizierungsmethode";
        // 
        // softwareCertRadioButton
        // 
        softwareCertRadioButton.AutoSize = true;
        softwareCertRadioButton.Checked = true;
        softwareCertRadioButton.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
        softwareCertRadioButton.Location = new Point(3, 3);
        softwareCertRadioButton.Name = "softwareCertRadioButton";
        softwareCertRadioButton.Size = new Size(124, 20);
        softwareCertRadioButton.TabIndex = 14;
        softwareCertRadioButton.TabStop = true;
        softwareCertRadioButton.Text = "Softwarezertifikat";
        softwareCertRadioButton.UseVisualStyleBackColor = true;
        softwareCertRadioButton.CheckedChanged += softwareCertRadioButton_CheckedChanged;
        // 
        // smartcardRadioButton
        // 
        smartcardRadioButton.AutoSize = true;
        smartcardRadioButton.Font = new Font("Arial", 9.75F);
        smartcardRadioButton.Location = new Point(165, 3);
        smartcardRadioButton.Name = "smartcardRadioButton";
        smartcardRadioButton.Size = new Size(85, 20);
        smartcardRadioButton.TabIndex = 15;
        smartcardRadioButton.Text = "Smartcard";
        smartcardRadioButton.UseVisualStyleBackColor = true;
        smartcardRadioButton.CheckedChanged += smartcardRadioButton_CheckedChanged;
        // 
        // lblName
        // 
        lblName.AutoSize = true;
        lblName.Font = new Font("Arial", 11.25F, FontStyle.Bold);
        lblName.Location = new Point(0, 5);
        lblName.Margin = new Padding(0, 5, 0, 10);
        lblName.Name = "lblName";
        lblName.Size = new Size(128, 18);
        lblName.TabIndex = 0;
        lblName.Text = "Name des Profils";
        // 
        // flowLayoutPanel1
        // 
        flowLayoutPanel1.AutoSize = true;
        flowLayoutPanel1.Controls.Add(lblName);
        flowLayoutPanel1.Controls.Add(lblNameInfo);
        flowLayoutPanel1.Controls.Add(txtBxName);
        flowLayoutPanel1.Controls.Add(lblSwCert);
        flowLayoutPanel1.Controls.Add(lblInfoSwCert);
        flowLayoutPanel1.Controls.Add(pnlRadioButton);
        flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
        flowLayoutPanel1.Location = new Point(15, 10);
        flowLayoutPanel1.Margin = new Padding(0);
        flowLayoutPanel1.Name = "flowLayoutPanel1";
        flowLayoutPanel1.Size = new Size(572, 229);
        flowLayoutPanel1.TabIndex = 16;
        // 
        // lblNameInfo
        // 
        lblNameInfo.Font = new Font("Arial", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblNameInfo.Location = new Point(0, 33);
        lblNameInfo.Margin = new Padding(0);
        lblNameInfo.Name = "lblNameInfo";
        lblNameInfo.Size = new Size(528, 22);
        lblNameInfo.TabIndex = 13;
        lblNameInfo.Text = "Der Name des Profils dient zur Identifizierung der Zertifikat";
        // 
        // pnlRadioButton
        // 
        pnlRadioButton.Controls.Add(softwareCertRadioButton);
        pnlRadioButton.Controls.Add(smartcardRadioButton);
        pnlRadioButton.Location = new Point(0, 171);
        pnlRadioButton.Margin = new Padding(0, 0, 0, 5);
        pnlRadioButton.Name = "pnlRadioButton";
        pnlRadioButton.Size = new Size(256, 24);
        pnlRadioButton.TabIndex = 0;
        // 
        // ProfileBasics
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = SystemColors.Window;
        ClientSize = new Size(622, 274);
        Controls.Add(flowLayoutPanel1);
        FormBorderStyle = FormBorderStyle.None;
        Margin = new Padding(3, 2, 3, 2);
        Name = "ProfileBasics";
        Text = "ProfileBasics";
        flowLayoutPanel1.ResumeLayout(false);
        flowLayoutPanel1.PerformLayout();
        pnlRadioButton.ResumeLayout(false);
        pnlRadioButton.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
