using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JALVIVIK.VPN.TAP.Modules;
using JALVIVIK.VpnTap.Modules;
using Microsoft.Win32;
using VpnTap;
using WinStubs;
using Xunit;

namespace Tests.VpnTap;

/// <summary>
/// TapRepair's modes as its Main runs them (new TapManager(), then one call), on the adapter stand-ins: the
/// adapters live in the Mono-emulated registry, so each test removes the ones it made and its CurrentTapName.txt.
/// </summary>
public class TapManagerTests : IDisposable
{
    /// <summary>
    /// Static field initialisers run before the static constructor body, so this path is built
    /// before the separator is added; its own "/" keeps the path valid either way.
    /// </summary>
    static readonly string SettingsFile = AppDomain.CurrentDomain.BaseDirectory + "/CurrentTapName.txt";
    /// <summary>
    /// Dispose removes only the adapters that are not in this snapshot.
    /// </summary>
    readonly HashSet<string> before = new HashSet<string>(NetAdapterKeys.All().Select(a => a.Guid));

    static TapManagerTests()
    {
        // TapFactory appends "VPN/..." to the program folder, which ends with a separator when a program starts;
        // the test domain Mono gives xunit has its folder without one.
        if (!AppDomain.CurrentDomain.BaseDirectory.EndsWith("/"))
        {
            // SetupInformationNoCopy is not public and is reached by reflection. Setting
            // ApplicationBase on it changes BaseDirectory for the whole test domain.
            var setup = (AppDomainSetup)typeof(AppDomain)
                .GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(AppDomain.CurrentDomain);
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory + "/";
        }
    }

    public TapManagerTests()
    {
        // Each test starts without a settings file, so no earlier name can be adopted as in the
        // old-settings-file test.
        File.Delete(SettingsFile);
    }

    public void Dispose()
    {
        foreach (NetAdapter a in NetAdapterKeys.All().Where(a => !before.Contains(a.Guid)))
            NetAdapterKeys.Remove(a);
        File.Delete(SettingsFile);
    }

    /// <summary>
    /// The TAP description and component id make the adapter count as a TAP adapter. The rename is
    /// asserted so that a failed rename cannot quietly change the scenario.
    /// </summary>
    static NetAdapter AddTap(string name = null, string version = NetAdapterKeys.TapDriverVersion)
    {
        NetAdapter a = NetAdapterKeys.Add(NetAdapterKeys.TapDescription, NetAdapterKeys.TapComponentId, version);
        if (name != null)
            Assert.True(NetAdapterKeys.Rename(a, name));
        return a;
    }

    static NetAdapter Get(string guid) => NetAdapterKeys.All().SingleOrDefault(a => a.Guid == guid);

    [Fact]
    public void CheckReportsVersionThenNameThenActiveState()
    {
        // This holds only while no TAP adapter exists when the test starts.
        Assert.Equal(TapStatus.NO_TAP_FOUND, new TapManager().Check());

        NetAdapter own = AddTap("Ethernet 91", "9.0.0.9");
        NetAdapterKeys.SetEnabled(own, false);
        TapSettings.CurrentTapAdapterGuid = own.Guid;
        // The version is checked before the name, and the name before the enabled state. Each
        // following step fixes one problem so the next status can show.
        Assert.Equal(TapStatus.TAP_VERSION_INVALID, new TapManager().Check());

        NetAdapterKeys.SetDriverVersion(own, NetAdapterKeys.TapDriverVersion);
        Assert.Equal(TapStatus.TAP_NAME_NOT_FOUND, new TapManager().Check());

        NetAdapterKeys.Rename(own, TapSettings.TapName);
        Assert.Equal(TapStatus.TAP_FOUND_BUT_INACTIVE, new TapManager().Check());

        NetAdapterKeys.SetEnabled(own, true);
        Assert.Equal(TapStatus.TAP_OK, new TapManager().Check());
    }

    [Fact]
    public void RepairInstallsNamesAndClaimsAnAdapterFromNothing()
    {
        // A TAP adapter under another name is not claimed, so repair installs a new one.
        AddTap("Ethernet 92"); // another product's adapter stays untouched

        Assert.Equal(TapRepairStatus.TAP_OK, new TapManager().CheckAndRepair());

        NetAdapter own = Get(TapSettings.CurrentTapAdapterGuid);
        Assert.NotNull(own);
        Assert.False(before.Contains(own.Guid));
        Assert.Equal(TapSettings.TapName, own.ConnectionName);
        Assert.True(own.Enabled);
        Assert.Equal(TapSettings.TapName, TapSettings.CurrentTapName);
        Assert.Equal(TapStatus.TAP_OK, new TapManager().Check());
        Assert.Contains(NetAdapterKeys.All(), a => a.ConnectionName == "Ethernet 92");
    }

    [Fact]
    public void RepairUpdatesRenamesAndEnablesTheOwnAdapterInOneRun()
    {
        NetAdapter own = AddTap("Ethernet 93", "9.0.0.9");
        NetAdapterKeys.SetEnabled(own, false);
        TapSettings.CurrentTapAdapterGuid = own.Guid;
        int count = NetAdapterKeys.All().Count;

        Assert.Equal(TapRepairStatus.TAP_OK, new TapManager().CheckAndRepair());

        own = Get(own.Guid);
        Assert.Equal(NetAdapterKeys.TapDriverVersion, own.DriverVersion);
        Assert.Equal(TapSettings.TapName, own.ConnectionName);
        Assert.True(own.Enabled);
        // An unchanged count means the driver was updated in place and nothing was installed.
        Assert.Equal(count, NetAdapterKeys.All().Count);
    }

    [Fact]
    public void RepairAdoptsTheAdapterOfAnOldSettingsFileInsteadOfInstalling()
    {
        NetAdapter old = AddTap(TapSettings.TapName);
        // The file holds only a name and no guid. Repair finds the adapter by that name and
        // records its guid instead of installing one.
        File.WriteAllText(SettingsFile, TapSettings.TapName);
        int count = NetAdapterKeys.All().Count;

        Assert.Equal(TapRepairStatus.TAP_OK, new TapManager().CheckAndRepair());

        Assert.Equal(old.Guid, TapSettings.CurrentTapAdapterGuid);
        Assert.Equal(count, NetAdapterKeys.All().Count);
    }

    [Fact]
    public void RepairFallsBackToANumberedNameWhenTheBaseNameIsTaken()
    {
        // Another adapter already holds the base name, so the own adapter receives the " #2"
        // suffix.
        AddTap(TapSettings.TapName);
        NetAdapter own = AddTap("Ethernet 94");
        TapSettings.CurrentTapAdapterGuid = own.Guid;

        Assert.Equal(TapRepairStatus.TAP_OK, new TapManager().CheckAndRepair());

        Assert.Equal(TapSettings.TapName + " #2", Get(own.Guid).ConnectionName);
        Assert.Equal(TapSettings.TapName + " #2", TapSettings.CurrentTapName);
    }

    [Fact]
    public void RepairGivesUpWhenAnUpdateLeavesTheVersionTooOld()
    {
        // A required version above the bundled driver: the update succeeds but changes nothing.
        string awcp = IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node\AWCP\Client" : @"SOFTWARE\AWCP\Client";
        NetAdapter own = AddTap(TapSettings.TapName);
        TapSettings.CurrentTapAdapterGuid = own.Guid;
        string[] levels = awcp.Split('\\');
        // This is the first level of the path that did not exist before the test, or null if all
        // levels existed. It decides what finally removes.
        string created = Enumerable.Range(1, levels.Length).Select(n => string.Join("\\", levels.Take(n))).FirstOrDefault(k =>
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(k))
                return key == null;
        });
        // Registry.SetValue creates any missing keys, which is why the first missing level is
        // recorded above.
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + awcp, "RequiredTapVersion", "99.0.0.0");
        try
        {
            Assert.Equal(TapRepairStatus.TAP_UPDATE_FAILED, new TapManager().CheckAndRepair());
        }
        finally
        {
            if (created == null)
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(awcp, true))
                    key.DeleteValue("RequiredTapVersion", false);
            else
                Registry.LocalMachine.DeleteSubKeyTree(created, false);
        }
    }

    [Fact]
    public void TapCheckEndsWithErrorWithoutOpenVpnAndPassesOverAnAdapterWithoutVersion()
    {
        // StartCheck's loop ends the process on the state, so the check is called as the loop calls it.
        TapCheck check = new TapCheck(TapSettings.TapName, TapSettings.RequiredTapVersion);
        // No OpenVPN path is registered yet, so the check ends in ERROR.
        check.CheckAdapters();
        Assert.Equal(TapCheckState.ERROR, check.CheckState);

        // The adapter with an empty version is passed over, and the versioned one is renamed.
        AddTap("Ethernet 98", "");
        NetAdapter tap = AddTap("Ethernet 99");
        // Only this registered path lets the check get past the ERROR seen above. The whole key
        // tree is removed in finally.
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\velretro\OpenVPN", "Path", @"C:\Program Files\OpenVPN");
        try
        {
            check = new TapCheck(TapSettings.TapName, TapSettings.RequiredTapVersion);
            check.CheckAdapters();
            Assert.Equal(TapCheckState.REPAIRED, check.CheckState);
            Assert.Equal(TapSettings.TapName, Get(tap.Guid).ConnectionName);
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\velretro", false);
        }
    }

    [Fact]
    public void CleanUpRemovesTheOwnWorkingAdapterAndItsOwnership()
    {
        NetAdapter foreign = AddTap("Ethernet 95");
        // Repair creates an own adapter and leaves the foreign one in place.
        Assert.Equal(TapRepairStatus.TAP_OK, new TapManager().CheckAndRepair());
        string own = TapSettings.CurrentTapAdapterGuid;

        new TapManager().CleanUp();

        Assert.Null(Get(own));
        Assert.NotNull(Get(foreign.Guid));
        // Ownership is cleared to an empty string, not to null.
        Assert.Equal("", TapSettings.CurrentTapAdapterGuid);
    }

    [Fact]
    public void CleanUpAllRemovesOwnedAndOwnNamedAdaptersOnly()
    {
        NetAdapter own = AddTap("Ethernet 96");
        TapSettings.CurrentTapAdapterGuid = own.Guid;
        // The base name with a number suffix counts as own, even though no guid is recorded for
        // it.
        NetAdapter leftover = AddTap(TapSettings.TapName + " #3");
        // This one is neither owned nor numbered after the base name, and it must stay.
        NetAdapter excluded = AddTap("Talk2M-eCatcher");
        NetAdapter foreign = AddTap("Ethernet 97");

        new TapManager().CleanUpAll();

        Assert.Null(Get(own.Guid));
        Assert.Null(Get(leftover.Guid));
        Assert.NotNull(Get(excluded.Guid));
        Assert.NotNull(Get(foreign.Guid));
        Assert.Equal("", TapSettings.CurrentTapAdapterGuid);
    }
}
