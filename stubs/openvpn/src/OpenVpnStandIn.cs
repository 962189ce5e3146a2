// Stand-in for openvpn.exe, the host program the VPN library starts; real OpenVPN is not on
// this machine and Linux OpenVPN rejects the Windows options the client passes. Client mode takes
// the command line OpenVPNCmdLineFactory builds, serves the management interface (password file,
// state on, log on, hold release, bytecount N, signal SIGTERM; >STATE: lines in the 2.4 layout,
// >LOG:, >BYTECOUNT:, >HOLD:) and really connects to --remote over --proto tcp or udp. Windows-only
// and crypto options are accepted and not acted on; there is no TLS and no tun device: the tunnel
// is a line exchange (HELLO, PUSH_REQUEST -> PUSH_REPLY,ifconfig <ip> <mask>, PING every --ping
// seconds) and BYTECOUNT counts the bytes it moves. Server mode (--server <network> <mask> with
// --port, --proto and --local) is the loopback VPN server of that exchange.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OpenVpnStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Options and their values; a later occurrence replaces an earlier one, as in OpenVPN.
            var options = new Dictionary<string, string[]>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--"))
                    continue;
                int next = Array.FindIndex(args, i + 1, a => a.StartsWith("--"));
                options[args[i]] = args.Skip(i + 1).Take((next < 0 ? args.Length : next) - i - 1).ToArray();
            }

            if (options.ContainsKey("--server"))
                return new VpnServer(options).Run();
            if (!options.ContainsKey("--management") || !options.ContainsKey("--remote"))
            {
                Console.Error.WriteLine("Options error: this stand-in needs --management and --remote");
                return 1;
            }
            return new VpnClient(options).Run();
        }

        public static int Option(Dictionary<string, string[]> options, string name, int fallback)
        {
            return options.TryGetValue(name, out string[] v) && v.Length > 0 ? int.Parse(v[0]) : fallback;
        }
    }

    /// <summary>
    /// One client process: the management interface on one side, the tunnel to --remote on the other.
    /// </summary>
    class VpnClient
    {
        private readonly Dictionary<string, string[]> options;
        private readonly object writeLock = new object();
        private readonly AutoResetEvent holdReleased = new AutoResetEvent(false);
        private readonly ManualResetEvent exiting = new ManualResetEvent(false);
        private readonly ManualResetEvent mgmtClosed = new ManualResetEvent(false);
        private StreamWriter mgmt;
        private bool stateOn, logOn;
        private Timer byteCountTimer;
        private long bytesIn, bytesOut;
        private IDisposable tunnel;

        public VpnClient(Dictionary<string, string[]> options)
        {
            this.options = options;
        }

        public int Run()
        {
            string[] m = options["--management"];
            var listener = new TcpListener(IPAddress.Parse(m[0]), int.Parse(m[1]));
            listener.Start();
            string password = m.Length > 2 ? File.ReadAllLines(m[2]).FirstOrDefault() ?? "" : null;

            // OpenVPN serves one management client at a time and asks it for the password first.
            StreamReader reader;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                reader = new StreamReader(client.GetStream());
                mgmt = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
                if (password == null)
                    break;
                Send("ENTER PASSWORD:", false);
                if (reader.ReadLine() == password)
                {
                    Send("SUCCESS: password is correct");
                    break;
                }
                Send("ERROR: bad password");
                client.Close();
            }
            listener.Stop();
            Send(">INFO:OpenVPN Management Interface Version 1 -- type 'help' for more info");
            new Thread(() => ReadCommands(reader)) { IsBackground = true }.Start();

            bool hold = options.ContainsKey("--management-hold");
            while (!exiting.WaitOne(0))
            {
                if (hold)
                {
                    Send(">HOLD:Waiting for hold release:0");
                    if (WaitHandle.WaitAny(new WaitHandle[] { holdReleased, exiting }) == 1)
                        break;
                }
                string reason = RunTunnel();
                if (exiting.WaitOne(0))
                    break;
                State("RECONNECTING", reason);
                if (!hold)
                    exiting.WaitOne(Program.Option(options, "--connect-retry", 5) * 1000);
            }

            Log("I", "SIGTERM[hard,] received, process exiting");
            State("EXITING", "SIGTERM");
            // Like OpenVPN's teardown, exiting takes a moment; the management client usually
            // hangs up first.
            mgmtClosed.WaitOne(2000);
            return 0;
        }

        private void ReadCommands(StreamReader reader)
        {
            string line;
            try
            {
                while ((line = reader.ReadLine()) != null)
                {
                    string[] cmd = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string verb = string.Join(" ", cmd.Take(2));
                    if (verb == "state on") { stateOn = true; Send("SUCCESS: real-time state notification set to ON"); }
                    else if (verb == "log on") { logOn = true; Send("SUCCESS: real-time log notification set to ON"); }
                    else if (verb == "hold release") { Send("SUCCESS: hold release succeeded"); holdReleased.Set(); }
                    else if (cmd.Length == 2 && cmd[0] == "bytecount" && int.TryParse(cmd[1], out int seconds))
                    {
                        byteCountTimer?.Dispose();
                        byteCountTimer = seconds > 0 ? new Timer(_ => Send($">BYTECOUNT:{Interlocked.Read(ref bytesIn)},{Interlocked.Read(ref bytesOut)}"), null, seconds * 1000, seconds * 1000) : null;
                        Send("SUCCESS: bytecount interval changed");
                    }
                    else if (cmd.Length == 2 && cmd[0] == "signal" && cmd[1] == "SIGTERM")
                    {
                        Send("SUCCESS: signal SIGTERM thrown");
                        exiting.Set();
                        lock (writeLock)
                            tunnel?.Dispose();
                    }
                    else if (cmd.Length > 0)
                        Send("ERROR: unknown command, enter 'help' for more options");
                }
            }
            catch (Exception) { }
            mgmtClosed.Set();
        }

        /// <summary>
        /// Connects, runs the exchange and keeps the tunnel alive until it fails or the process is
        /// told to exit; returns the restart reason.
        /// </summary>
        private string RunTunnel()
        {
            string[] remote = options["--remote"];
            string host = remote[0];
            int port = remote.Length > 1 ? int.Parse(remote[1]) : 1194;
            string proto = remote.Length > 2 ? remote[2] : options.TryGetValue("--proto", out string[] p) && p.Length > 0 ? p[0] : "udp";
            bool tcp = proto.StartsWith("tcp");
            bool connected = false;

            if (!IPAddress.TryParse(host, out IPAddress address))
            {
                while (address == null)
                {
                    State("RESOLVE");
                    try
                    {
                        address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                    }
                    catch (Exception e)
                    {
                        Log("W", $"RESOLVE: Cannot resolve host address: {host}:{port} ({e.Message})");
                        if (exiting.WaitOne(5000))
                            return "SIGTERM";
                    }
                }
            }

            try
            {
                Func<string, string> exchange;
                EndPoint local;
                if (tcp)
                {
                    State("TCP_CONNECT");
                    var client = new TcpClient();
                    lock (writeLock)
                        tunnel = client;
                    client.Connect(address, port);
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    local = client.Client.LocalEndPoint;
                    exchange = line =>
                    {
                        byte[] data = Encoding.ASCII.GetBytes(line + "\n");
                        stream.Write(data, 0, data.Length);
                        Interlocked.Add(ref bytesOut, data.Length);
                        string reply = reader.ReadLine() ?? throw new IOException("Connection reset, restarting");
                        Interlocked.Add(ref bytesIn, reply.Length + 1);
                        return reply;
                    };
                }
                else
                {
                    var client = new UdpClient();
                    lock (writeLock)
                        tunnel = client;
                    client.Connect(address, port);
                    client.Client.ReceiveTimeout = Program.Option(options, "--hand-window", 60) * 1000;
                    local = client.Client.LocalEndPoint;
                    exchange = line =>
                    {
                        byte[] data = Encoding.ASCII.GetBytes(line);
                        Interlocked.Add(ref bytesOut, client.Send(data, data.Length));
                        IPEndPoint from = null;
                        byte[] reply = client.Receive(ref from);
                        Interlocked.Add(ref bytesIn, reply.Length);
                        return Encoding.ASCII.GetString(reply);
                    };
                }

                State("WAIT");
                if (exchange("HELLO") != "HELLO")
                    throw new IOException("Unexpected answer from the server");
                connected = true;
                State("AUTH");
                State("GET_CONFIG");
                string[] pushed = exchange("PUSH_REQUEST").Split(',');
                string[] ifconfig = pushed.FirstOrDefault(o => o.StartsWith("ifconfig "))?.Split(' ');
                if (pushed[0] != "PUSH_REPLY" || ifconfig == null || ifconfig.Length < 2)
                    throw new IOException("No ifconfig in the server's PUSH_REPLY");
                Log("I", "PUSH: Received control message: '" + string.Join(",", pushed) + "'");
                State("ASSIGN_IP", "", ifconfig[1]);
                var localEndPoint = (IPEndPoint)local;
                State("CONNECTED", "SUCCESS", ifconfig[1], address.ToString(), port.ToString(), localEndPoint.Address.ToString(), localEndPoint.Port.ToString());
                Log("I", "Initialization Sequence Completed");

                // Without --ping this sends a PING every second, where OpenVPN sends none unless
                // --ping or --keepalive is given.
                int ping = Program.Option(options, "--ping", 1);
                while (!exiting.WaitOne(ping * 1000))
                    exchange("PING");
                return "SIGTERM";
            }
            catch (Exception e) when (!exiting.WaitOne(0))
            {
                Log("N", (tcp ? "TCP: " : "UDP: ") + (connected ? "" : $"connect to [AF_INET]{address}:{port} failed: ") + e.Message);
                return connected ? "connection-reset" : tcp ? "init_instance" : "tls-error";
            }
            catch (Exception)
            {
                return "SIGTERM";
            }
            finally
            {
                lock (writeLock)
                {
                    tunnel?.Dispose();
                    tunnel = null;
                }
            }
        }

        private void State(string name, string description = "", string localIp = "", string remoteIp = "", string remotePort = "", string localAddress = "", string localPort = "")
        {
            if (stateOn)
                Send($">STATE:{Now()},{name},{description},{localIp},{remoteIp},{remotePort},{localAddress},{localPort}");
        }

        private void Log(string flags, string text)
        {
            if (logOn)
                Send($">LOG:{Now()},{flags},{text}");
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private void Send(string line, bool newLine = true)
        {
            lock (writeLock)
            {
                try
                {
                    if (newLine)
                        mgmt.WriteLine(line);
                    else
                        mgmt.Write(line);
                }
                catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// The VPN server end: answers HELLO, hands each client the next address of --server's
    /// network in PUSH_REPLY and echoes PING.
    /// </summary>
    class VpnServer
    {
        private readonly Dictionary<string, string[]> options;
        private int clients;

        public VpnServer(Dictionary<string, string[]> options)
        {
            this.options = options;
        }

        public int Run()
        {
            IPAddress local = options.TryGetValue("--local", out string[] l) ? IPAddress.Parse(l[0]) : IPAddress.Loopback;
            int port = Program.Option(options, "--port", 1194);
            bool tcp = options.TryGetValue("--proto", out string[] p) && p[0].StartsWith("tcp");

            if (tcp)
            {
                var listener = new TcpListener(local, port);
                listener.Start();
                Console.WriteLine($"TCPv4_SERVER link local (bound): [AF_INET]{local}:{port}");
                Console.WriteLine("Initialization Sequence Completed");
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    string ip = NextAddress();
                    new Thread(() => ServeTcp(client, ip)) { IsBackground = true }.Start();
                }
            }

            var udp = new UdpClient(new IPEndPoint(local, port));
            Console.WriteLine($"UDPv4 link local (bound): [AF_INET]{local}:{port}");
            Console.WriteLine("Initialization Sequence Completed");
            var addresses = new Dictionary<string, string>();
            while (true)
            {
                IPEndPoint from = null;
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                if (!addresses.TryGetValue(from.ToString(), out string ip))
                    addresses[from.ToString()] = ip = NextAddress();
                string reply = Answer(Encoding.ASCII.GetString(data), ip);
                if (reply != null)
                    udp.Send(Encoding.ASCII.GetBytes(reply), reply.Length, from);
            }
        }

        private void ServeTcp(TcpClient client, string ip)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { NewLine = "\n", AutoFlush = true };
                string line;
                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        string reply = Answer(line, ip);
                        if (reply != null)
                            writer.WriteLine(reply);
                    }
                }
                catch (IOException) { }
            }
        }

        private string Answer(string request, string ip)
        {
            if (request == "HELLO" || request == "PING")
                return request;
            if (request == "PUSH_REQUEST")
                return $"PUSH_REPLY,ifconfig {ip} {options["--server"][1]}";
            return null;
        }

        /// <summary>
        /// Clients get network+2, network+3, ... in the order they connect.
        /// </summary>
        private string NextAddress()
        {
            byte[] network = IPAddress.Parse(options["--server"][0]).GetAddressBytes();
            uint value = (uint)(network[0] << 24 | network[1] << 16 | network[2] << 8 | network[3]) + 2 + (uint)Interlocked.Increment(ref clients) - 1;
            return new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }).ToString();
        }
    }
}
