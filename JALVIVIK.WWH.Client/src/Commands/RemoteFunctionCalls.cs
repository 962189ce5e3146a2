/*
 * Remote function names as string constants; SetVmCnt and ShowVmMessage use mixed case while the
 * others are all lower case, so the spellings are not uniform.
 */
namespace JALVIVIK.WWH.Client.Commands
{
    public class RemoteFunctionCalls
    {
        public const string ADD_ROUTE = "addroute";
        public const string SHOW_MESSAGE = "showmessage";
        public const string SET_VM_COUNT = "SetVmCnt";
        public const string SHOW_VM_MESSAGE = "ShowVmMessage";
        public const string CONNECT_VPN = "connectvpn";
        public const string DISCONNECT_VPN = "disconnectvpn";
        public const string RECONNECT_VPN = "reconnectvpn";
        public const string START_XREMOTE = "startxremote";
        public const string DO_UPDATE = "doupdate";
    }
}
