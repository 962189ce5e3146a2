using Language = JALVIVIK.VPN.Client.UserInterface.Resources.Languages.ProfileWizardViewLanguageRsrc;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SoftwareCertViews
{
  /// <summary>
  /// Last page of the software-certificate path; the wizard's Close ends it.
  /// </summary>
  public class SwCertSuccess : Form
  {
    private AppContext _appContext;

    private System.ComponentModel.IContainer? components = null;
    private Label labelTitle;
    private Label lblInfoSuccess;
    private Label lblProceed;

    /// <summary>
    /// The texts are set once here, so they follow the language current when the page is created.
    /// </summary>
    public SwCertSuccess( AppContext appContext )
    {
      _appContext = appContext;
      InitializeComponent();
      labelTitle.Text = Language.infoSuccessHeader;
      labelTitle.ForeColor = _appContext.GetPrimaryColor();
      // Only the ULINK client type gets its own text; every other type shows the Blx one.
      lblInfoSuccess.Text = _appContext.ClientType == ClientType.ULINK ? Language.infoSuccessUlink : Language.infoSuccessBlx;
      lblProceed.Text = Language.infoSuccessProceed;
    }

    protected override void Dispose( bool disposing )
    {
      if ( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      labelTitle = new Label();
      lblInfoSuccess = new Label();
      lblProceed = new Label();
      SuspendLayout();

      labelTitle.AutoSize = true;
      labelTitle.Font = new Font( "Arial", 10.8f, FontStyle.Bold );
      labelTitle.Location = new Point( 15, 15 );
      labelTitle.Name = "labelTitle";

      lblInfoSuccess.Font = new Font( "Arial", 10.2f );
      lblInfoSuccess.Location = new Point( 15, 42 );
      lblInfoSuccess.Size = new Size( 580, 54 );
      lblInfoSuccess.Name = "lblInfoSuccess";

      lblProceed.Font = new Font( "Arial", 10.2f );
      lblProceed.Location = new Point( 15, 100 );
      lblProceed.Size = new Size( 580, 54 );
      lblProceed.Name = "lblProceed";

      AutoScaleDimensions = new SizeF( 7f, 15f );
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = SystemColors.Window;
      ClientSize = new Size( 622, 274 );
      Controls.Add( lblProceed );
      Controls.Add( lblInfoSuccess );
      Controls.Add( labelTitle );
      FormBorderStyle = FormBorderStyle.None;
      Name = "SwCertSuccess";
      Text = "SwCertSuccess";
      ResumeLayout( false );
      PerformLayout();
    }
  }
}
