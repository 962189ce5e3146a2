using Language = JALVIVIK.VPN.Client.UserInterface.Resources.Languages.ProfileWizardViewLanguageRsrc;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SoftwareCertViews
{
  /// <summary>
  /// Waiting page shown while the wizard requests the certificate on a worker.
  /// </summary>
  public class SwCertRequest : Form
  {
    private AppContext _appContext;

    private System.ComponentModel.IContainer? components = null;
    private Label labelTitle;
    private Label lblInfoRequest;
    private ProgressBar progressBar;

    public SwCertRequest( AppContext appContext )
    {
      _appContext = appContext;
      InitializeComponent();
      labelTitle.Text = Language.infoSwCertVerify;
      lblInfoRequest.Text = Language.infoRequestSwCaInfo;
      // The progress colour follows the client's primary colour.
      progressBar.ForeColor = _appContext.GetPrimaryColor();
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
    /// A marquee bar moves without a value, as the request reports no progress to show.
    /// </summary>
    private void InitializeComponent()
    {
      labelTitle = new Label();
      lblInfoRequest = new Label();
      progressBar = new ProgressBar();
      SuspendLayout();

      labelTitle.AutoSize = true;
      labelTitle.Font = new Font( "Arial", 10.8f, FontStyle.Bold );
      labelTitle.Location = new Point( 15, 15 );
      labelTitle.Name = "labelTitle";

      lblInfoRequest.Font = new Font( "Arial", 10.2f );
      lblInfoRequest.Location = new Point( 15, 42 );
      lblInfoRequest.Size = new Size( 580, 54 );
      lblInfoRequest.Name = "lblInfoRequest";

      progressBar.Location = new Point( 15, 100 );
      progressBar.MarqueeAnimationSpeed = 30;
      progressBar.Name = "progressBar";
      progressBar.Size = new Size( 580, 12 );
      progressBar.Style = ProgressBarStyle.Marquee;

      AutoScaleDimensions = new SizeF( 7f, 15f );
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = SystemColors.Window;
      ClientSize = new Size( 622, 274 );
      Controls.Add( progressBar );
      Controls.Add( lblInfoRequest );
      Controls.Add( labelTitle );
      FormBorderStyle = FormBorderStyle.None;
      Name = "SwCertRequest";
      Text = "SwCertRequest";
      ResumeLayout( false );
      PerformLayout();
    }
  }
}
