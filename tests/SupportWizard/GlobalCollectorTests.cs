using JALVIVIK.SupportWizard.Collector;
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
        Assert.True(os == 0 && os < network && network < smartcard);
        Assert.Contains($"Processor Count: {Environment.ProcessorCount}", info);
        Assert.Contains("TotalVisibleMemorySize: ", info);
        Assert.DoesNotContain("=== IP Configuration ===", info);
        Assert.DoesNotContain("=== Routes ===", info);
        Assert.Contains("=== Smartcard Reader ===" + Environment.NewLine + "<Key Not Found>", info);
    }
}
