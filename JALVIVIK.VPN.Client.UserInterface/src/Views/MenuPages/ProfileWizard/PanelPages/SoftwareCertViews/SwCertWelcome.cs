/*
 * Borderless page that shows only a title and an info text. The constructor stores the app
 * context, builds the two labels and then replaces their texts with localized strings chosen by
 * client type. It has no input; the info label's click handler does nothing.
 */
using Serilog;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SoftwareCertViews
{
  /// <summary>
  /// Borderless wizard page. Its title and body text are chosen by client type when the page is
  /// constructed.
  /// </summary>
  public class SwCertWelcome : Form
  {
    private ILogger log = Log.ForContext<SwCertWelcome>();
    /// <summary>
    /// Read only by PrepareLanguage, which runs once from the constructor, so a later change to
    /// ClientType does not update the page.
    /// </summary>
    private AppContext _appContext;

    private System.ComponentModel.IContainer? components = null;
    private Label labelTitle;
    private Label lblInfoSwCertWelcome;

    public SwCertWelcome( AppContext appContext )
    {
      _appContext = appContext;
      InitializeComponent();
      PrepareLanguage();
    }

    /// <summary>
    /// Runs after InitializeComponent, so these texts replace the designer defaults. Every client
    /// type other than ULINK gets the Blx strings.
    /// </summary>
    private void PrepareLanguage()
    {
      if ( _appContext.ClientType == ClientType.ULINK )
      {
        labelTitle.Text = Resources.Languages.ProfileWizardViewLanguageRsrc.infoWelcomeLabelUlink;
        lblInfoSwCertWelcome.Text = Resources.Languages.ProfileWizardViewLanguageRsrc.infoWelcomeSwCaUlink;
      }
      else
      {
        labelTitle.Text = Resources.Languages.ProfileWizardViewLanguageRsrc.infoWelcomeLabelBlx;
        lblInfoSwCertWelcome.Text = Resources.Languages.ProfileWizardViewLanguageRsrc.infoWelcomeSwCaBlx;
      }
    }

    private void lblInfoSwCertWelcome_Click( object sender, EventArgs e )
    {
    }

    /// <summary>
    /// components is never assigned in this class, so only base.Dispose does any work here.
    /// </summary>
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
      lblInfoSwCertWelcome = new Label();
      SuspendLayout();

      labelTitle.AutoSize = true;
      labelTitle.Font = new Font( "Arial", 10.8f, FontStyle.Bold );
      labelTitle.Location = new Point( 15, 15 );
      labelTitle.Name = "labelTitle";
      labelTitle.Size = new Size( 214, 18 );
      labelTitle.TabIndex = 0;
      labelTitle.Text = "Big-LinX Software Certificate";

      lblInfoSwCertWelcome.Font = new Font( "Arial", 10.2f, FontStyle.Regular, GraphicsUnit.Point, 0 );
      lblInfoSwCertWelcome.Location = new Point( 15, 42 );
      lblInfoSwCertWelcome.MaximumSize = new Size( 580, 0 );
      lblInfoSwCertWelcome.Name = "lblInfoSwCertWelcome";
      lblInfoSwCertWelcome.Size = new Size( 565, 54 );
      lblInfoSwCertWelcome.TabIndex = 4;
      lblInfoSwCertWelcome.Text = "This procedure downloads a certificate to assign the Big-LinX Client software to the user account which you will use for log into your Big-LinX Web Portal.";
      lblInfoSwCertWelcome.Click += new EventHandler( lblInfoSwCertWelcome_Click );

      AutoScaleDimensions = new SizeF( 7f, 15f );
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = SystemColors.Window;
      ClientSize = new Size( 622, 274 );
      Controls.Add( lblInfoSwCertWelcome );
      Controls.Add( labelTitle );
      FormBorderStyle = FormBorderStyle.None;
      Name = "SwCertWelcome";
      Text = "SwCertWelcome";
      ResumeLayout( false );
      PerformLayout();
    }
  }
}
