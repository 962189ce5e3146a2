/*
 * A settings-menu page that shows connection requirements, a support contact, the client log, a
 * support wizard launcher, the open-source licences and the product version. The constructor
 * builds the controls, fills their texts and re-fills them whenever the user data store reports a
 * language change. Which support contact and which firewall-info link appear depends on the client
 * type, and the click handlers read those same label texts and link data back. Browser and mail
 * launches all pass through ThroughSystem, which swaps the launcher off Windows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JALVIVIK.SupportWizard;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.DetailDialogs;
using Serilog;
using Language = JALVIVIK.VPN.Client.UserInterface.Resources.Languages.SupportViewLanguageRsrc;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;

public partial class SupportView : Form {
    private static ILogger log = Log.ForContext(typeof(SupportView));
    private MainWindow _MainWindow;
    private AppContext _appContext;
    private UserDataStore _userDataStore;

    /// <summary>
    /// The order matters here: the controls must exist before PrepareLanguage writes to them, and
    /// _appContext must be set first because PrepareLanguage reads ClientType. The store is only
    /// used for the subscription below.
    /// </summary>
    public SupportView(AppContext appContext, UserDataStore userDataStore) {
        _appContext = appContext;
        InitializeComponent();
        PrepareLanguage();
        btnStartSupportWizard.BackColor = _appContext.GetPrimaryBackColor();
        btnOpenLog.BackColor = _appContext.GetPrimaryBackColor();
        _userDataStore = userDataStore;
        // Every language change re-runs PrepareLanguage, so that method must be safe to call
        // repeatedly on a live form.
        _userDataStore.OnLanguageUpdated += OnLanguageUpdated;
    }

    private void OnLanguageUpdated(object sender, EventArgs e) {
        PrepareLanguage();
    }

    /// <summary>
    /// Sets the visible texts from the resource classes, then picks one of three branches by client
    /// type. The ULINK branch puts a web address into linkLabelSupport, and every other type puts a
    /// mail address there. linkLabelMailAddr_LinkClicked relies on this split.
    /// </summary>
    public void PrepareLanguage() {
        this.lblHeaderInformation.SafeInvoke(x => {
            x.Text = GenericContentsRsrc.information;
        });

        this.lblContentInfo.SafeInvoke(x => {
            x.Text = Language.infoConnection;
        });

        this.lblTitleLogging.SafeInvoke(x => {
            x.Text = Language.clientLogFile;
        });

        this.lblTitleSupportWizard.SafeInvoke(x => {
            x.Text = Language.SupportAssistant;
        });

        this.labelOpenSource.SafeInvoke(x => {
            x.Text = Language.openSourceLabel;
        });

        this.btnOpenLog.SafeInvoke(x => {
            x.Text = GenericContentsRsrc.open;
        });

        if (_appContext.ClientType == ClientType.ULINK) {
            this.linkLabelSupport.SafeInvoke(x => {
                x.Text = "https://support.partner.example";
            });

            this.lblTitleSupport.SafeInvoke(x => {
                x.Text = Language.titleSupport;
            });

            this.lblTitleInfo.SafeInvoke(x => {
                x.Text = Language.infoRequiredConnectionUlink;
            });

            this.linkLabelInfo.SafeInvoke(x => {
                x.Text = Language.linkLabelInfoText;
                // Clearing first keeps repeated calls from stacking links. The new link spans the
                // whole text, from index 0 to Length, so a click anywhere on it yields this URL as
                // LinkData.
                x.Links.Clear();
                x.Links.Add(0, x.Text.Length, "https://support.partner.example/support-center/viewer/file/pdf/3ae87ae6-cdd6-4a6c-bb0c-41ecfa81ee52");
            });
        }
        else if (_appContext.ClientType == ClientType.BLXE) {
            this.lblTitleSupport.SafeInvoke(x => {
                x.Text = "velretro Energy ";
            });
            this.linkLabelSupport.SafeInvoke(x => {
                x.Text = "Support.Energy@energy-vendor.example";
            });

            this.lblTitleInfo.SafeInvoke(x => {
                x.Text = Language.infoRequiredConnectionBlx;
            });
            this.linkLabelInfo.SafeInvoke(x => {
                x.Text = Language.linkLabelInfoText;
                x.Links.Clear();
                x.Links.Add(0, x.Text.Length, "https://www.portal.example/webportal/downloads/Energy_Firewall-Openings.html");
            });
        }
        else {
            this.lblTitleSupport.SafeInvoke(x => {
                x.Text = "velretro Industrial IT";
            });
            this.linkLabelSupport.SafeInvoke(x => {
                x.Text = "support@vendor.example";
            });

            this.lblTitleInfo.SafeInvoke(x => {
                x.Text = Language.infoRequiredConnectionBlx;
            });

            this.linkLabelInfo.SafeInvoke(x => {
                x.Text = Language.linkLabelInfoText;
                x.Links.Clear();
                x.Links.Add(0, x.Text.Length, "https://www.portal.example/webportal/downloads/Firewall-Openings.html");
            });
        }


        // Display version from the AssemblyMetadataAttributes
        foreach (AssemblyMetadataAttribute attr in Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>()) {
            // If no metadata attribute has this key, the designer's placeholder version text
            // stays. If several match, the last one wins.
            if (attr.Key == "ProductVersion") {
                this.lblVersion.SafeInvoke(x => {
                    x.Text = "Version " + attr.Value;
                });
            }
        }
    }

    /// <summary>
    /// For ULINK this opens the fixed support site and ignores the label's text. For other types
    /// the clicked label's own text becomes the mail target.
    /// </summary>
    public void linkLabelMailAddr_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        if (this._appContext.ClientType == ClientType.ULINK) {
            try {
                Process.Start(ThroughSystem(new ProcessStartInfo {
                    FileName = "https://support.partner.example",
                    UseShellExecute = true
                }));
            }
            catch (Exception ex) {
                Log.Error("Opening the support site failed: " + ex.Message);
            }
        }
        else {
            // This assumes the handler is wired only to LinkLabels whose Text is a bare mail
            // address. The text is prefixed with "mailto:" below.
            var linkLabel = sender as LinkLabel;
            String email = linkLabel.Text;
            OpenMailClient(email);
        }
    }

    private void OpenMailClient(string emailAddress) {
        try {
            Process.Start(ThroughSystem(new ProcessStartInfo("mailto:" + emailAddress) {
                UseShellExecute = true
            }));
        }
        catch (Exception ex) {
            Log.Error("OpenMailClient error occurred: " + ex.Message);
        }
    }

    /// <summary>
    /// Mono off Windows does not hand a URL started with UseShellExecute to the desktop's opener
    /// (mono/mono#19836), so there the link goes to xdg-open itself.
    /// </summary>
    private static ProcessStartInfo ThroughSystem(ProcessStartInfo startInfo) {
        // On Windows the original start info is returned unchanged.
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
            return startInfo;
        }
        // Only FileName is carried over, quoted as a single argument, and any other settings on
        // the input are dropped. For example, a FileName of "mailto:x" becomes xdg-open
        // "mailto:x".
        return new ProcessStartInfo("xdg-open", "\"" + startInfo.FileName + "\"") { UseShellExecute = false };
    }

    private void btnOpenLog_Click(object sender, EventArgs e) {
        var logFile = FindCurrentLogFile();

        // The dialog gets whatever path FindCurrentLogFile returns, and that path may name a file
        // that does not exist.
        var fileDialog = new DetailDialogs.FileDialog(logFile, "Log", true);
        fileDialog.ShowDialog();
    }

    /// <summary>
    /// Rolled logs share the prefix, so the newest by UTC write time is taken as current. The fixed
    /// default name is returned when no file matches or when listing the temp folder throws.
    /// </summary>
    private static string FindCurrentLogFile() {
        var defaultLogPath = Path.Combine(Path.GetTempPath(), "AwcpVpnClientLog.txt");
        try {
            // pick newest rolled log
            var latest = new DirectoryInfo(Path.GetTempPath())
                         .GetFiles("AwcpVpnClientLog*.txt")
                         .OrderByDescending(f => f.LastWriteTimeUtc)
                         .FirstOrDefault();
            return latest?.FullName ?? defaultLogPath;
        }
        catch (Exception ex) {
            Log.Error("Could not determine the current log file: " + ex.Message);
            return defaultLogPath;
        }
    }

    private void btnStartSupportWizard_Click(object sender, EventArgs e) {
        // Shown modally, so this page waits until the wizard closes.
        new SupportWizardView().ShowDialog();
    }

    /// <summary>
    /// Colours the three section headers. The constructor does not call this, so a caller must
    /// invoke it for the headers to take the primary colour.
    /// </summary>
    internal void InitializeView() {
        var color = _appContext.GetPrimaryColor();
        this.lblHeaderInformation.ForeColor = color;
        this.lblHeaderLogging.ForeColor = color;
        this.lblHeaderSupport.ForeColor = color;
    }

    private void linkLabelOpenSource_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        // This relative path resolves against the process's current working directory.
        var licenseFile = "./Resources/Licences/License_en.txt";
        var fileDialog = new DetailDialogs.FileDialog(licenseFile, GenericContentsRsrc.license, false);
        fileDialog.ShowDialog();
    }

    private void linkLabelInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        // LinkData is the URL attached in PrepareLanguage. A failed launch is only logged, and the
        // user sees nothing.
        var url = e.Link.LinkData.ToString();
        try {
            Process.Start(ThroughSystem(new ProcessStartInfo {
                FileName = url,
                UseShellExecute = true
            }));
        }
        catch (Exception ex) {
            Log.Error("Opening " + url + " failed: " + ex.Message);
        }
    }
}
