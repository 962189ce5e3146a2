/*
 * Windows Forms dialog that changes the PIN on a smart-card token and stores the new one. The
 * constructor builds the controls, loads localized label texts, underlines each text box and
 * empties them. Edits in either new-PIN box rerun validation, which sets the error label, the
 * repeat box's underline color and whether Submit is enabled. Submit checks the new PIN with
 * PinCryptoHelper for the certificate's common name, verifies the current PIN through
 * YubicoManager, changes it, and saves the new PIN only after the token accepts the change. The
 * three PIN boxes take digits only, at most eight each.
 */
using JALVIVIK.VpnTap.Modules;
using System.Linq;
using VpnTap;
using Serilog;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SmartcardViews
{
  /// <summary>
  /// Dialog that changes the token PIN. Each edit of a new-PIN box enables Submit only when both
  /// entries match, differ from the current PIN and have an allowed length.
  /// </summary>
  public class PINSmartCard : Form
  {
    private ViewHelpers.ResourceHelper.ResourceCollection ResourceCollection = new ViewHelpers.ResourceHelper.ResourceCollection();

    private readonly string _WizardViewResource = string.Empty;

    private PinCryptoHelper _PinCryptoHelper;
    private YubicoManager _YubicoManager;

    private static ILogger log = Log.ForContext<Views.Wizard.Details.SmartcardSetup>();

    private Settings.DeviceWatcher? _DeviceWatcher;

    private TapStatus _TapStatus = TapStatus.NO_TAP_FOUND;
    private TapManager? _TapManager;

    private string _CommonName = string.Empty;
    private string _ErrorText = string.Empty;
    /// <summary>
    /// Result of the last validation run. Only txtBoxNewPinRepeat_TextChanged writes it, and it
    /// passes the value on to HandleSubmitButton.
    /// </summary>
    private bool _ValidPinEntry = false;

    private System.ComponentModel.IContainer? components = null;
    private Label lblSmartCard;
    private TextBox txtBoxCurrentPin;
    private ContextMenuStrip contextMenuStrip1;
    private Label lblCurrentPIN;
    private Label lblNewPIN;
    private TextBox txtBoxNewPin;
    private Label lblNewPINRepeat;
    private TextBox txtBoxNewPinRepeat;
    private Button btnCancel;
    private Button btnSubmit;
    private Label lblError;

    public PINSmartCard()
    {
      InitializeComponent();
      // Replaces the German label texts set by InitializeComponent, so it must run after it.
      PrepareLanguage();
      SetBottomBorderForAllTextBoxes();
      ClearEntries();
    }

    private void ClearEntries()
    {
      txtBoxCurrentPin.Text = string.Empty;
      txtBoxNewPin.Text = string.Empty;
      txtBoxNewPinRepeat.Text = string.Empty;
      Refresh();
    }

    private void PrepareLanguage()
    {
      lblSmartCard.Text = Resources.Languages.ProfileWizardViewLanguageRsrc.infoPinEntry;
      lblCurrentPIN.Text = Resources.Languages.ProfileWizardViewLanguageRsrc.lblCurrentPin;
      lblNewPIN.Text = Resources.Languages.ProfileWizardViewLanguageRsrc.lblNewPin;
      lblNewPINRepeat.Text = Resources.Languages.ProfileWizardViewLanguageRsrc.lblNewPinRepeat;
      Refresh();
    }

    private void SetBottomBorderForAllTextBoxes()
    {
      // Covers only TextBoxes placed directly on the form, so it must run after
      // InitializeComponent.
      foreach ( var textBox in Controls.OfType<TextBox>() )
      {
        SetBottomBorder( textBox );
      }
    }

    /// <summary>
    /// Removes the textbox border and docks a 1-pixel black panel inside the box, giving an
    /// underline look.
    /// </summary>
    private void SetBottomBorder( TextBox textBox )
    {
      textBox.BorderStyle = BorderStyle.None;
      // The panel becomes a child of the text box, so it is disposed with it, and docking keeps it
      // on the box's bottom edge when the box is resized.
      var panel = new Panel();
      panel.Height = 1;
      panel.BackColor = Color.Black;
      panel.Dock = DockStyle.Bottom;
      textBox.Controls.Add( panel );
    }

    private void btnCancel_Click( object sender, EventArgs e )
    {
      // Closing without submitting leaves the token and the stored PIN untouched.
      Close();
    }

    private void btnSubmit_Click( object sender, EventArgs e )
    {
      // The common name read here keys both the PIN check and the stored PIN, and it is the name
      // the catch block logs.
      _CommonName = CertificateHelper.GetCertificateSubject( false );

      PinCryptoHelper pinCryptoHelper = new PinCryptoHelper();
      {
        try
        {
          // If the helper rejects the new PIN for this common name, return with the form still
          // open and the token untouched.
          if ( !pinCryptoHelper.IsPinOk( txtBoxNewPin.Text, _CommonName ) ) return;

          // A new YubicoManager is created on every submit and kept in the field. The same
          // instance first checks the PIN and then changes it.
          _YubicoManager = new YubicoManager();

          // The current PIN is checked before any change is attempted. A wrong one leaves the form
          // open so the user can retry.
          var validPin = _YubicoManager.CheckPin( txtBoxCurrentPin.Text );

          if ( !validPin )
          {
            MessageBox.Show( Resources.Languages.ProfileWizardViewLanguageRsrc.lblValidSmartCard );
            return;
          }

          // The PIN is stored only after the token accepts the change, so a refused change stores
          // nothing.
          if ( _YubicoManager.ChangePin( txtBoxCurrentPin.Text, txtBoxNewPin.Text ) )
          {
            PinCryptoHelper.SavePin( _CommonName, txtBoxNewPin.Text );
          }
          else
          {
            MessageBox.Show( Resources.Languages.ProfileWizardViewLanguageRsrc.PinChangeFailed );
          }

        }
        catch ( Exception e1 )
        {
          // Only the common name and the error are logged, not the PINs. The user is told, as for
          // a refused change, and the form still closes below.
          log.Error( "Could not change Pin for " + _CommonName + ": " + e1.Message );
          MessageBox.Show( Resources.Languages.ProfileWizardViewLanguageRsrc.PinChangeFailed );
        }

        // Reached after success, a refused change or an exception. Only the early returns keep the
        // form open.
        Close();
      }
    }

    /// <summary>
    /// Receives the combined validity from the TextChanged handler, not only the equality its
    /// parameter name suggests. So Submit is enabled only when all three checks pass.
    /// </summary>
    private void HandleSubmitButton( bool newPinsAreEqual )
    {
      btnSubmit.Enabled = newPinsAreEqual;
      Refresh();
    }

    /// <summary>
    /// Attached to both new-PIN boxes, so validation reruns when either of them changes.
    /// </summary>
    private void txtBoxNewPinRepeat_TextChanged( object sender, EventArgs e )
    {
      var highlightColor = new Color();

      // Called on every change in a new-PIN box, before any validator runs.
      PinCryptoHelper.CheckIfPinsExists();

      var currentPin = txtBoxCurrentPin.Text;
      var newPin = txtBoxNewPin.Text;
      var repeatNewPin = txtBoxNewPinRepeat.Text;

      // Reads the current-PIN box too, but that box has no TextChanged handler, so changing it
      // alone does not rerun these checks.
      var newPinsAreEqual = SCardPINValidator.NewPinsAreEqual( newPin, repeatNewPin );
      var newPinDiffersFromCurrent = SCardPINValidator.NewPinDiffersFromCurrent( newPin, currentPin );
      // Without next-gen smart cards the new PIN must be exactly 4 digits. The boxes accept at
      // most 8.
      var newPinHasCorrectLength = GlobalContext.UsesNextGenSc()
                                  ? SCardPINValidator.NewPinHasCorrectLength( newPin )
                                  : newPin.Length == 4;

      try
      {
        // Example: current 0000, new 1234 and repeat 1234 on a card without next-gen support give
        // true, true, true, so the entry is valid. A repeat of 123 makes the first check false.
        _ValidPinEntry = newPinsAreEqual & newPinDiffersFromCurrent & newPinHasCorrectLength;

        if ( !_ValidPinEntry )
        {
          SetLabelTextForValidation( newPinsAreEqual, newPinDiffersFromCurrent, newPinHasCorrectLength );
        }
        else
        {
          lblError.Visible = false;
        }

        // An empty repeat box shows a neutral black underline instead of red.
        if ( !string.IsNullOrEmpty( txtBoxNewPinRepeat.Text ) )
        {
          highlightColor = _ValidPinEntry ? Color.Green : Color.Red;
        }
        else
        {
          highlightColor = Color.Black;
        }

        // Only the repeat box is passed here, so only its underline shows the result.
        SCardPINValidator.UpdateColor( highlightColor, txtBoxNewPinRepeat );

        HandleSubmitButton( _ValidPinEntry );
      }
      catch ( Exception e1 )
      {
        // If an exception lands here, Submit keeps whatever state the previous run left.
        log.Error( "Could not validate the entry of new PIN: " + e1.Message );
      }

      Refresh();
    }

    /// <summary>
    /// Its only caller invokes it when at least one check has failed, so that caller never reaches
    /// the final else branch.
    /// </summary>
    private void SetLabelTextForValidation( bool newPinsAreEqual, bool newPinDiffersFromCurrent, bool newPinHasCorrectLength )
    {
      var pinsNotEqualText = Resources.Languages.ProfileWizardViewLanguageRsrc.lblErrNewPinsNotEqual;
      var sameAsCurrentText = Resources.Languages.ProfileWizardViewLanguageRsrc.lblErrNewPinsSameAsCurrent;
      var tooShortText = Resources.Languages.ProfileWizardViewLanguageRsrc.lblErrPinIsTooShort;

      var errorMessage = string.Empty;

      // Shows one message, by priority: mismatch, then same as current, then length. For example,
      // "1234" against "1235" shows only the mismatch text.
      if ( !newPinsAreEqual )
      {
        errorMessage = pinsNotEqualText;
      }
      else if ( !newPinDiffersFromCurrent )
      {
        errorMessage = sameAsCurrentText;
      }
      else if ( !newPinHasCorrectLength )
      {
        errorMessage = tooShortText;
      }
      else
      {
        errorMessage = "";
        lblError.Visible = false;
        Refresh();
        return;
      }

      lblError.Text = errorMessage;
      lblError.Visible = true;
      Refresh();
    }

    private void txtBoxCurrentPin_KeyPress( object sender, KeyPressEventArgs e )
    {
      // Lets through only digits and control keys such as Backspace. All three PIN boxes share
      // this handler.
      if ( !char.IsControl( e.KeyChar ) && !char.IsDigit( e.KeyChar ) )
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// components holds only the context menu strip. base.Dispose disposes the other controls
    /// through the form's Controls collection.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Lays out the controls with their first texts. PrepareLanguage later replaces the four label
    /// texts, while the button captions and window title keep the values set here. lblError starts
    /// hidden, and only SetLabelTextForValidation shows it.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      lblSmartCard = new Label();
      txtBoxCurrentPin = new TextBox();
      contextMenuStrip1 = new ContextMenuStrip( components );
      lblCurrentPIN = new Label();
      lblNewPIN = new Label();
      txtBoxNewPin = new TextBox();
      lblNewPINRepeat = new Label();
      txtBoxNewPinRepeat = new TextBox();
      btnCancel = new Button();
      btnSubmit = new Button();
      lblError = new Label();
      SuspendLayout();

      lblSmartCard.AutoSize = true;
      lblSmartCard.Font = new Font( "Arial", 10.8f, FontStyle.Bold );
      lblSmartCard.Location = new Point( 44, 25 );
      lblSmartCard.Name = "lblSmartCard";
      lblSmartCard.Size = new Size( 183, 18 );
      lblSmartCard.TabIndex = 4;
      lblSmartCard.Text = "SmartCard - PIN Eingabe";

      txtBoxCurrentPin.Location = new Point( 48, 78 );
      txtBoxCurrentPin.Margin = new Padding( 3, 2, 3, 2 );
      txtBoxCurrentPin.MaxLength = 8;
      txtBoxCurrentPin.Name = "txtBoxCurrentPin";
      txtBoxCurrentPin.RightToLeft = RightToLeft.No;
      txtBoxCurrentPin.Size = new Size( 146, 23 );
      txtBoxCurrentPin.TabIndex = 4;
      txtBoxCurrentPin.KeyPress += new KeyPressEventHandler( txtBoxCurrentPin_KeyPress );

      contextMenuStrip1.Name = "contextMenuStrip1";
      contextMenuStrip1.Size = new Size( 61, 4 );

      lblCurrentPIN.AutoSize = true;
      lblCurrentPIN.Font = new Font( "Arial", 10.2f );
      lblCurrentPIN.Location = new Point( 45, 58 );
      lblCurrentPIN.Name = "lblCurrentPIN";
      lblCurrentPIN.Size = new Size( 82, 16 );
      lblCurrentPIN.TabIndex = 18;
      lblCurrentPIN.Text = "Aktuelle PIN";

      lblNewPIN.AutoSize = true;
      lblNewPIN.Font = new Font( "Arial", 10.2f );
      lblNewPIN.Location = new Point( 45, 112 );
      lblNewPIN.Name = "lblNewPIN";
      lblNewPIN.Size = new Size( 65, 16 );
      lblNewPIN.TabIndex = 20;
      lblNewPIN.Text = "Neue PIN";

      txtBoxNewPin.Location = new Point( 48, 132 );
      txtBoxNewPin.Margin = new Padding( 3, 2, 3, 2 );
      txtBoxNewPin.MaxLength = 8;
      txtBoxNewPin.Name = "txtBoxNewPin";
      txtBoxNewPin.Size = new Size( 146, 23 );
      txtBoxNewPin.TabIndex = 19;
      txtBoxNewPin.TextChanged += new EventHandler( txtBoxNewPinRepeat_TextChanged );
      txtBoxNewPin.KeyPress += new KeyPressEventHandler( txtBoxCurrentPin_KeyPress );

      lblNewPINRepeat.AutoSize = true;
      lblNewPINRepeat.Font = new Font( "Arial", 10.2f );
      lblNewPINRepeat.Location = new Point( 45, 166 );
      lblNewPINRepeat.Name = "lblNewPINRepeat";
      lblNewPINRepeat.Size = new Size( 159, 16 );
      lblNewPINRepeat.TabIndex = 22;
      lblNewPINRepeat.Text = "Neue PIN (Wiederholen)";

      txtBoxNewPinRepeat.Location = new Point( 48, 186 );
      txtBoxNewPinRepeat.Margin = new Padding( 3, 2, 3, 2 );
      txtBoxNewPinRepeat.MaxLength = 8;
      txtBoxNewPinRepeat.Name = "txtBoxNewPinRepeat";
      txtBoxNewPinRepeat.Size = new Size( 146, 23 );
      txtBoxNewPinRepeat.TabIndex = 21;
      txtBoxNewPinRepeat.TextChanged += new EventHandler( txtBoxNewPinRepeat_TextChanged );
      txtBoxNewPinRepeat.KeyPress += new KeyPressEventHandler( txtBoxCurrentPin_KeyPress );

      btnCancel.BackColor = SystemColors.Control;
      btnCancel.FlatAppearance.BorderSize = 0;
      btnCancel.FlatStyle = FlatStyle.Flat;
      btnCancel.Font = new Font( "Arial", 9f, FontStyle.Bold );
      btnCancel.ForeColor = SystemColors.ControlDarkDark;
      btnCancel.Location = new Point( 45, 246 );
      btnCancel.Margin = new Padding( 4 );
      btnCancel.Name = "btnCancel";
      btnCancel.Size = new Size( 105, 25 );
      btnCancel.TabIndex = 23;
      btnCancel.Text = "Abbrechen";
      btnCancel.UseVisualStyleBackColor = false;
      btnCancel.Click += new EventHandler( btnCancel_Click );

      btnSubmit.BackColor = Color.FromArgb( 19, 113, 195 );
      btnSubmit.FlatAppearance.BorderSize = 0;
      btnSubmit.FlatStyle = FlatStyle.Flat;
      btnSubmit.Font = new Font( "Arial", 9f, FontStyle.Bold );
      btnSubmit.ForeColor = SystemColors.Window;
      btnSubmit.Location = new Point( 158, 246 );
      btnSubmit.Margin = new Padding( 4 );
      btnSubmit.Name = "btnSubmit";
      btnSubmit.Size = new Size( 105, 25 );
      btnSubmit.TabIndex = 24;
      btnSubmit.Text = "Bestätigen";
      btnSubmit.UseVisualStyleBackColor = false;
      btnSubmit.Click += new EventHandler( btnSubmit_Click );

      lblError.AutoSize = true;
      lblError.Font = new Font( "Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0 );
      lblError.ForeColor = Color.Red;
      lblError.Location = new Point( 45, 211 );
      lblError.Name = "lblError";
      lblError.Size = new Size( 97, 14 );
      lblError.TabIndex = 25;
      lblError.Text = "ErrorTextValidation";
      lblError.Visible = false;

      AutoScaleDimensions = new SizeF( 7f, 15f );
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = SystemColors.Window;
      ClientSize = new Size( 304, 284 );
      Controls.Add( lblError );
      Controls.Add( btnSubmit );
      Controls.Add( btnCancel );
      Controls.Add( lblNewPINRepeat );
      Controls.Add( txtBoxNewPinRepeat );
      Controls.Add( lblNewPIN );
      Controls.Add( txtBoxNewPin );
      Controls.Add( lblCurrentPIN );
      Controls.Add( txtBoxCurrentPin );
      Controls.Add( lblSmartCard );
      FormBorderStyle = FormBorderStyle.FixedToolWindow;
      Name = "PINSmartCard";
      StartPosition = FormStartPosition.CenterScreen;
      Text = "PINSmartCard";
      ResumeLayout( false );
      PerformLayout();
    }
  }
}
