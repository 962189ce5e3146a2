using System;
using System.Collections.Generic;
using System.Linq;
using Language = JALVIVIK.VPN.Client.UserInterface.Resources.Languages.ProfileWizardViewLanguageRsrc;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SoftwareCertViews
{
  /// <summary>
  /// Wizard page for the common name of the software certificate to request. The name is valid
  /// when it is not blank and no profile uses it yet; Enter asks the wizard to go on, which shows
  /// the validation text when the name is not valid.
  /// </summary>
  public class SwCertSetup : Form
  {
    private readonly List<string> _usedCNs;
    private AppContext _appContext;

    private System.ComponentModel.IContainer? components = null;
    private Label labelTitle;
    private Label lblInfoSetup;
    private Label lblCommonName;
    private TextBox txtBxCommonName;
    private Label lblValid;
    private Label lblProceed;

    public event EventHandler<bool> OnFormValidChanged;
    public event EventHandler<bool> OnEnterPressed;

    public bool IsFormValid { get; private set; }
    public TextBox SoftwareCertTextBox => txtBxCommonName;
    public Label ValidLabel => lblValid;

    public SwCertSetup( List<string> usedCNs, AppContext appContext )
    {
      // A null list means no common name is taken yet.
      _usedCNs = usedCNs ?? new List<string>();
      _appContext = appContext;
      InitializeComponent();
      PrepareLanguage();
      SetBottomBorder( txtBxCommonName );

      // The wizard disables Next when it shows this page; the validity of a name typed earlier is
      // reported again once that has happened, unless the page has been left meanwhile.
      VisibleChanged += ( s, e ) =>
      {
        // BeginInvoke needs a window handle, so a page shown before its handle exists is not
        // revalidated here.
        if ( Visible && IsHandleCreated )
        {
          BeginInvoke( new Action( () =>
          {
            if ( Parent != null )
            {
              ValidateForm();
            }
          } ) );
        }
      };
    }

    private void PrepareLanguage()
    {
      labelTitle.Text = Language.infoSwCertAuth;
      lblInfoSetup.Text = _appContext.ClientType == ClientType.ULINK ? Language.infoSetupSwCaUlink : Language.infoSetupSwCa;
      lblCommonName.Text = Language.lblValidSoftwareCa;
      lblProceed.Text = Language.infoSetupSwCaProceed;
    }

    private static void SetBottomBorder( TextBox textBox )
    {
      textBox.BorderStyle = BorderStyle.None;
      // The docked one-pixel panel draws a bottom line in place of the removed border.
      textBox.Controls.Add( new Panel { Height = 1, BackColor = Color.Black, Dock = DockStyle.Bottom } );
    }

    private void ValidateForm()
    {
      string commonName = txtBxCommonName.Text.Trim();
      // Compared after trimming and ignoring case, so " Vpn01 " counts as used when "vpn01" is in
      // the list.
      bool used = _usedCNs.Contains( commonName, StringComparer.OrdinalIgnoreCase );
      // A blank name is invalid but shows no message. Only a name already in use shows the
      // validation text.
      IsFormValid = commonName != string.Empty && !used;

      lblValid.Text = used ? Language.lblErrCetificateExists : string.Empty;
      lblValid.Visible = used;
      // Raised on every validation, even when validity has not changed.
      OnFormValidChanged?.Invoke( this, IsFormValid );
    }

    private void txtBxCommonName_TextChanged( object sender, EventArgs e )
    {
      ValidateForm();
    }

    private void txtBxCommonName_KeyDown( object sender, KeyEventArgs e )
    {
      if ( e.KeyCode == Keys.Enter )
      {
        // Suppressing the key press keeps Enter from reaching the single-line box as a keystroke.
        e.Handled = true;
        e.SuppressKeyPress = true;
        // Passes the current validity, and the wizard decides whether to go on.
        OnEnterPressed?.Invoke( this, IsFormValid );
      }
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
    /// MaxLength caps typed names at 64 characters, the X.509 upper bound for a common name.
    /// </summary>
    private void InitializeComponent()
    {
      labelTitle = new Label();
      lblInfoSetup = new Label();
      lblCommonName = new Label();
      txtBxCommonName = new TextBox();
      lblValid = new Label();
      lblProceed = new Label();
      SuspendLayout();

      labelTitle.AutoSize = true;
      labelTitle.Font = new Font( "Arial", 10.8f, FontStyle.Bold );
      labelTitle.Location = new Point( 15, 15 );
      labelTitle.Name = "labelTitle";
      labelTitle.Text = "Software Zertifikat";

      lblInfoSetup.Font = new Font( "Arial", 10.2f );
      lblInfoSetup.Location = new Point( 15, 42 );
      lblInfoSetup.Size = new Size( 580, 54 );
      lblInfoSetup.Name = "lblInfoSetup";

      lblCommonName.AutoSize = true;
      lblCommonName.Font = new Font( "Arial", 10.2f, FontStyle.Bold );
      lblCommonName.Location = new Point( 15, 100 );
      lblCommonName.Name = "lblCommonName";

      txtBxCommonName.Font = new Font( "Microsoft Sans Serif", 10.2f );
      txtBxCommonName.Location = new Point( 15, 125 );
      txtBxCommonName.MaxLength = 64;
      txtBxCommonName.Name = "txtBxCommonName";
      txtBxCommonName.Size = new Size( 281, 23 );
      txtBxCommonName.TabIndex = 1;
      txtBxCommonName.TextChanged += txtBxCommonName_TextChanged;
      txtBxCommonName.KeyDown += txtBxCommonName_KeyDown;

      lblValid.AutoSize = true;
      lblValid.Font = new Font( "Arial", 9f );
      lblValid.ForeColor = Color.Red;
      lblValid.Location = new Point( 15, 155 );
      lblValid.Name = "lblValid";
      lblValid.Visible = false;

      lblProceed.Font = new Font( "Arial", 10.2f );
      lblProceed.Location = new Point( 15, 190 );
      lblProceed.Size = new Size( 580, 54 );
      lblProceed.Name = "lblProceed";

      AutoScaleDimensions = new SizeF( 7f, 15f );
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = SystemColors.Window;
      ClientSize = new Size( 622, 274 );
      Controls.Add( lblProceed );
      Controls.Add( lblValid );
      Controls.Add( txtBxCommonName );
      Controls.Add( lblCommonName );
      Controls.Add( lblInfoSetup );
      Controls.Add( labelTitle );
      FormBorderStyle = FormBorderStyle.None;
      Name = "SwCertSetup";
      Text = "SwCertSetup";
      ResumeLayout( false );
      PerformLayout();
    }
  }
}
