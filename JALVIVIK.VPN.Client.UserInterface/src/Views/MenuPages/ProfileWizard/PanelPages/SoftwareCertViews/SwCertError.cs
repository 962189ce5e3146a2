using Language = JALVIVIK.VPN.Client.UserInterface.Resources.Languages.ProfileWizardViewLanguageRsrc;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SoftwareCertViews
{
  /// <summary>
  /// Page shown when the certificate request failed; the wizard's Back returns to the setup page.
  /// </summary>
  public class SwCertError : Form
  {
    private AppContext _appContext;

    private System.ComponentModel.IContainer? components = null;
    private Label labelTitle;
    private Label lblErrorText;
    private Label lblErrorExamples;
    private Label lblProceed;

    public SwCertError( AppContext appContext )
    {
      _appContext = appContext;
      InitializeComponent();
      labelTitle.Text = Language.lblErrorHeader;
      // The ULINK client type gets its own error text; every other client type gets the Blx one.
      lblErrorText.Text = _appContext.ClientType == ClientType.ULINK ? Language.lblErrorRichTextUlink : Language.lblErrorRichTextBlx;
      lblErrorExamples.Text = Language.lblErrorExamples;
      lblProceed.Text = Language.infoErrorSwCaProceedClick;
    }

    protected override void Dispose( bool disposing )
    {
      if ( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Borderless and sized 622x274 like the other software-certificate pages.
    /// </summary>
    private void InitializeComponent()
    {
      labelTitle = new Label();
      lblErrorText = new Label();
      lblErrorExamples = new Label();
      lblProceed = new Label();
      SuspendLayout();

      labelTitle.AutoSize = true;
      labelTitle.Font = new Font( "Arial", 10.8f, FontStyle.Bold );
      labelTitle.ForeColor = Color.Red;
      labelTitle.Location = new Point( 15, 15 );
      labelTitle.Name = "labelTitle";

      lblErrorText.Font = new Font( "Arial", 10.2f );
      lblErrorText.Location = new Point( 15, 42 );
      lblErrorText.Size = new Size( 580, 54 );
      lblErrorText.Name = "lblErrorText";

      lblErrorExamples.Font = new Font( "Arial", 10.2f );
      lblErrorExamples.Location = new Point( 15, 100 );
      lblErrorExamples.Size = new Size( 580, 54 );
      lblErrorExamples.Name = "lblErrorExamples";

      lblProceed.Font = new Font( "Arial", 10.2f );
      lblProceed.Location = new Point( 15, 160 );
      lblProceed.Size = new Size( 580, 54 );
      lblProceed.Name = "lblProceed";

      AutoScaleDimensions = new SizeF( 7f, 15f );
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = SystemColors.Window;
      ClientSize = new Size( 622, 274 );
      Controls.Add( lblProceed );
      Controls.Add( lblErrorExamples );
      Controls.Add( lblErrorText );
      Controls.Add( labelTitle );
      FormBorderStyle = FormBorderStyle.None;
      Name = "SwCertError";
      Text = "SwCertError";
      ResumeLayout( false );
      PerformLayout();
    }
  }
}
