using System.IO.Compression;
using System.Windows.Forms;
using JALVIVIK.SupportWizard;
using Xunit;

namespace Tests.SupportWizard;

public class SupportWizardViewTests
{
    [Fact]
    public void NextCollectsDiagnosticsAndLogsIntoTheZip()
    {
        Tests.UI.ViewTestHelpers.ClaimWinFormsThread();
        // Named like the client's logs so the wizard picks the file up. The GUID keeps parallel
        // runs apart.
        var log = Path.Combine(Path.GetTempPath(), $"AwcpVpnClientLog-i8test-{Guid.NewGuid():N}.txt");
        File.WriteAllText(log, "client log line");
        var zipPath = Path.GetTempPath() + "/support.zip";
        var oldDir = Environment.CurrentDirectory;
        // The wizard loads ./Resources/icons relative to the working directory, as the UI sets it.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        try
        {
            using var wizard = new SupportWizardView();
            wizard.Show();
            var next = (Button)wizard.Controls.Find("btnNext", true).Single();
            next.PerformClick();
            // Back while collecting, then Next again, goes on with the same collection.
            ((Button)wizard.Controls.Find("btnBack", true).Single()).PerformClick();
            next.PerformClick();
            // Next stays disabled while collecting.
            Assert.False(next.Enabled);
            // Pumps messages so the wizard's UI updates are processed. After 60 s the next
            // assertion fails.
            for (var until = DateTime.Now.AddSeconds(60); !next.Enabled && DateTime.Now < until;)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(next.Enabled);
            var progress = wizard.Controls.Find("lblProgress", true).Single().Text;
            // Exactly three non-empty CRLF-separated progress lines.
            Assert.Equal(3, progress.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Length);

            using var zip = ZipFile.OpenRead(zipPath);
            var names = zip.Entries.Select(e => e.FullName).ToList();
            Assert.Contains(Path.GetFileName(log), names);
            Assert.Contains("collected-files.txt", names);
            using var reader = new StreamReader(zip.GetEntry("diagnostic.txt").Open());
            var diagnostic = reader.ReadToEnd();
            Assert.Contains($"Machine Name: {Environment.MachineName}", diagnostic);
            Assert.Contains("== Smartcard Related Information ==", diagnostic);
        }
        finally
        {
            // The working directory is process-wide, so it is restored for other tests.
            Environment.CurrentDirectory = oldDir;
            File.Delete(log);
            File.Delete(zipPath);
            // The wizard also leaves diagnostic.txt in the temp folder.
            File.Delete(Path.GetTempPath() + "/diagnostic.txt");
        }
    }
}
