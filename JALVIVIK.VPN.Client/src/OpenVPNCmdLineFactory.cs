using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using Serilog;

namespace JALVIVIK.VPN.Client
{
    /// <summary>
    /// Builds the openvpn command line for the context's current server: the options this client
    /// owns (remote, management interface, certificate, adapter, proxy, shaper) followed by the
    /// server's own options as VpnServerConfigSanitizer rebuilds them. The management interface
    /// listens on a free loopback port and is guarded by a password file.
    /// </summary>
    public class OpenVPNCmdLineFactory
    {
        private static ILogger log = Log.ForContext(typeof(OpenVPNCmdLineFactory));

        private static readonly string mgmtPasswordFile = Path.Combine(Path.GetTempPath(), $"awcp-mgmt-{Guid.NewGuid():N}.tmp");
        private static readonly string passwordFile = Path.Combine(Path.GetTempPath(), $"awcp-proxy-{Guid.NewGuid():N}.tmp");

        VpnSessionContext context = null;

        public OpenVPNCmdLineFactory(VpnSessionContext context)
        {
            this.context = context;
        }

        public static string ManagementIP { get; } = "127.0.0.1";

        /// <summary>
        /// Chosen anew for every command line, so a port left busy by another program is never used.
        /// </summary>
        public static int ManagementPort { get; private set; }

        /// <summary>
        /// Written to the management password file and sent first on the management socket.
        /// </summary>
        public static string MgmtPassword { get; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Empty when there is no server or the password files cannot be written; throws
        /// InvalidVpnServerConfigException when the server's options are rejected.
        /// </summary>
        public string GetCmdLine()
        {
            VpnServerListDto server = context.CurrentServer;
            if (server == null)
                return "";

            string serverOptions = new VpnServerConfigSanitizer().BuildServerOptions(server);
            string host = string.IsNullOrWhiteSpace(server.Dns) ? server.Ip : server.Dns;

            var cmd = new StringBuilder("--client --dev tun");
            if (context.NetworkAdapter != "")
                cmd.Append(" --dev-node ").Append(Quote(context.NetworkAdapter));
            cmd.Append(" --proto ").Append(server.Protocol.ToLowerInvariant());
            cmd.Append(" --remote ").Append(host).Append(' ').Append(server.Port);
            if (!string.IsNullOrEmpty(context.CommonName))
                cmd.Append(" --cryptoapicert ").Append(Quote("SUBJ:" + context.CommonName));

            try
            {
                ProxyConfig proxy = context.Proxy;
                if (proxy != null && !string.IsNullOrEmpty(proxy.Server))
                {
                    cmd.Append(" --http-proxy ").Append(proxy.Server).Append(' ').Append(proxy.Port);
                    if (!string.IsNullOrEmpty(proxy.User))
                    {
                        File.WriteAllText(passwordFile, proxy.User + "\n" + proxy.Password + "\n");
                        cmd.Append(' ').Append(Quote(passwordFile)).Append(' ').Append(string.IsNullOrEmpty(proxy.AuthMethod) ? "basic" : proxy.AuthMethod);
                    }
                }

                ManagementPort = GetFreeLoopbackPort();
                File.WriteAllText(mgmtPasswordFile, MgmtPassword + "\n");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SocketException)
            {
                log.Error("Could not prepare the openvpn command line: " + e.Message);
                return "";
            }
            cmd.Append(" --management ").Append(ManagementIP).Append(' ').Append(ManagementPort).Append(' ').Append(Quote(mgmtPasswordFile));
            cmd.Append(" --management-hold");

            if (context.IsBandwithLimited())
                cmd.Append(" --shaper ").Append(context.BandwithLimit);

            return cmd.Append(serverOptions).ToString();
        }

        /// <summary>
        /// Removes the proxy credentials file; it is only needed until the connection stands.
        /// </summary>
        public static void DeletePasswordFile()
        {
            DeleteFile(passwordFile);
        }

        public static void DeleteManagementPasswordFile()
        {
            DeleteFile(mgmtPasswordFile);
        }

        private static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                log.Warning("Could not delete {Path}: {Message}", path, e.Message);
            }
        }

        private static string Quote(string value)
        {
            return "\"" + value + "\"";
        }

        private static int GetFreeLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Parse(ManagementIP), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
