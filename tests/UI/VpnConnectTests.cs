using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client;
using JALVIVIK.VPN.Client.Models;
using JALVIVIK.VPN.Client.UserInterface;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Wwh;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using Microsoft.Win32;
using Tests.VPN;
using WwhServer;
using Xunit;
using AppContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

/// <summary>
/// The UI's connect jobs through AppContext and its VpnClient, on the openvpn stand-in with the
/// stand-in's server mode as the VPN server.
/// </summary>
[Collection("VPN")]
public class VpnConnectTests : IDisposable
{
    private readonly string userDataFile = Path.Combine(Path.GetTempPath(), "ui-" + Guid.NewGuid().ToString("N"), "userdata.json");
    /// <summary>
    /// Tests overwrite OVPID through OVProcessCleanup, so the prior value is kept for Dispose to
    /// restore.
    /// </summary>
    private readonly object savedProcessId = Registry.GetValue(BLXCRegistry.GetUserKeyName(), "OVPID", null);
    /// <summary>
    /// Status changes queue here in order. WaitFor consumes every change up to the one it wants.
    /// </summary>
    private readonly BlockingCollection<VPNStatusChangedEventArg> pending = new();
    private readonly ClientErrorHandler errors;
    private readonly AppContext appContext;
    private Process vpnServer;

    public VpnConnectTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(userDataFile));
        File.WriteAllText(userDataFile, "{\"UserDataList\":[{\"Username\":\"Profil 1\",\"AuthenticationType\":1,\"CertificateCommonName\":\"Test User\",\"isSelected\":true}]}");
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Settings:OpenVpnPath"] = VpnEngineTests.OpenVpnPath,
            ["Settings:TapAdapterName"] = "BLX-TAP",
        }).Build();
        errors = new ClientErrorHandler(configuration);
        appContext = new AppContext(configuration, errors, new UserDataStore(userDataFile));
        appContext.VPNStatusChangedEventHandler += pending.Add;
    }

    public void Dispose()
    {
        // The engine is stopped and awaited before the server is killed and the folder deleted.
        appContext.DisconnectVpn();
        appContext.VpnClient.Engine.WaitForStop(10000);
        vpnServer?.Kill();
        vpnServer?.Dispose();
        Directory.Delete(Path.GetDirectoryName(userDataFile), true);
        // Null means there was no value before, so the one the tests wrote is removed.
        if (savedProcessId == null)
            Registry.CurrentUser.OpenSubKey(@"Software\AWCP\Client", true)?.DeleteValue("OVPID", false);
        else
            Registry.SetValue(BLXCRegistry.GetUserKeyName(), "OVPID", savedProcessId);
    }

    [Fact]
    public void ConnectShowsTheAddressAndTrafficAndDisconnectEndsOpenVpn()
    {
        // Nothing listens on the first, free port, so the connect must go on to the second,
        // running server.
        appContext.VpnServerList = new List<VpnServerListDto> { Server(VpnEngineTests.FreePort()), Server(StartVpnServer()) };

        appContext.ConnectVpn();
        WaitFor(VpnConnectionState.CONNECTED);

        VPNConnectionState connection = appContext.VpnClient.Engine.CurrentState;
        Assert.Equal("10.8.0.2", connection.ClientIp);
        Assert.Null(errors.GetCurrentError());
        int processId = OVProcessCleanup.ReadID();
        Assert.False(Process.GetProcessById(processId).HasExited);
        Stopwatch watch = Stopwatch.StartNew();
        // The traffic counters can lag behind CONNECTED, so this polls for up to 15 s.
        while (appContext.VpnClient.Engine.CurrentState.ReceivedBytes == 0 && watch.Elapsed < TimeSpan.FromSeconds(15))
            Thread.Sleep(200);
        Assert.True(appContext.VpnClient.Engine.CurrentState.ReceivedBytes > 0 && appContext.VpnClient.Engine.CurrentState.SendBytes > 0);

        appContext.DisconnectVpn();
        WaitFor(VpnConnectionState.EXITED);
        Assert.True(HasEnded(processId));
    }

    [Fact]
    public void NoReachableServerShowsTheConnectError()
    {
        // Both ports are free with nothing listening, so every attempt fails.
        appContext.VpnServerList = new List<VpnServerListDto> { Server(VpnEngineTests.FreePort()), Server(VpnEngineTests.FreePort()) };

        appContext.ConnectVpn();
        // Two EXITING-to-DISCONNECTED changes must arrive before the error is read.
        WaitFor(VpnConnectionState.DISCONNECTED, VpnConnectionState.EXITING);
        WaitFor(VpnConnectionState.DISCONNECTED, VpnConnectionState.EXITING);

        ClientError error = errors.GetCurrentError();
        Assert.Equal(GenericText("VpnConnectFailed"), error?.Message);
        Assert.Equal(JALVIVIK.VPN.Client.UserInterface.Models.ClientErrorType.VPN, error.Type);
    }

    [Fact]
    public void ASecondConnectEndsTheFirstConnectionAndItsOpenVpn()
    {
        appContext.VpnServerList = new List<VpnServerListDto> { Server(StartVpnServer()) };
        appContext.ConnectVpn();
        WaitFor(VpnConnectionState.CONNECTED);
        int firstProcessId = OVProcessCleanup.ReadID();

        // Connecting directly on VpnClient while connected must end the first OpenVPN, not leave
        // two.
        appContext.VpnClient.Connect(appContext.VpnServerList);
        WaitFor(VpnConnectionState.CONNECTED);

        Assert.True(HasEnded(firstProcessId));
        Assert.NotEqual(firstProcessId, OVProcessCleanup.ReadID());
        Assert.Equal("10.8.0.3", appContext.VpnClient.Engine.CurrentState.ClientIp);
    }

    [Fact]
    public void ExitEndsTheRecordedOpenVpnProcessAndNoOtherProcess()
    {
        appContext.VpnServerList = new List<VpnServerListDto> { Server(StartVpnServer()) };
        appContext.ConnectVpn();
        WaitFor(VpnConnectionState.CONNECTED);
        int processId = OVProcessCleanup.ReadID();

        OVProcessCleanup.KillByID();

        WaitFor(VpnConnectionState.EXITED);
        Assert.True(HasEnded(processId));
        // After the kill the recorded id reads as -1.
        Assert.Equal(-1, OVProcessCleanup.ReadID());

        // An unrelated process recorded as the id must survive KillByID. It is killed here by
        // hand.
        using var other = Process.Start("sleep", "30");
        OVProcessCleanup.WriteID(other.Id);
        OVProcessCleanup.KillByID();
        Assert.False(other.HasExited);
        other.Kill();
    }

    [Fact]
    public void RemoteStartAndStopFromTheManagementServerDriveTheVpnAsTheButtonDoes()
    {
        var data = Path.Combine(Path.GetDirectoryName(userDataFile), "wwh-data.json");
        File.WriteAllText(data, "{ \"serverDelay\": 1, \"clientDelay\": 1, \"retryBeforeWait\": 1, \"waitingPeriod\": 1, \"minClientVersion\": \"\", \"user\": { \"login\": \"jdoe\" }, "
            + "\"vpnServers\": [ { \"Name\": \"Local\", \"Ip\": \"127.0.0.1\", \"Dns\": \"localhost\", \"Protocol\": \"tcp\", \"Port\": " + StartVpnServer() + " } ] }");
        using var server = new StandInServer(new WwhState(data), 0);
        server.Start();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Settings:WwhServer"] = server.BaseUrl + "wwh3/",
            ["Settings:OpenVpnPath"] = VpnEngineTests.OpenVpnPath,
        }).Build();
        // The program's own service registrations, with the user data of this test.
        var services = ((ServiceCollection)typeof(AppContext).Assembly.GetType("JALVIVIK.VPN.Client.UserInterface.Program")
            .GetMethod("AddServices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { configuration }))
            .AddSingleton(new UserDataStore(userDataFile)).BuildServiceProvider();
        // Disposes the provider when the test ends.
        using var _ = services;
        var remoteContext = services.GetRequiredService<AppContext>();
        remoteContext.VPNStatusChangedEventHandler += pending.Add;
        var wwhClient = services.GetRequiredService<WwhClientFactory>().Create();
        try
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The server list arrives from the management server in the background. A start before
            // it arrives would have nothing to connect to.
            while (remoteContext.VpnServerList.Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(15))
                Thread.Sleep(100);
            server.State.QueueTask("process_action", "start_vpn", null);
            WaitFor(VpnConnectionState.CONNECTED);
            Assert.Equal("10.8.0.2", remoteContext.VpnClient.Engine.CurrentState.ClientIp);

            server.State.QueueTask("process_action", "stop_vpn", null);
            WaitFor(VpnConnectionState.EXITED);
            watch.Restart();
            // The answers can lag behind EXITED, so this waits for both.
            while (server.State.Snapshot()["results"].Count() < 2 && watch.Elapsed < TimeSpan.FromSeconds(15))
                Thread.Sleep(100);
            // The answer field is read under either casing, "data" or "Data".
            Assert.Equal(new[] { "ok", "ok" }, server.State.Snapshot()["results"].Select(result => (string)(result["data"] ?? result["Data"])));
        }
        finally
        {
            // The management client is stopped before the VPN is ended, so no queued request acts
            // during cleanup.
            wwhClient.Stop();
            remoteContext.DisconnectVpn();
            remoteContext.VpnClient.Engine.WaitForStop(10000);
        }
    }

    internal static string GenericText(string name)
    {
        // Looks the text up under the current UI culture, so the expectation follows the active
        // language.
        return new ResourceManager("JALVIVIK.VPN.Client.UserInterface.Resources.Languages.GenericContentsRsrc", typeof(AppContext).Assembly).GetString(name);
    }

    /// <summary>
    /// GetProcessById throws ArgumentException when no such process runs, which counts as ended.
    /// </summary>
    private static bool HasEnded(int processId)
    {
        try
        {
            return Process.GetProcessById(processId).HasExited;
        }
        catch (ArgumentException)
        {
            return true;
        }
    }

    /// <summary>
    /// Skips changes that do not match. The 30 s limit applies to each take, not to the whole wait.
    /// </summary>
    private void WaitFor(VpnConnectionState newState, VpnConnectionState? oldState = null)
    {
        while (pending.TryTake(out VPNStatusChangedEventArg arg, TimeSpan.FromSeconds(30)))
        {
            if (arg.NewStatus == newState && (oldState == null || arg.OldStatus == oldState))
                return;
        }
        Assert.Fail($"no change to {newState}");
    }

    private static VpnServerListDto Server(int port)
    {
        return new VpnServerListDto { Name = "server " + port, Dns = "localhost", Port = port, Protocol = "tcp", Config = "" };
    }

    private int StartVpnServer()
    {
        // The process is kept so Dispose can kill it.
        vpnServer = VpnEngineTests.StartVpnServer(out int port);
        return port;
    }
}
