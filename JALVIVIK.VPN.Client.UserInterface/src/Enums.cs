/*
 * Declares value types for the client UI: client kinds, error categories and priorities,
 * installation state codes, authentication kinds, and a struct that groups VPN connection settings
 * such as servers, proxy and credentials.
 */
namespace JALVIVIK.VPN.Client.UserInterface
{
    public enum ClientType
    {
        BLX,
        BLXE,
        ULINK
    }
}

namespace JALVIVIK.VPN.Client.UserInterface.Models
{
    public enum ClientErrorType
    {
        VPN,
        WWH,
        CLIENT
    }
    /// <summary>
    /// With no explicit values the levels run from low = 0 to critical = 3, so comparing them as
    /// numbers orders them by rising priority.
    /// </summary>
    public enum ClientErrorPriority
    {
        low,
        medium,
        high,
        critical
    }
    /// <summary>
    /// ADVERTISED and REMOVED both equal 1, so a value of 1 matches either name and cannot tell the
    /// two apart.
    /// </summary>
    public enum InstallState
    {
        INSTALLSTATE_NOTUSED = -7,
        INSTALLSTATE_BADCONFIG = -6,
        INSTALLSTATE_INCOMPLETE = -5,
        INSTALLSTATE_SOURCEABSENT = -4,
        INSTALLSTATE_MOREDATA = -3,
        INSTALLSTATE_INVALIDARG = -2,
        INSTALLSTATE_UNKNOWN = -1,
        INSTALLSTATE_BROKEN = 0,
        INSTALLSTATE_ADVERTISED = 1,
        INSTALLSTATE_REMOVED = 1,
        INSTALLSTATE_ABSENT = 2,
        INSTALLSTATE_LOCAL = 3, 
        INSTALLSTATE_SOURCE = 4, 
        INSTALLSTATE_DEFAULT = 5
    }

    /// <summary>
    /// As a struct, a copy duplicates every field, but strRemoteServers is an array reference, so
    /// the copy still shares its elements.
    /// </summary>
    public struct VPNClientParameters
    {
        #region Class Members 
        public string[] strRemoteServers;       // The array with remote servers
        public string m_strCertCA;              // Certificate Authority
        public string m_strTlsAuthKey;
        public bool bProxy;                     // with proxy
        public bool bRetry;                     // Client Retry
        public string strProxyNameIP;           // ProxyName or IP
        public string strProxyPort;             // ProxyPort
        public string strUsername;              // Username
        public string strPassword;              // Password
        public string strMethod;                // Method
        public string strVerbose;               // Verbose Level
        public string strLogFile;               // Path to Logfile
        #endregion
    }

    public enum AuthenticationType
    {
        Unkown = -1,
        Smartcard = 0,
        SoftwareCertificate = 1
    }
}
