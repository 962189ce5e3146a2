namespace JALVIVIK.VPN.Client
{
    /// <summary>
    /// ErrorType enum declares all known error types the client can have
    /// </summary>
    public enum ErrorType
    {
        AuthenticationFailed = 0,
        OpenVpnExited = 1,
        NoCertificate = 2,
        OpenVpnNotFound = 3,
        CAFileNotFound = 4,
        TapActivateFailed = 5,
        TapInstallFailed = 6,
        OpenVPNStartFailed = 7,
        NotInActiveConsoleSession = 8,
        TapNotFound = 9,
        CertificateNotFound = 10,
        StaticIpFound = 11
    }
}

namespace JALVIVIK.VPN.Client.Models
{
    /// <summary>
    /// ErrorType enum declares all known error types the client can have
    /// </summary>
    public enum ErrorType
    {
        AuthenticationFailed = 0,
        OpenVpnExited = 1,
        NoCertificate = 2,
        OpenVpnNotFound = 3,
        CAFileNotFound = 4,
        TapActivateFailed = 5,
        TapInstallFailed = 6,
        OpenVPNStartFailed = 7,
        NotInActiveConsoleSession = 8,
        TapNotFound = 9,
        CertificateNotFound = 10,
        StaticIpFound = 11
    }

    /// <summary>
    /// VpnConnectionState declares all known VPN connection states
    /// </summary>
    public enum VpnConnectionState
    {
        DISCONNECTED,
        HOLDRELEASE,
        HOLDRELEASE2,
        CONNECTING,
        AUTHENTICATING,
        GET_CONFIG,
        ASSIGN_IP,
        CONNECTED_WAIT_BC,
        CONNECTED,
        EXITING,
        EXITED,
        RUNNING,
        EXCEPTION,
        RECONNECT_TRIGGERED
    };

    /// <summary>
    /// UNKOWN is the first member and so the default value; the engine also returns it when there
    /// is no connection.
    /// </summary>
    public enum VpnError
    {
        UNKOWN,      // > unknown error
        OK,
        CONNECT_FAILED,// > common connection error
        AUTH_FAILED,   // > authentication error
        PROXY_AUTH_FAILED, // > proxy authentication error
        TAP_INVALID,       // > tap adapter error
    }
}
