using System;
using System.IO;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using Serilog;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.DetailDialogs
{
    /// <summary>
    /// Shows a text file read-only. A log is shown in a fixed-width font and scrolled to its end,
    /// where the newest lines are; a file that cannot be read shows why instead.
    /// </summary>
    public class FileDialog : Form
    {
        private static ILogger log = Log.ForContext(typeof(FileDialog));
        private readonly bool _isLog;

        private TextBox txtBxContent;
        private Button btnClose;

        public FileDialog(string path, string title, bool isLog)
        {
            _isLog = isLog;
            InitializeComponent();
            Text = title;
            btnClose.Text = GenericContentsRsrc.close;
            txtBxContent.Text = ReadFile(path);
            Shown += FileDialog_Shown;
        }

        private static string ReadFile(string path)
        {
            try
            {
                // The client may still be writing its log, so the file is opened shared.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var reader = new StreamReader(stream);
                // CRLF is first folded to LF so it is not doubled, then every LF becomes the
                // platform newline the TextBox needs. "a\r\nb\nc" becomes "a", "b", "c" on three
                // lines.
                return reader.ReadToEnd().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            }
            catch (Exception e)
            {
                log.Error("Could not read " + path + ": " + e.Message);
                // On failure the path and reason become the shown content, so the dialog still
                // opens.
                return path + ": " + e.Message;
            }
        }

        private void FileDialog_Shown(object sender, EventArgs e)
        {
            // Done on Shown rather than in the constructor, since scrolling to the caret needs the
            // box displayed. A log lands at its end, any other file at its top.
            txtBxContent.SelectionStart = _isLog ? txtBxContent.TextLength : 0;
            txtBxContent.SelectionLength = 0;
            txtBxContent.ScrollToCaret();
        }

        private void InitializeComponent()
        {
            txtBxContent = new TextBox();
            btnClose = new Button();
            SuspendLayout();

            txtBxContent.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtBxContent.BackColor = SystemColors.Window;
            txtBxContent.Font = _isLog ? new Font(FontFamily.GenericMonospace, 9F) : new Font("Arial", 9.75F);
            txtBxContent.Location = new Point(12, 12);
            txtBxContent.Multiline = true;
            txtBxContent.Name = "txtBxContent";
            txtBxContent.ReadOnly = true;
            txtBxContent.ScrollBars = ScrollBars.Both;
            txtBxContent.Size = new Size(760, 480);
            txtBxContent.WordWrap = !_isLog;

            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.BackColor = SystemColors.Control;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.FlatStyle = FlatStyle.Flat;
            btnClose.Font = new Font("Arial", 9F, FontStyle.Bold);
            btnClose.ForeColor = SystemColors.ControlDarkDark;
            btnClose.Location = new Point(667, 504);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(105, 27);
            btnClose.UseVisualStyleBackColor = false;

            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            CancelButton = btnClose;
            ClientSize = new Size(784, 543);
            Controls.Add(btnClose);
            Controls.Add(txtBxContent);
            MinimizeBox = false;
            Name = "FileDialog";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
