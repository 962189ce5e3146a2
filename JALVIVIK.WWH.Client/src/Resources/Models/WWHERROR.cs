namespace JALVIVIK.WWH.Client.Resources.Models
{
    /// <summary>
    /// Conains WWH Error modes
    /// </summary>
    public enum WWHERROR
    {
        /// <summary>
        /// Unknown
        /// </summary>
        UNKOWN = 0,
        /// <summary>
        /// Ok
        /// </summary>
        OK = 1,
        /// <summary>
        /// WWH-Server cannot be found
        /// </summary>
        WWH_DNS_FAILED = 2,
        /// <summary>
        /// Proxy-Server cannot be found
        /// </summary>
        PROXY_DNS_FAILED = 3,
        /// <summary>
        /// Proxy-auth failed
        /// </summary>
        PROXY_AUTH_FAILED = 4,
        /// <summary>
        /// Connect to WWH-Server failed
        /// </summary>
        CONNECT_FAILED = 5,
        /// <summary>
        /// Connect to WWH-Server timed out
        /// </summary>
        CONNECT_TIMEOUT = 6,
        /// <summary>
        /// WWH Authentification failed
        /// </summary>
        AUTH_FAILED = 7,
        /// <summary>
        /// The WWH Server returned an critical error. No support for this client.
        /// </summary>
        SC_CRITICAL = 8,
        /// <summary>
        /// No Userdata set in configuration
        /// </summary>
        NO_USER_FOUND = 9,
        /// <summary>
        /// WWH-Server returns status code 400
        /// </summary>
        WWH_SERVER_ERROR = 10,
        /// <summary>
        /// Another software interupted the connection during the TLS-Handshake process. 
        /// Maybe you have a other proxy or virus-scanner software that interrupt the communication, please check the installed software packages in the control panel.
        /// </summary>
        TRUST_FAILURE = 11,
        /// <summary>
        /// A error occured while calling a function
        /// </summary>
        CALL_ERROR = 12

    }
}
