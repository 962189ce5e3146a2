using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client;
using JALVIVIK.VPN.Client.Models;
using Xunit;

namespace Tests.VPN;

/// <summary>
/// The connect jobs as the UI's VpnClient runs them (SetContext, subscribe, StartVPN, StopVPN),
/// on the openvpn stand-in, with the stand-in's server mode as the VPN server.
/// </summary>
[Collection("VPN")]
public class VpnEngineTests : IDisposable
{
    /// <summary>
    /// This executable is shared with the state machine tests and with StartVpnServer, and Dispose
    /// never deletes it.
    /// </summary>
    internal static readonly string OpenVpnPath = Path.Combine(Path.GetDirectoryName(typeof(VpnEngineTests).Assembly.Location), "openvpn.exe");

    /// <summary>
    /// Events arrive on the engine's threads. WaitFor consumes pending, while states keeps the
    /// whole history for the asserts.
    /// </summary>
    private readonly BlockingCollection<VPNStatusChangedEventArg> pending = new();
    private readonly ConcurrentQueue<VpnConnectionState> states = new();
    private readonly ConcurrentQueue<JALVIVIK.VPN.Client.ErrorType> errors = new();
    private Process vpnServer;
    private string openVpnPath = OpenVpnPath;

    public void Dispose()
    {
        // Disposing a Process does not end it, so the server is killed first.
        vpnServer?.Kill();
        vpnServer?.Dispose();
        // The path differs only when a test has written its own wrapper script in the temp folder.
        if (openVpnPath != OpenVpnPath)
            File.Delete(openVpnPath);
    }

    [Fact]
    public void ConnectsThroughTheFirstReachableServerCountsBytesAndStops()
    {
        vpnServer = StartVpnServer(out int port);
        // Nothing listens on the first port. Its attempt fails and the engine goes on to the
        // second server, which is why CONNECTING appears twice.
        VPNEngine engine = Start(Server(FreePort()), Server(port));

        WaitFor(VpnConnectionState.CONNECTED);
        VpnConnectionState[] seen = states.ToArray();
        Assert.Equal(2, seen.Count(s => s == VpnConnectionState.CONNECTING));
        // Only the states from the last CONNECTING on are compared; the failed attempt before it
        // is left out.
        Assert.Equal("CONNECTING AUTHENTICATING GET_CONFIG ASSIGN_IP CONNECTED_WAIT_BC CONNECTED",
            string.Join(" ", seen.Skip(Array.LastIndexOf(seen, VpnConnectionState.CONNECTING))));
        Assert.Equal(port, engine.GetCurrentServer.Port);
        Assert.Equal("10.8.0.2", engine.CurrentState.ClientIp);
        Assert.Equal("10.8.0.1", engine.CurrentState.ServerIp);
        Assert.Equal(VpnError.OK, engine.GetLastError());

        Stopwatch watch = Stopwatch.StartNew();
        // Byte counters stay at zero until a traffic report arrives, so the test polls for up to
        // 15 s.
        while (engine.CurrentState.ReceivedBytes == 0 && watch.Elapsed < TimeSpan.FromSeconds(15))
            Thread.Sleep(200);
        Assert.True(engine.CurrentState.ReceivedBytes > 0 && engine.CurrentState.SendBytes > 0);

        engine.StopVPN();
        WaitFor(VpnConnectionState.EXITED);
        Assert.Empty(errors);
    }

    [Fact]
    public void NoReachableServerEndsDisconnectedWithConnectFailed()
    {
        VPNEngine engine = Start(Server(FreePort()), Server(FreePort()));

        // Each server's failed attempt ends with EXITING to DISCONNECTED. Waiting twice covers
        // both servers, and the old state filters out any other DISCONNECTED.
        WaitFor(VpnConnectionState.DISCONNECTED, VpnConnectionState.EXITING);
        WaitFor(VpnConnectionState.DISCONNECTED, VpnConnectionState.EXITING);

        Assert.Equal(VpnError.CONNECT_FAILED, engine.GetLastError());
        Assert.Equal(VpnConnectionState.DISCONNECTED, engine.CurrentState.State);
        Assert.DoesNotContain(VpnConnectionState.AUTHENTICATING, states);
        Thread.Sleep(2000); // the run closes the second openvpn process
    }

    [Fact]
    public void ServerWithADeniedOptionStartsNoOpenVpn()
    {
        VpnServerListDto server = Server(FreePort());
        // --up is rejected when the options are built. No process starts, no error callback is
        // raised, and the last error stays UNKOWN.
        server.Config += " --up /bin/sh";
        VPNEngine engine = Start(server);

        WaitFor(VpnConnectionState.DISCONNECTED);
        // The pause lets any late event arrive before the exact state list is checked.
        Thread.Sleep(1000);

        Assert.Equal("DISCONNECTED", string.Join(" ", states));
        Assert.Empty(errors);
        Assert.Equal(VpnError.UNKOWN, engine.GetLastError());
    }

    [Fact]
    public void OpenVpnEndingBeforeItsManagementInterfaceAnswersGoesOnWithTheNextServer()
    {
        vpnServer = StartVpnServer(out int port);
        int badPort = FreePort();
        // an openvpn that ends at once on the first server's config, as on a config error
        openVpnPath = Path.Combine(Path.GetTempPath(), $"openvpn-{Guid.NewGuid():N}");
        // The pattern ends with a space after the port, so a port such as 1194 does not also match
        // 11940. Every other call runs the real executable under mono.
        File.WriteAllText(openVpnPath, $"#!/bin/sh\ncase \"$*\" in *\"--remote localhost {badPort} \"*) exit 1;; esac\nexec mono \"{OpenVpnPath}\" \"$@\"\n");
        // File.WriteAllText does not set the execute bit.
        Process.Start("chmod", $"+x \"{openVpnPath}\"").WaitForExit();
        VPNEngine engine = Start(Server(badPort), Server(port));

        WaitFor(VpnConnectionState.CONNECTED);
        Assert.Equal(port, engine.GetCurrentServer.Port);
        engine.StopVPN();
        WaitFor(VpnConnectionState.EXITED);
    }

    [Fact]
    public void SecondStartOnTheSameEngineHandlesEachLineOnce()
    {
        vpnServer = StartVpnServer(out int port);
        VPNEngine engine = Start(Server(port));
        WaitFor(VpnConnectionState.CONNECTED);
        engine.StopVPN();
        WaitFor(VpnConnectionState.EXITED);
        // The first run must have ended completely before the restart.
        Assert.True(engine.WaitForStop(10000));

        engine.StartVPN();
        WaitFor(VpnConnectionState.CONNECTED);
        // Drains the history so that only the states after the kill remain.
        while (states.TryDequeue(out _))
        {
        }
        // OpenVPN ends on its own: one DISCONNECTED from its SIGTERM line, then the run's EXITED
        Process.GetProcessById(engine.OpenVpnProcessId).Kill();
        WaitFor(VpnConnectionState.EXITED);
        // Any line handled twice would show as a doubled state in this exact sequence.
        Assert.Equal("DISCONNECTED EXITED", string.Join(" ", states));
    }

    private VPNEngine Start(params VpnServerListDto[] servers)
    {
        var engine = new VPNEngine();
        engine.SetContext(new VpnSessionContext("Test User", null, openVpnPath, "TAP-Windows", -1, servers.ToList()));
        engine.SubscribeVpnStatusChangedEvent(arg =>
        {
            states.Enqueue(arg.NewStatus);
            pending.Add(arg);
        });
        engine.SubscribeErrorCallbackEvent(arg => errors.Enqueue(arg.Error));
        engine.StartVPN();
        return engine;
    }

    private void WaitFor(VpnConnectionState newState, VpnConnectionState? oldState = null)
    {
        // The 30 s limit applies to each event, not to the whole wait. Events that do not match
        // are dropped from pending but stay in states.
        while (pending.TryTake(out VPNStatusChangedEventArg arg, TimeSpan.FromSeconds(30)))
        {
            if (arg.NewStatus == newState && (oldState == null || arg.OldStatus == oldState))
                return;
        }
        Assert.Fail($"no change to {newState}; states: {string.Join(", ", states)}");
    }

    private static VpnServerListDto Server(int port)
    {
        // tcp matches the --proto tcp of the server mode.
        return new VpnServerListDto { Name = "server " + port, Dns = "localhost", Port = port, Protocol = "tcp", Config = "--cipher AES-256-GCM" };
    }

    /// <summary>The openvpn stand-in's server mode on a free loopback port, once it is listening.</summary>
    internal static Process StartVpnServer(out int port)
    {
        port = FreePort();
        var server = Process.Start(new ProcessStartInfo(OpenVpnPath, $"--server 10.8.0.0 255.255.255.0 --proto tcp --port {port}")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        // Clients must not start before the server listens. If the output ends first, ReadLine
        // returns null and the loop stops anyway.
        while (server.StandardOutput.ReadLine() is string line && !line.Contains("Initialization Sequence Completed"))
        {
        }
        return server;
    }

    internal static int FreePort()
    {
        // Port 0 lets the system pick a port. The listener is stopped again, so nothing listens
        // there until someone binds it, which also makes it an unreachable server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
