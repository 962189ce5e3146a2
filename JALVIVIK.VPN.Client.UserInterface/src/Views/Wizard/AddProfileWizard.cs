/*
 * Shows one wizard page at a time in the top panel of the split container and moves between pages
 * with Next and Back, ending in a new smartcard or software-certificate profile saved to the user
 * data store. The first page is FirstProfile when no profiles exist, otherwise ProfileBasics. From
 * ProfileBasics, the smartcard path runs SmartcardSetup and then SmartcardSuccess. The software
 * path runs SwCertWelcome, SwCertSetup, then SwCertRequest, then SwCertSuccess or SwCertError.
 * Pages raise OnFormValidChanged to switch Next on or off, and Next's colours follow its enabled
 * state. Next on a success page sets NewProfileAdded and closes the form.
 */
using JALVIVIK.SCEP;
using JALVIVIK.SCEP.Models;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SoftwareCertViews;
using JALVIVIK.VPN.Client.UserInterface.Views.Wizard.Details;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JALVIVIK.VPN.Client.UserInterface.Views.Wizard
{
    public partial class AddProfileWizard : Form
    {
        /// <summary>
        /// Decides the branch through its selected radio button, and its ProfileNameTextBox text
        /// becomes the Username of the stored profile on both paths.
        /// </summary>
        private ProfileBasics _profileBasics;
        private FirstProfile _firstProfile;
        /// <summary>
        /// Certificate common names of the existing profiles, handed to SwCertSetup and
        /// SmartcardSetup. Shown assigns a new list, so SwCertSetup, built in the constructor,
        /// keeps the earlier list object, while SmartcardSetup, built later on Next, gets the newer
        /// one.
        /// </summary>
        private List<string> _certificateList;

        private SwCertWelcome _SwCertWelcomeView;
        private SwCertSetup _swCertSetupView;
        private SwCertRequest _SwCertRequestView;
        private SwCertError _SwCertErrorView;
        private SwCertSuccess _SwCertSuccessView;
        /// <summary>
        /// The smartcard success page is created up front; the request, success and error pages of
        /// the software path are created anew each time they are shown.
        /// </summary>
        private SmartcardSuccess _smartcardSuccessView = new SmartcardSuccess();
        private SmartcardSetup _smartcardSetupView;

        private bool _WizardClosed;
        private UserDataStore _userDataStore;
        /// <summary>
        /// The page last passed to SetPageContent; btnBack_Click and the Shown handler switch on
        /// it.
        /// </summary>
        private Form? _currentForm;
        private ILogger log = Log.ForContext(typeof(AddProfileWizard));
        private YubicoManager _yubicoManager = new YubicoManager();
        public SettingsManager _settingsManager;
        private ScepManager _scepManager;
        private VPNClientParameters _vpnCliParams;
        private List<VPNClientParameters> _vpnClientParameterList;
        private VPNProfileData _vpnProfileData;
        private List<VPNProfileData> _vpnProfileDataList;
        private AppContext _appContext;
        private bool smartCardSelected;

        private readonly IConfiguration _configuration;

        /// <summary>
        /// Becomes true only when Next is pressed on SwCertSuccess or SmartcardSuccess; closing by
        /// Cancel leaves it false.
        /// </summary>
        public bool NewProfileAdded { get; private set; } = false;

        public AddProfileWizard(AppContext appContext, UserDataStore userDataStore,
        IConfiguration configuration)
        {
            _configuration = configuration;
            _appContext = appContext;
            InitializeComponent();

            _vpnProfileData = new VPNProfileData();
            _vpnProfileDataList = new List<VPNProfileData>();

            _settingsManager = new SettingsManager("", "");


            _SwCertWelcomeView = new SwCertWelcome(_appContext);

            List<UserData> userDataList = userDataStore.GetUserDataList();
            // With two stored profiles the default name is the "profile" resource followed by 3;
            // with none it is the defaultProfile resource.
            string name = userDataList.Any() ? $"{ProfileWizardViewLanguageRsrc.profile} {userDataList.Count() + 1}"
                : ProfileWizardViewLanguageRsrc.defaultProfile;
            _firstProfile = new FirstProfile(appContext, userDataStore, configuration);
            _profileBasics = new ProfileBasics(appContext, name);



            _certificateList = userDataList.Select(x => x.CertificateCommonName).ToList();
            _swCertSetupView = new SwCertSetup(_certificateList, _appContext);

            _userDataStore = userDataStore;
            btnNext.BackColor = appContext.GetPrimaryBackColor();
            btnNext.ForeColor = appContext.GetPrimaryForeColor();

            // Keeps Next's colours in step with every later change of Enabled, including the
            // changes made by page validity events.
            btnNext.EnabledChanged += (s, o) =>
            {
                if (btnNext.Enabled)
                {
                    btnNext.BackColor = appContext.GetPrimaryBackColor();
                    btnNext.ForeColor = appContext.GetPrimaryForeColor();
                    return;
                }
                btnNext.BackColor = appContext.GetDisabledBackColor();
                btnNext.ForeColor = appContext.GetDisabledForeColor();
            };


            // Existing profiles start on the basics page with Next off until that page reports a
            // valid form; a first profile starts on FirstProfile with Next on.
            if (userDataList.Any())
            {
                SetPageContent(_profileBasics);
                btnNext.Enabled = false;
            }
            else
            {
                SetPageContent(_firstProfile);
                btnNext.Enabled = true;
            }

            PrepareLanguage();

            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = false;

            // Both pages feed the same handlers, so Next follows whichever of them is shown, and
            // Enter on either acts like Next.
            _profileBasics.OnFormValidChanged += OnFormValidChanged;
            _swCertSetupView.OnFormValidChanged += OnFormValidChanged;

            _profileBasics.OnEnterPressed += OnEnterPressed;
            _swCertSetupView.OnEnterPressed += OnEnterPressed;
            Shown += AddProfileWizard_Shown;
        }

        /// <summary>
        /// Enter is treated exactly as a Next click; the bool argument is not used.
        /// </summary>
        private void OnEnterPressed(object? sender, bool e)
        {
            wizardProceed_Click(sender, new EventArgs());
        }

        /// <summary>
        /// Toggles the Cancel button's visibility, not its Enabled state.
        /// </summary>
        public void EnableCancel(bool enable)
        {
            btnCancel.SafeInvoke((x) => x.Visible = enable);
        }

        private void AddProfileWizard_Shown(object? sender, EventArgs e)
        {
            // Mono disables every form that exists when a dialog opens, the page set in the
            // constructor included; switching it off and on again enables it.
            _currentForm.Enabled = false;
            _currentForm.Enabled = true;
            // Mono raises the basics page's Shown when the constructor shows it, before Next
            // listens to it, so its validity is taken here.
            if (_currentForm == _profileBasics)
            {
                OnFormValidChanged(this, _profileBasics.IsFormValid);
            }
            // Reloads the common names from the store each time the dialog is shown.
            _certificateList = _userDataStore.GetUserDataList().Select(x => x.CertificateCommonName).ToList();
        }

        private void PrepareLanguage()
        {
            btnNext.Text = GenericContentsRsrc.next;
            btnCancel.Text = GenericContentsRsrc.cancel;
            btnBack.Text = GenericContentsRsrc.back;
            this.Text = GenericContentsRsrc.profile;

        }

        /// <summary>
        /// Clearing Panel1 first keeps exactly one page in it, which wizardProceed_Click relies on
        /// when it takes the first Form found there. TopLevel must be false before a Form can be
        /// added as a child control; WinForms rejects a top-level form in a Controls collection.
        /// </summary>
        private void SetPageContent(Form page)
        {
            splitContainerWizard.Panel1.SafeInvoke((x) => x.Controls.Clear());

            page.TopLevel = false;
            page.Dock = DockStyle.Fill;
            splitContainerWizard.Panel1.SafeInvoke((x) => x.Controls.Add(page));
            _currentForm = page;
            page.Show();
        }

        /// <summary>
        /// Chooses the next step by the type of the page now shown. A switch pattern matches the
        /// runtime type, so each case handles one page class and SwCertSuccess and SmartcardSuccess
        /// share the finishing step.
        /// </summary>
        private async void wizardProceed_Click(object? sender, EventArgs e)
        {
            switch (splitContainerWizard.Panel1.Controls.OfType<Form>().First())
            {
                case FirstProfile:
                    SetPageContent(_profileBasics);
                    break;
                case ProfileBasics:
                    if (_profileBasics.SelectedRadioButton == _profileBasics.SmartcardRadioButton)
                    {
                        // The setup page is created once and reused, so going Back and forward
                        // again keeps what was entered.
                        _smartcardSetupView ??= new SmartcardSetup(_appContext, _userDataStore, _certificateList);
                        _smartcardSetupView.OnFormValidChanged += OnFormValidChanged;
                        SetPageContent(_smartcardSetupView);
                        btnNext.Enabled = false;
                    }
                    else
                    {
                        SetPageContent(_SwCertWelcomeView);
                    }
                    btnBack.Visible = true;
                    break;
                case SwCertWelcome:
                    SetPageContent(_swCertSetupView);
                    btnNext.Enabled = false;
                    btnBack.Visible = true;
                    _swCertSetupView.SoftwareCertTextBox.SafeInvoke((x) => x.Focus());
                    break;

                case SwCertSetup:
                    // Awaited so the request, success and error pages are handled inside
                    // StartCertificateSetup before the handler returns.
                    await StartCertificateSetup();
                    break;
                // Clears the client error before closing, on either finishing path.
                case SwCertSuccess or SmartcardSuccess:
                    NewProfileAdded = true;
                    _appContext.ResetClientError();
                    log.Debug("Finish adding client");
                    this.SafeInvoke(x => x.Close());
                    log.Debug("Closing Window");
                    break;
                case SmartcardSetup:
                    StartSmartcardSetup();
                    break;
            }
        }

        /// <summary>
        /// Reads the common name and PIN from SmartcardSetup and then either replaces the default
        /// PIN or checks the entered one. On failure it shows a message and stays on the setup page
        /// so the user can retry.
        /// </summary>
        private void StartSmartcardSetup()
        {
            string commonName = _smartcardSetupView.CommonName;
            bool pinAccepted = false;
            string pin = _smartcardSetupView.Pin;
            PinCryptoHelper.CheckIfPinsExists();
            PinCryptoHelper.IsNextGenInitialized(commonName);

            // pinAccepted means success on either path: the default PIN was replaced, or the
            // entered PIN was accepted for this common name.
            if (_smartcardSetupView.UsesDefaultPin)
            {
                pinAccepted = _yubicoManager.ChangeDefaultPin(pin);

                if (!pinAccepted)
                {
                    MessageBox.Show(ProfileWizardViewLanguageRsrc.PinChangeFailed);
                    log.Information("Change default pin failed");
                }
            }
            else
            {
                pinAccepted = new PinCryptoHelper().IsPinOk(pin, commonName);
                if (!pinAccepted)
                {
                    MessageBox.Show(ProfileWizardViewLanguageRsrc.lblValidSmartCard);
                    log.Information("Entered wrong pin");
                }
            }

            if (!pinAccepted)
            {
                return;
            }

            // Once the profile exists, Next becomes Close and Back and Cancel are hidden, leaving
            // Next on the success page as the only step forward.
            btnNext.Text = GenericContentsRsrc.close;
            btnNext.Enabled = true;
            btnBack.Visible = false;
            btnCancel.Visible = false;
            SetPageContent(_smartcardSuccessView);
            // The PIN is stored through PinCryptoHelper under the common name, while the UserData
            // record keeps an empty SmartCardPassword.
            PinCryptoHelper.SavePin(commonName, pin);

            _userDataStore.AddUserData(new UserData()
            {
                AuthenticationType = AuthenticationType.Smartcard,
                AuthStatus = false,
                isSelected = false,
                SmartCardPassword = string.Empty,
                CertificateCommonName = commonName,
                Username = _profileBasics.ProfileNameTextBox.Text,
            });

            _appContext.ResetClientError();

        }

        /// <summary>
        /// Stays on SwCertSetup with the validation label shown when the form is invalid. Otherwise
        /// it shows the request page and runs RequestCertificate through AsyncHelper.RunAsync. Any
        /// exception leads to the error page with Back shown and Next off; success stores the
        /// profile and shows the success page.
        /// </summary>
        private async Task StartCertificateSetup()
        {
            Label validLabel = _swCertSetupView.ValidLabel;

            if (!_swCertSetupView.IsFormValid)
            {
                validLabel.Visible = true;
                validLabel.Text = ProfileWizardViewLanguageRsrc.infoSetupSwCaValidate;
                _swCertSetupView.Refresh();
                return;
            }

            _SwCertRequestView = new SwCertRequest(_appContext);

            validLabel.SafeInvoke((x) => x.Visible = false);
            btnNext.SafeInvoke((x) => x.Enabled = false);
            _swCertSetupView.SafeInvoke((x) => x.Refresh());


            SetPageContent(_SwCertRequestView);
            try
            {
                // Any exception thrown here leads to the error page, including a missing
                // configuration key, a non-OK SCEP status or a certificate missing from the store.
                await AsyncHelper.RunAsync(RequestCertificate);
            }
            catch (Exception e)
            {

                _SwCertErrorView = new SwCertError(_appContext);
                SetPageContent(_SwCertErrorView);
                btnNext.SafeInvoke((x) => x.Enabled = false);
                btnBack.SafeInvoke((x) => x.Visible = true);
                return;
            }


            // The store write is started without awaiting it, so the success page appears while
            // the profile may still be in the middle of being saved.
            _ = AsyncHelper.RunAsync(AddNewCertUserData);

            _SwCertSuccessView = new SwCertSuccess(_appContext);
            SetPageContent(_SwCertSuccessView);
            btnNext.SafeInvoke((x) => x.Text = GenericContentsRsrc.close);
            btnNext.SafeInvoke((x) => x.Enabled = true);
            btnBack.SafeInvoke((x) => x.Visible = false);
            btnCancel.SafeInvoke((x) => x.Visible = false);
            this.SafeInvoke((x) => x.Refresh());
            _swCertSetupView.SafeInvoke((x) => x.Refresh());
        }

        private void AddNewCertUserData()
        {
            log.Information("Adding new user Data");
            _userDataStore.AddUserData(new UserData()
            {
                AuthenticationType = AuthenticationType.SoftwareCertificate,
                AuthStatus = false,
                isSelected = false,
                SmartCardPassword = string.Empty,
                CertificateCommonName = _swCertSetupView.SoftwareCertTextBox.Text.Trim(),
                Username = _profileBasics.ProfileNameTextBox.Text,
            });
        }

        /// <summary>
        /// Throws instead of returning a status, so that StartCertificateSetup can turn any failure
        /// into the error page.
        /// </summary>
        private void RequestCertificate()
        {
            string certCommonName = _swCertSetupView.SoftwareCertTextBox.Text.Trim();
            string scepPath = _configuration["Settings:ScepPath"] ?? throw new Exception("No scepPath in config file");
            string opensslPath = _configuration["Settings:OpensslPath"] ?? throw new Exception("No opensslPath in config file");
            var scepUrl = _configuration["Settings:ScepUrl"] ?? throw new Exception("No ScepUrl in config file");
            var baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The configured paths are joined to the assembly directory by plain string
            // concatenation, so each value needs a leading separator. For example, "C:\App" +
            // "\scep\scep.conf" gives "C:\App\scep\scep.conf", and GetFullPath then resolves any
            // ".." segments.
            var scepConfigPath = baseDir + scepPath;
            var opensslConfPath = baseDir + opensslPath;

            var scepManager = new ScepManager(scepUrl, Path.GetFullPath(scepConfigPath), Path.GetFullPath(opensslConfPath));

            ScepStatus status = scepManager.RequestCertificate(certCommonName);

            // Check if Scepstatus is ok
            if (status != ScepStatus.OK)
            {
                throw new InvalidCertificateException("Scepstatus is not ok");
            }


            log.Information("Retrieving Cert from cert store");

            // A certificate under the requested common name must be found in the store after the
            // SCEP request; without it the setup counts as failed.
            if (CertificateHelper.GetCert(certCommonName) == null)
            {
                throw new InvalidCertificateException("Cert is null");
            }

            log.Information("Finished retrieving Cert from cert store");
        }


        private void buttonCancel_Click(object? sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shared by every page that reports validity; whichever page raised it last decides Next's
        /// state.
        /// </summary>
        private void OnFormValidChanged(object? sender, bool enabled)
        {
            btnNext.Enabled = enabled;
        }
        /// <summary>
        /// Adds the current profile data to the list at most once; the Contains check stops a
        /// repeat call from adding a duplicate.
        /// </summary>
        private void ConfirmWizardProfileSetup(object? sender, EventArgs e)
        {

            if (!_vpnProfileDataList.Contains(_vpnProfileData))
            {
                _vpnProfileDataList.Add(_vpnProfileData);
            }
        }

        /// <summary>
        /// Going back from SmartcardSetup or SwCertWelcome returns to the basics page, hides Back
        /// and sets Next from that page's validity. From SwCertSetup it returns to the welcome
        /// page, and from SwCertError it returns to SwCertSetup so the request can be retried. Both
        /// of those enable Next. Any other page, ProfileBasics included, changes nothing.
        /// </summary>
        private void btnBack_Click(object? sender, EventArgs e)
        {
            switch (_currentForm)
            {
                case ProfileBasics:
                    break;
                case SmartcardSetup:
                case SwCertWelcome:
                    SetPageContent(_profileBasics);
                    btnBack.Visible = false;
                    OnFormValidChanged(this, _profileBasics.IsFormValid);
                    break;
                case SwCertSetup:
                    SetPageContent(_SwCertWelcomeView);
                    OnFormValidChanged(this, true);
                    break;
                case SwCertError:
                    SetPageContent(_swCertSetupView);
                    OnFormValidChanged(this, true);
                    break;
            }
        }


    }
}
