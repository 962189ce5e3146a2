/*
 * A three-page support wizard that collects diagnostic data and log files into a zip and lets the
 * user save it. Each page is a borderless Form shown inside the first panel of a split container,
 * and the Next, Back and Cancel buttons sit in the second panel. Next on the welcome page starts
 * CollectLogs on a worker thread. That method writes diagnostic.txt, searches several folders for
 * log files and packs them into support.zip in the temp folder, together with a report. Next stays
 * disabled until collection ends, so the save dialog on the loading page always copies a finished
 * archive. The brand flags pick the button colour, the window icon and the suggested file name.
 */
using System.IO.Compression;
using System.Resources;
using Serilog;

namespace JALVIVIK.SupportWizard
{
    public partial class SupportWizardView : Form
    {
        private Form? _currentForm;
        /// <summary>
        /// All three pages are created once and reused, so Back shows the same WelcomeForm instance
        /// again.
        /// </summary>
        private WelcomeForm _welcomeForm;
        private LoadingForm _loadingForm;
        private SuccessForm _successForm;
        /// <summary>
        /// Holds the most recent collection, so btnNext_Click can tell whether one is still
        /// running.
        /// </summary>
        private Task? _collectTask;
        /// <summary>
        /// Static Serilog logger tagged with this type as its source context.
        /// </summary>
        private static ILogger log = Log.ForContext(typeof(SupportWizardView));
        /// <summary>
        /// Checked first wherever a brand choice is made, so it wins over IsEnergyClient.
        /// </summary>
        public bool IsTelsarelClient
        {
            get
            {
                return true;
            }
        }
        public bool IsEnergyClient
        {
            get
            {
                return false;
            }
        }
        private ResourceManager _resourceManager = null!;
        private readonly String _SupportWizardViewResource = String.Empty;
        private readonly String _GenericResource = String.Empty;

        public SupportWizardView()
        {
            // Must come first, because btnNext and the other controls only exist after it; the
            // colours set next replace the designer's fixed orange.
            InitializeComponent();
            btnNext.BackColor = GetPrimaryBackColor();
            btnNext.ForeColor = GetPrimaryForeColor();

            // Relative to the current working directory, not the executable's folder; the Icon
            // constructor throws if the file is missing, so the wizard cannot open without it.
            string iconPath = "./Resources/icons/";
            if (IsTelsarelClient)
            {
                iconPath += "ULINK.ico";
                this.Icon = new Icon(iconPath);
            }
            else
            {
                iconPath += "BLX.ico";
                this.Icon = new Icon(iconPath);
            }

            _welcomeForm = new WelcomeForm();
            _loadingForm = new LoadingForm();
            _successForm = new SuccessForm();

            // From here on Panel1 always holds exactly one page, which the First() calls in the
            // click handlers rely on.
            SetPageContent(_welcomeForm);
            ProcessingData();
            // Keeps Next's colours in step with its Enabled state. The disabled colours are the
            // same ones the designer gives Back and Cancel. It is registered after the initial
            // colours are set, so it first fires when Next is disabled on entering the loading
            // page.
            btnNext.EnabledChanged += (sender, e) =>
            {
                if (sender is Button btn)
                {
                    if (btn.Enabled)
                    {
                        btn.BackColor = GetPrimaryBackColor();
                        btn.ForeColor = GetPrimaryForeColor();
                    }
                    else
                    {
                        btn.BackColor = GetDisabledBackColor();
                        btn.ForeColor = GetDisabledForeColor();
                    }
                }
            };
        }
        private void ProcessingData()
        {
        }

        /// <summary>
        /// The first flag that is true decides the colour: Telsarel, then Energy, and AdsBlue when
        /// neither is set.
        /// </summary>
        public Color GetPrimaryColor()
        {
            if (this.IsTelsarelClient)
            {
                return Colors.OrangeDarkWM;
            }
            else if (this.IsEnergyClient)
            {
                return Colors.EnergyGreen;
            }
            else
            {
                return Colors.AdsBlue;
            }
        }

        public Color GetPrimaryBackColor()
        {
            return GetPrimaryColor();
        }
        public Color GetPrimaryForeColor()
        {
            return SystemColors.Window;
        }

        public Color GetDisabledBackColor()
        {
            return SystemColors.Control;
        }
        public Color GetDisabledForeColor()
        {
            return SystemColors.ControlDarkDark;
        }

        /// <summary>
        /// Chooses the step from the type of the page now in Panel1; any other page type does
        /// nothing.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            var form = splitContainerWizard.Panel1.Controls.OfType<Form>().First();
            switch (form)
            {
                case WelcomeForm:
                    SetPageContent(_loadingForm);
                    btnBack.Visible = true;
                    // Blocks the save step until CollectLogs enables Next again as its very last
                    // action.
                    btnNext.Enabled = false;

                    // Collection runs off the UI thread, so every control access inside
                    // CollectLogs goes through Invoke. A collection still running after Back goes
                    // on and enables Next; a second one would write the same archive.
                    if (_collectTask == null || _collectTask.IsCompleted)
                    {
                        _collectTask = Task.Run(() => CollectLogs());
                    }
                    break;

                case LoadingForm:
                    // Only reachable once Next is enabled again, that is, after the zip has been
                    // written.
                    OpenSaveFileDialog();
                    break;

                case SuccessForm:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// The modal dialog runs on the UI thread; tempPath must match the path CollectLogs writes
        /// support.zip to.
        /// </summary>
        private void OpenSaveFileDialog()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = GetFileName();
            DialogResult result = saveFileDialog.ShowDialog();
            string tempPath = Path.GetTempPath() + @"/support.zip";

            if (result == DialogResult.OK)
            {
                string chosenPath = saveFileDialog.FileName;

                // Overwrite is true, so an existing file at the chosen path is replaced; the temp
                // archive is deleted only after a successful copy.
                File.Copy(tempPath, chosenPath, true);
                File.Delete(tempPath);
            }

            // Reached whether the dialog returned OK or not; Next becomes Finish, which closes the
            // wizard through the SuccessForm case.
            SetPageContent(_successForm);
            btnBack.Visible = false;
            btnCancel.Visible = false;
            btnNext.Text = JALVIVIK.SupportWizard.Resources.GenericContentsRsrc.Finish;
        }

        /// <summary>
        /// Only the name suggested in the dialog; the user can change it there.
        /// </summary>
        private string GetFileName()
        {
            if (IsTelsarelClient)
            {
                return $@"ulink_VPN-Client_Logfiles.zip";
            }
            else
            {
                return $@"BLX_VPN-Client_Support.zip";
            }
        }

        /// <summary>
        /// Runs on a worker thread. The three one-second pauses mean a run takes at least three
        /// seconds even when no logs are found.
        /// </summary>
        private void CollectLogs()
        {
            _loadingForm.LabelDone.Invoke(new Action(() => {
                _loadingForm.LabelDone.Visible = false;
            }));
            _loadingForm.LabelProgress.Invoke(new Action(() => {
                _loadingForm.LabelProgress.Text += @"";
            }));
            _loadingForm.LabelProgress.Invoke(new Action(() => {
                _loadingForm.LabelProgress.Visible = true;
            }));
            _loadingForm.LabelDone.Invoke(new Action(() => {
                _loadingForm.LabelDone.Visible = true;
            }));

            Thread.Sleep(1000);

            _loadingForm.LabelProgress.Invoke(new Action(() => {
                _loadingForm.LabelProgress.Text += Resources.GenericContentsRsrc.CollectingDiagnosticData + "\r\n";
            }));

            Collector.GlobalCollector globalCollector = new Collector.GlobalCollector();

            string globalInformation = globalCollector.CollectInformation();
            // Written to temp first so it can go into the zip like any other log file.
            File.WriteAllText(Path.GetTempPath() + @"/diagnostic.txt", globalInformation);

            var tempPath = Path.GetTempPath();

            // Every file the collection looks for, and what happened with it. The list is
            // written into collected-files.txt in the zip, so a missing log or an
            // access problem is visible instead of silently producing an empty archive.
            var collectionReport = new List<string>();

            // List order is zip entry order, so diagnostic.txt claims its entry name before any
            // other log.
            List<string> logfilePaths = new List<string>
            {
                Path.GetTempPath() + @"/diagnostic.txt"
            };

            // VPN client logs
            logfilePaths.AddRange(FindLogFiles(Path.GetTempPath(), "AwcpVpnClientLog.txt", collectionReport));
            // The machine-wide application data folder, shared by all users.
            string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            string[] migrationLogDirectories =
            {
                Path.Combine(programDataPath, "AWCP"),
                Path.GetTempPath()
            };

            // Temp is searched for the migration log as well as the AWCP data folder.
            foreach (var directory in migrationLogDirectories)
            {
                logfilePaths.AddRange(FindLogFiles(directory, "AwcpVpnClientMigrationLog.txt", collectionReport));
            }

            // Service logs, in each folder the service may write to
            string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            // Four candidate folders; a missing one only adds a line to the report.
            string[] serviceLogDirectories =
            {
                Path.Combine(programDataPath, "AWCP"),
                Path.Combine(windowsPath, "Temp", "AWCP"),
                Path.Combine(windowsPath, "system32", "config", "systemprofile", "AppData", "Local", "Temp", "AWCP"),
                Path.Combine(windowsPath, "SystemTemp", "AWCP")
            };

            foreach (var directory in serviceLogDirectories)
            {
                logfilePaths.AddRange(FindLogFiles(directory, "AwcpOpenVpnService.log", collectionReport));
            }

            // Added without a search, so only this exact name is taken and a missing file shows up
            // as "not found" in the report.
            logfilePaths.Add(Path.GetTempPath() + @"/openvpn.log0.log");

            Thread.Sleep(1000);
            _loadingForm.LabelProgress.Invoke(new Action(() => {
                _loadingForm.LabelProgress.Text += Resources.GenericContentsRsrc.CollectingLogFiles + "\r\n";
            }));

            // FileMode.Create truncates any support.zip left from an earlier run. The nested
            // usings dispose the archive before the stream, which writes the zip's central
            // directory.
            using (var fileStream = new FileStream(tempPath + @"/support.zip", FileMode.Create))
            {
                using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create))
                {
                    var usedEntryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    // Distinct compares path strings case-insensitively and keeps the first
                    // occurrence, so the same file reached through two different spellings is not
                    // merged.
                    foreach (var logPath in logfilePaths.Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        // File.Exists is also false when the path cannot be accessed, hence the
                        // report wording.
                        if (!File.Exists(logPath))
                        {
                            collectionReport.Add($"{logPath}: not found or not readable");
                            continue;
                        }

                        var entryName = Path.GetFileName(logPath);

                        // Two logs can share a file name (e.g. AwcpVpnClientLog.txt from several
                        // folders). Prefix the parent folder so nothing gets overwritten silently.
                        if (!usedEntryNames.Add(entryName))
                        {
                            // For example, a second AwcpOpenVpnService.log under SystemTemp\AWCP
                            // becomes AWCP_AwcpOpenVpnService.log. A file at a root, which has no
                            // parent folder, or whose prefixed name is taken as well (a third
                            // AWCP folder), gets a random prefix instead.
                            var parentFolder = Path.GetFileName(Path.GetDirectoryName(logPath) ?? string.Empty);
                            // Example: the prefixed name AWCP_AwcpOpenVpnService.log is checked in
                            // usedEntryNames before use, and a GUID in "N" format (32 hex digits)
                            // is used when that name is taken too.
                            entryName = string.IsNullOrEmpty(parentFolder) || usedEntryNames.Contains(parentFolder + "_" + entryName) ? Guid.NewGuid().ToString("N") + "_" + entryName : parentFolder + "_" + entryName;
                            usedEntryNames.Add(entryName);
                        }

                        try
                        {
                            // In Create mode only one entry may be open at a time, so each entry
                            // stream is disposed before the next CreateEntry.
                            var entry = archive.CreateEntry(entryName);
                            // FileShare.ReadWrite allows reading a log that a running process
                            // still holds open for writing.
                            using (var entryStream = entry.Open())
                            using (var fs = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                fs.CopyTo(entryStream);
                            }
                            // Integer division rounds down: a 1,500-byte file is reported as 1 KB,
                            // and anything under 1,024 bytes as 0 KB.
                            collectionReport.Add($"{logPath}: added as {entryName} ({new FileInfo(logPath).Length / 1024} KB)");
                        }
                        catch (Exception ex)
                        {
                            // A denied read or an in-use file is worth reporting, not hiding.
                            collectionReport.Add($"{logPath}: could not be read - {ex.Message}");
                        }
                    }

                    try
                    {
                        // Written after all logs so it holds every outcome, including the lines
                        // FindLogFiles added earlier, and inside the archive's using block so it
                        // is part of the zip.
                        var reportEntry = archive.CreateEntry("collected-files.txt");
                        using (var reportStream = new StreamWriter(reportEntry.Open()))
                        {
                            reportStream.WriteLine("Files the support wizard looked for and what happened:");
                            reportStream.WriteLine();
                            foreach (var line in collectionReport)
                            {
                                reportStream.WriteLine(line);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // The report is best-effort; a failure here must not break collection.
                    }
                }
            }

            Thread.Sleep(1000);
            _loadingForm.LabelProgress.Invoke(new Action(() => {
                _loadingForm.LabelProgress.Text += Resources.GenericContentsRsrc.CreatingZipFile + "\r\n";
            }));

            // Must go through Invoke because this runs on the worker thread; enabling Next also
            // fires the EnabledChanged handler, which restores the primary colours.
            btnNext.Invoke(new Action(() => {
                btnNext.Enabled = true;
            }));
        }

        // Collects every log file of a log type, also those that carry a suffix
        // between the file name and its extension.
        private static IEnumerable<string> FindLogFiles(string directory, string fileName, List<string> report)
        {
            // Used only to name the expected file in report lines.
            string expected = Path.Combine(directory, fileName);

            try
            {
                if (!Directory.Exists(directory))
                {
                    report.Add($"{expected}: folder does not exist");
                    return Array.Empty<string>();
                }

                // Example: "AwcpOpenVpnService.log" becomes "AwcpOpenVpnService*.log", which
                // matches the plain name as well as names with a suffix such as
                // "AwcpOpenVpnService_1.log".
                var stemWithStar = Path.GetFileNameWithoutExtension(fileName) + "*" + Path.GetExtension(fileName);
                var matches = Directory.GetFiles(directory, stemWithStar);

                // The empty array is still returned; the report line is the only trace of the
                // miss.
                if (matches.Length == 0)
                {
                    report.Add($"{expected}: no matching file in the folder");
                }

                return matches;
            }
            catch (Exception ex)
            {
                // Any error, such as a denied folder listing, turns into a report line and an
                // empty result, so one bad folder does not stop the collection.
                report.Add($"{expected}: {ex.Message}");
                return Array.Empty<string>();
            }
        }

        private void SetPageContent(Form page)
        {
            // Clear removes the old page without disposing it, so the same instance can be shown
            // again later.
            splitContainerWizard.Panel1.Controls.Clear();
            // A Form must stop being top-level before it can be added as a child control; Windows
            // Forms throws otherwise.
            page.TopLevel = false;
            page.Dock = DockStyle.Fill;
            splitContainerWizard.Panel1.Controls.Add(page);

            _currentForm = page;
            page.Show();
            // Repaints right away, so the new page appears before any work that follows in the
            // same handler.
            this.Refresh();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Acts only on the loading page; Back is hidden on the other pages.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            var form = splitContainerWizard.Panel1.Controls.OfType<Form>().First();
            if (form is LoadingForm)
            {
                SetPageContent(_welcomeForm);

                btnBack.Visible = false;
                btnNext.Visible = true;
                btnNext.Enabled = true;
            }
        }
    }
}
