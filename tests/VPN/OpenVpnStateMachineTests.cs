using JALVIVIK.VPN.Client;
using JALVIVIK.VPN.Client.Models;
using Xunit;

namespace Tests.VPN;

/// <summary>
/// Branches of OpenVPNConnection's state machine that the connect job does not pass, fed with
/// management lines through ControlState.
/// </summary>
[Collection("VPN")]
public class OpenVpnStateMachineTests
{
    private readonly List<VpnConnectionState> states = new();
    private readonly List<JALVIVIK.VPN.Client.ErrorType> errors = new();
    private readonly OpenVPNConnection connection;

    public OpenVpnStateMachineTests()
    {
        // No openvpn process is started here, so the path and the server list are never used;
        // every line goes straight to ControlState.
        connection = new OpenVPNConnection(new VpnSessionContext("Test User", null, VpnEngineTests.OpenVpnPath, "", -1, null));
        connection.SubscribeVpnStatusChangedEvent(arg => states.Add(arg.NewStatus));
        connection.SubscribeErrorCallbackEvent(arg => errors.Add(arg.Error));
        // These are the lines a fresh management interface sends up to the hold release, so each
        // test starts where the connect job would.
        Feed(">INFO:OpenVPN Management Interface Version 1 -- type 'help' for more info",
            "SUCCESS: real-time state notification set to ON",
            "SUCCESS: hold release succeeded");
    }

    [Fact]
    public void ResolveIsToleratedOnceAndResetsTheAttemptTheSecondTime()
    {
        // A first RESOLVE keeps the attempt alive but already records CONNECT_FAILED.
        Feed(">STATE:1,RESOLVE,,,,,,");
        Assert.Equal(VpnConnectionState.CONNECTING, connection.CurrentState.State);
        Assert.Equal(VpnError.CONNECT_FAILED, connection.GetLastError());

        // A second RESOLVE is taken as the retry failing as well, and the attempt is given up.
        Feed(">STATE:2,RESOLVE,,,,,,");
        Assert.Equal(VpnConnectionState.EXITING, connection.CurrentState.State);
    }

    /// <summary>
    /// Each row ends an attempt a different way: an init restart, a TLS error, or a CONNECTED line
    /// reporting ERROR. DISCONNECTED comes only after openvpn confirms the SIGTERM.
    /// </summary>
    [Theory]
    [InlineData(">STATE:1,RECONNECTING,init_instance,,,,,")]
    [InlineData(">STATE:1,AUTH,,,,,,", ">STATE:1,RECONNECTING,tls-error,,,,,")]
    [InlineData(">STATE:1,AUTH,,,,,,", ">STATE:1,GET_CONFIG,,,,,,", ">STATE:1,ASSIGN_IP,,10.8.0.6,,,,", ">STATE:1,CONNECTED,ERROR,10.8.0.6,,,,")]
    public void FailedAttemptIsReset(params string[] lines)
    {
        Feed(lines);
        Assert.Equal(VpnConnectionState.EXITING, connection.CurrentState.State);

        Feed("SUCCESS: signal SIGTERM thrown");
        Assert.Equal(VpnConnectionState.DISCONNECTED, connection.CurrentState.State);
    }

    [Fact]
    public void LostConnectionIsReleasedAndComesBackWithoutNewAddress()
    {
        Connect();
        // Only the transitions caused by the reconnect are compared.
        states.Clear();

        Feed(">HOLD:Waiting for hold release:10", "SUCCESS: hold release succeeded", ">STATE:2,RESOLVE,,,,,,",
            ">STATE:2,AUTH,,,,,,", ">STATE:2,GET_CONFIG,,,,,,", ">STATE:2,ASSIGN_IP,,10.8.0.6,,,,");

        // On the reconnect, ASSIGN_IP leads straight to CONNECTED, without the CONNECTED_WAIT_BC
        // step of the first connect.
        Assert.Equal("HOLDRELEASE2 CONNECTING AUTHENTICATING GET_CONFIG CONNECTED", string.Join(" ", states));
        Assert.Equal("10.8.0.6", connection.CurrentState.ClientIp);
        Assert.Equal(VpnError.OK, connection.GetLastError());
    }

    [Fact]
    public void ExitWhileConnectedDisconnects()
    {
        Connect();
        Feed(">STATE:3,EXITING,exit-with-notification,,,,,");
        Assert.Equal(VpnConnectionState.DISCONNECTED, connection.CurrentState.State);
    }

    [Fact]
    public void ConnectedLineOfUnknownLayoutLeavesTheAddressesEmpty()
    {
        // This CONNECTED line has one trailing field more than the one in Connect (nine fields
        // instead of eight). The state still moves on, but no address is read from it.
        Feed(">STATE:1,AUTH,,,,,,", ">STATE:1,GET_CONFIG,,,,,,", ">STATE:1,ASSIGN_IP,,10.8.0.6,,,,",
            ">STATE:1,CONNECTED,SUCCESS,10.8.0.6,192.0.2.1,1194,,,");
        Assert.Equal(VpnConnectionState.CONNECTED_WAIT_BC, connection.CurrentState.State);
        Assert.Equal("", connection.CurrentState.ClientIp);
    }

    [Theory]
    [InlineData(">FATAL:TAP adapter not found", JALVIVIK.VPN.Client.ErrorType.TapNotFound)]
    [InlineData(">FATAL:Cannot load certificate \"SUBJ:Test User\"", JALVIVIK.VPN.Client.ErrorType.CertificateNotFound)]
    [InlineData(">LOG:1,I,NETSH: C:\\Windows\\system32\\netsh.exe interface ip set address 1 dhcp", JALVIVIK.VPN.Client.ErrorType.StaticIpFound)]
    public void FatalAndAdapterMessagesRaiseErrors(string line, JALVIVIK.VPN.Client.ErrorType error)
    {
        Feed(line);
        // Assert.Single also fails if the same line raised its error twice.
        Assert.Equal(error, Assert.Single(errors));
    }

    private void Connect()
    {
        // CONNECTED is reached only after the bytecount confirmation. Before it the state stays
        // CONNECTED_WAIT_BC.
        Feed(">STATE:1,RESOLVE,,,,,,", ">STATE:1,AUTH,,,,,,", ">STATE:1,GET_CONFIG,,,,,,", ">STATE:1,ASSIGN_IP,,10.8.0.6,,,,",
            ">STATE:1,CONNECTED,SUCCESS,10.8.0.6,192.0.2.1,1194,,", "SUCCESS: bytecount interval changed");
        Assert.Equal(VpnConnectionState.CONNECTED, connection.CurrentState.State);
    }

    private void Feed(params string[] lines)
    {
        foreach (string line in lines)
            connection.ControlState(line);
    }
}
