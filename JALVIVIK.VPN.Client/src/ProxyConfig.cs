/*
 * Holds proxy settings. The constructor stores five strings as given, and read-only properties
 * return them unchanged. Nothing is parsed or validated, so the port stays text, and null or empty
 * arguments reach the getters as they were passed.
 */
namespace JALVIVIK.VPN.Client
{
    public class ProxyConfig
    {
        /// <summary>
        /// The empty-string initializers are always overwritten by the constructor, so a null
        /// argument still reads back as null.
        /// </summary>
        private string server = "";
        private string port = "";
        private string authMethod = "";
        private string user = "";
        private string password = "";

        public ProxyConfig(string server,
                           string port,
                           string authMethod,
                           string user,
                           string password)
        {
            this.server = server;
            this.port = port;
            this.authMethod = authMethod;
            this.user = user;
            this.password = password;
        }

        public string Server
        {
            get
            {
                return server;
            }
        }

        public string Port
        {
            get
            {
                return port;
            }
        }

        public string AuthMethod
        {
            get
            {
                return authMethod;
            }
        }

        public string User
        {
            get
            {
                return user;
            }
        }

        public string Password
        {
            get
            {
                return password;

            }
        }
    }
}
