using System.Windows.Forms;
using JALVIVIK.SupportWizard;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;
using FileDialog = JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.DetailDialogs.FileDialog;
using Microsoft.Extensions.Configuration;
using Xunit;
using static Tests.UI.ViewTestHelpers;
using AppContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

/// <summary>
/// Each test gets its own temp folder and a shown page. Dispose puts back the working directory,
/// which is process-wide, and then deletes the folder.
/// </summary>
public class SupportViewTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "support-" + Guid.NewGuid().ToString("N"));
    private readonly string _oldDir = Environment.CurrentDirectory;
    private readonly SupportView _view;

    public SupportViewTests()
    {
        ViewTestHelpers.ClaimWinFormsThread();
        Directory.CreateDirectory(_dir);
        // The page opens ./Resources/Licences/License_en.txt, as the UI runs in its own folder.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        _view = new SupportView(new AppContext(new ConfigurationBuilder().Build(), new ClientErrorHandler()), new UserDataStore(Path.Combine(_dir, "userdata.json")));
        _view.Show();
    }

    public void Dispose()
    {
        _view.Dispose();
        Environment.CurrentDirectory = _oldDir;
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Answers the FileDialog that the action opens modally, reads its content box and closes it,
    /// so the caller gets the shown text.
    /// </summary>
    private string ShownText(Action open)
    {
        string text = null;
        AnswerModal<FileDialog>(open, dialog =>
        {
            text = Find<TextBox>(dialog, "txtBxContent").Text;
            dialog.Close();
        });
        return text;
    }

    [Fact]
    public void OpenLogShowsTheNewestClientLog()
    {
        // The random id keeps these names apart from other logs in the shared temp folder.
        var id = Guid.NewGuid().ToString("N");
        var older = Path.Combine(Path.GetTempPath(), $"AwcpVpnClientLog-{id}-a.txt");
        var newer = Path.Combine(Path.GetTempPath(), $"AwcpVpnClientLog-{id}-b.txt");
        try
        {
            File.WriteAllText(older, "older log");
            File.WriteAllText(newer, "newest log line");
            // Newer than any log a running client writes meanwhile.
            File.SetLastWriteTimeUtc(older, DateTime.UtcNow.AddDays(1));
            File.SetLastWriteTimeUtc(newer, DateTime.UtcNow.AddDays(2));

            Assert.Equal("newest log line", ShownText(() => Find<Button>(_view, "btnOpenLog").PerformClick()));
        }
        finally
        {
            File.Delete(older);
            File.Delete(newer);
        }
    }

    [Fact]
    public void OpenSourceLinkShowsTheLicenceFile()
    {
        var text = ShownText(() => ClickLink(Find<LinkLabel>(_view, "linkLabelOpenSource")));
        Assert.Contains("Newtonsoft.Json 13.0.3: MIT", text);
        Assert.Contains("OpenVPN: GPL-2.0", text);
    }

    [Fact]
    public void SupportAndInfoLinksOpenThroughTheSystem()
    {
        // xdg-open stands here for the desktop's opener and notes what it is handed.
        var opened = Path.Combine(_dir, "opened.txt");
        // Each call appends its first argument as one line, so every opened target can be checked.
        File.WriteAllText(Path.Combine(_dir, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
        // Waits for chmod so the script is executable before any link is clicked.
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(_dir, "xdg-open")).WaitForExit();
        var oldPath = Environment.GetEnvironmentVariable("PATH");
        // Put first so this folder's xdg-open is found before any other. The ":" separator assumes
        // a Unix PATH.
        Environment.SetEnvironmentVariable("PATH", _dir + ":" + oldPath);
        try
        {
            ClickLink(Find<LinkLabel>(_view, "linkLabelInfo"));
            ClickLink(Find<LinkLabel>(_view, "linkLabelSupport"));
            // The opener runs as a separate process and may write late, so this polls for up to 10
            // s until both lines are there.
            for (var until = DateTime.Now.AddSeconds(10); (!File.Exists(opened) || File.ReadAllLines(opened).Length < 2) && DateTime.Now < until;)
            {
                Thread.Sleep(50);
            }
            // The two openings can finish in either order. Sorting on a bool descending puts the
            // https line first.
            Assert.Equal(new[] { "https://www.portal.example/webportal/downloads/Firewall-Openings.html", "mailto:support@vendor.example" },
                File.ReadAllLines(opened).OrderByDescending(l => l.StartsWith("https")));
        }
        finally
        {
            // Restored even when the test fails, as PATH is shared by the whole process.
            Environment.SetEnvironmentVariable("PATH", oldPath);
        }
    }

    [Fact]
    public void SupportWizardButtonOpensTheWizard()
    {
        AnswerModal<SupportWizardView>(() => Find<Button>(_view, "btnStartSupportWizard").PerformClick(), wizard => wizard.Close());
    }
}
