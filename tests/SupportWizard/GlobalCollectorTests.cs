using JALVIVIK.SupportWizard.Collector;
using Microsoft.Win32;
using Xunit;

namespace Tests.SupportWizard;

public class GlobalCollectorTests
{
    [Fact]
    public void MissingSourcesLeaveTheOtherSectionsInPlace()
    {
        // Here there is no cmd.exe (ipconfig, route) and no smartcard reader key in the registry.
        var info = new GlobalCollector().CollectInformation();

        var os = info.IndexOf("== OS Information ==");
        var network = info.IndexOf("== Network Related Information ==");
        var smartcard = info.IndexOf("== Smartcard Related Information ==");
        // IndexOf gives -1 for a missing heading, which fails this ordering as well.
        Assert.True(os == 0 && os < network && network < smartcard);
        Assert.Contains($"Processor Count: {Environment.ProcessorCount}", info);
        Assert.Contains("TotalVisibleMemorySize: ", info);
        Assert.DoesNotContain("=== IP Configuration ===", info);
        Assert.DoesNotContain("=== Routes ===", info);
        // A missing reader key still gets its heading, followed by "<Key Not Found>". Missing
        // commands drop their heading entirely.
        Assert.Contains("=== Smartcard Reader ===" + Environment.NewLine + "<Key Not Found>", info);
    }

    [Fact]
    public void CspSectionListsTheProviders()
    {
        const string microsoft = @"SOFTWARE\Microsoft", provider = microsoft + @"\Cryptography\Defaults\Provider\Test Smart Card Provider";
        // Records whether SOFTWARE\Microsoft existed, so cleanup removes only what SetValue
        // created.
        bool existed;
        using (var key = Registry.LocalMachine.OpenSubKey(microsoft))
            existed = key != null;
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + provider, "Type", 1);
        try
        {
            var report = new SmartcardCollector().GetAll();

            // The search starts at the CSP heading so the match must come from that section.
            Assert.Contains(@"\Defaults\Provider\Test Smart Card Provider]", report.Substring(report.IndexOf("=== CSP ===")), StringComparison.OrdinalIgnoreCase);
        }
        finally
        {
            // With false, a tree already gone is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(existed ? provider : microsoft, false);
        }
    }
}
