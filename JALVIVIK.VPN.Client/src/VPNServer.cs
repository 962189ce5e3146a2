/*
 * Read-only description of one VPN server endpoint: host name, IP, port, protocol, a parameter
 * string, id and display name. All are kept as strings exactly as passed to the constructor.
 * Nothing is parsed or checked, so a port like "443" stays text and null arguments read back as
 * null. The address, port and protocol checks in VpnServerConfigSanitizer apply to
 * VpnServerListDto entries, not to this class.
 */
namespace JALVIVIK.VPN.Client
{
    public class VPNServer
    {
        private string host = "";
        private string ip = "";
        private string port = "";
        private string protocol = "";
        private string parameter = "";
        private string id = "";
        private string name = "";

        public VPNServer(string host, string ip,
                         string port,
                         string protocol,
                         string parameter,
                         string id,
                         string name)
        {
            this.host = host;
            this.ip = ip;
            this.port = port;
            this.protocol = protocol;
            this.parameter = parameter;
            this.id = id;
            this.name = name;
        }

        public string Host
        {
            get
            {
                return host;
            }
        }

        public string IP
        {
            get
            {
                return ip;
            }
        }

        public string Port
        {
            get
            {
                return port;
            }
        }

        public string Protocol
        {
            get
            {
                return protocol;
            }
        }

        public string Parameter
        {
            get
            {
                return parameter;
            }
        }

        public string ID
        {
            get
            {
                return id;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }
    }
}
