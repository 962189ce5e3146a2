namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// UNKOWN is first and therefore the default value 0, so an unset error reads as unknown, not
    /// OK.
    /// </summary>
    public enum WwhError
    {
        UNKOWN,
        OK,
        WWH_DNS_FAILED,
        PROXY_DNS_FAILED,
        PROXY_AUTH_FAILED,
        PROXY_CONNECT_FAILED,
        CONNECT_FAILED,
        CONNECT_TIMEOUT,
        AUTH_FAILED,
        SC_CRITICAL,
        NO_USER_FOUND,
        WWH_SERVER_ERROR,
        TRUST_FAILURE,
        CALL_ERROR,
        WWHOK,
        WWH_RET_ERR,
        WWH_ISDOINGSTH,
        PROXY_NEGOTIATION_ERROR,
        DNS_FAILED,
        SSL_CONNECTION
    }
}
