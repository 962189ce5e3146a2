using Language = JALVIVIK.VPN.Client.UserInterface.Resources.Languages.ProfileWizardViewLanguageRsrc;

namespace JALVIVIK.VPN.Client.UserInterface.Views.Wizard.Details;

/// <summary>
/// Last page of the smartcard path; the wizard's Close ends it.
/// </summary>
public class SmartcardSuccess : Form
{
    private System.ComponentModel.IContainer components;
    private Label lblTitle;
    private Label lblInfoSuccess;
    private Label lblProceed;

    /// <summary>
    /// The labels stay empty until the first VisibleChanged. Unlike SwCertSuccess, no primary
    /// colour is applied to the title.
    /// </summary>
    public SmartcardSuccess()
    {
        InitializeComponent();
        // The texts follow the language at the time the page is shown, as the wizard creates it
        // up front.
        VisibleChanged += (s, e) =>
        {
            lblTitle.Text = Language.infoSuccessHeader;
            lblInfoSuccess.Text = Language.infoSuccessSmartcard;
            lblProceed.Text = Language.infoSuccessProceed;
        };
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
        lblTitle = new Label();
        lblInfoSuccess = new Label();
        lblProceed = new Label();
        SuspendLayout();

        lblTitle.AutoSize = true;
        lblTitle.Font = new Font("Arial", 11.25F, FontStyle.Bold);
        lblTitle.Location = new Point(15, 15);
        lblTitle.Name = "lblTitle";

        lblInfoSuccess.Font = new Font("Arial", 10.2F);
        lblInfoSuccess.Location = new Point(15, 42);
        lblInfoSuccess.Size = new Size(580, 54);
        lblInfoSuccess.Name = "lblInfoSuccess";

        lblProceed.Font = new Font("Arial", 10.2F);
        lblProceed.Location = new Point(15, 100);
        lblProceed.Size = new Size(580, 54);
        lblProceed.Name = "lblProceed";

        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = SystemColors.Window;
        ClientSize = new Size(622, 274);
        Controls.Add(lblProceed);
        Controls.Add(lblInfoSuccess);
        Controls.Add(lblTitle);
        FormBorderStyle = FormBorderStyle.None;
        Name = "SmartcardSuccess";
        Text = "SmartcardSuccess";
        ResumeLayout(false);
        PerformLayout();
    }
}
