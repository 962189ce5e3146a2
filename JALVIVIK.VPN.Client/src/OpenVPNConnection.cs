/*
 * Runs OpenVPN on a background thread, one process per server of the session context, and steers
 * it over its TCP management interface. StartOpenVPN starts the thread. For each server, the
 * thread builds a process through OpenVPNProcessFactory, connects to the management port and sends
 * the password. It then polls for lines and raises OpenVpnResponse, whose handler feeds each line
 * to ControlStateInternal. That state machine answers with management commands and reports every
 * transition through ChangeStatus to the status subscribers. Public stop and abort calls and the
 * state machine share flags with the thread, which decide whether a server is repeated, the next
 * server is tried, or the run ends with EXITED.
 */
using System;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Net.NetworkInformation;
using Serilog;
using JALVIVIK.VPN.Client.Models;

namespace JALVIVIK.VPN.Client
{
	/// <summary>
	/// Each instance holds the state of one run. The fields below are shared between the run
	/// thread, the state machine it drives and the public stop, abort and query members.
	/// </summary>
	public class OpenVPNConnection
	{
        private readonly ILogger log = Log.ForContext<OpenVPNConnection>();
        /// <summary>
        /// Set for each management connection the run opens. SendCmdToOpenVpn does nothing and
        /// returns false while the writer is null, that is, before the first connection of this
        /// instance.
        /// </summary>
        private StreamReader ovpnStreamReader = null;
        private StreamWriter ovpnStreamWriter = null;
        /// <summary>
        /// Multicast delegates filled by the Subscribe and Unsubscribe methods and invoked
        /// synchronously by the Dispatch methods.
        /// </summary>
        private VPNStatusChangedEventHandler VPNStatusChangedEventHandler;
        private VPNErrorEventHandler VPNErrorEventHandler;

        VpnSessionContext context = null;
        private Process vpnProcess = null;

        /// <summary>
        /// Reset for each server. It is set when a SIGTERM line arrives while the machine is
        /// EXITING, which ends the polling loop so the run can move on to the next server.
        /// </summary>
        private bool bTerminateTryNextServer = false;
        /// <summary>
        /// Reset for each server. Stop, abort, a cancelled PIN dialog and the timeout set it; once
        /// the process has ended, the server loop then reports EXITED and returns instead of trying
        /// another server.
        /// </summary>
        private bool bAbortAndBailOut = false;
        private Thread openVpnThread = null;

        /// <summary>
        /// Each failed attempt is followed by a one-second sleep, so the run gives up on a server
        /// after about five seconds plus the time the attempts take.
        /// </summary>
        private const int MAX_MGMT_CONNECTS = 5;  //Maximum attempts to connect to the Management API

        /// <summary>
        /// The counter is cleared only at the start of a run, not for each server, so the two
        /// retries of the same server after an early reset are shared by all servers of one run.
        /// </summary>
        private const int MAX_CONNECTION_RESET_RETRIES = 2;
        private int connectionResetRetries = 0;
        private bool bRetryCurrentServer = false;
        /// <summary>
        /// A connection-reset RECONNECTING state counts as early when it arrives less than this
        /// long after CheckForTimeout first stamped connectingStart.
        /// </summary>
        private static readonly TimeSpan EarlyResetWindow = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan ConnectionResetRetryDelay = TimeSpan.FromSeconds(2);

        /// <summary>
        /// MapPin is called in the constructor. The run passes its two handles to OpenVPN through
        /// environment variables and checks HCancelEvent once the process has exited.
        /// </summary>
        private CspPinHandling cspPinHandling = new CspPinHandling();
        /// <summary>
        /// Called with a zero timeout, it only tests the handle: a return of 0 means the object is
        /// signaled.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]static extern uint WaitForSingleObject([In] IntPtr handle, [In] uint dwWait);

        /// <summary>
        /// Set to CONNECT_FAILED on a RESOLVE state and back to OK on reaching CONNECTED;
        /// GetLastError returns it.
        /// </summary>
        private VpnError lastError;

        private long sendBytes = 0;
        private long receivedBytes = 0;
        /// <summary>
        /// DateTime.MinValue means that no connecting phase is being timed; CheckForTimeout stamps
        /// connectingStart on the first line handled in CONNECTING, and resets clear it again.
        /// </summary>
        private DateTime connectingStart = DateTime.MinValue;
        private DateTime connectionStart = DateTime.MinValue;
        /// <summary>
        /// The limit CheckForTimeout applies, 30 seconds, measured from connectingStart.
        /// </summary>
        private TimeSpan connectingTimeout = new TimeSpan(0, 0, 30);
        VpnConnectionState curState = VpnConnectionState.DISCONNECTED;
        VpnConnectionState prevState = VpnConnectionState.DISCONNECTED;

        /// <summary>
        /// Both are filled by OnIpAssigned when ASSIGN_IP parses a CONNECTED,SUCCESS state, and
        /// both are read by the IP properties and CurrentState.
        /// </summary>
        private string localVpnIp = "";
        private string remoteServerVpnIp = "";
        /// <summary>
        /// Collects every &gt;LOG line with CRLF endings; StartOpenVPN clears it for each run.
        /// </summary>
        private string openVPNLog = "";

        /// <summary>
        /// Counts RESOLVE states in the current connecting phase; the first is tolerated, the
        /// second resets the machine.
        /// </summary>
        private int resolveCount = 0;

        /// <summary>
        /// Set when a &gt;HOLD:Waiting arrives in AUTHENTICATING or CONNECTED. In GET_CONFIG it
        /// moves any next line straight to CONNECTED, skipping ASSIGN_IP.
        /// </summary>
        private bool isReconnecting = false;
        /// <summary>
        /// Makes "log on" go out once per server; HOLDRELEASE2 reached again after a lost
        /// connection does not resend it.
        /// </summary>
        private bool _loggedOn = false;

        /// <summary>
        /// Raised for every line read from the management interface and also with a made-up
        /// "SIGTERM" line when the process ends or the session fails.
        /// </summary>
        public event TcpResponseEventHandler OpenVpnResponse;

        /// <summary>
        /// The constructor only logs an empty OpenVPN path; StartOpenVPN is where such a context is
        /// refused.
        /// </summary>
        public OpenVPNConnection(VpnSessionContext context)
        {
            this.context = context;


            cspPinHandling.MapPin();

            if (context.OpenVpnPath == "")
                log.Error("Could not locate path to openvpn.exe");
            else
                log.Information("Path to openvpn.exe is " + context.OpenVpnPath);

            log.Information("Working directory is " + Path.GetDirectoryName(Assembly.GetAssembly(typeof(OpenVPNConnection)).Location));
        }

        /// <summary>
        /// Returns true once the thread is started, not once a connection exists; the outcome
        /// arrives later through the status and error events.
        /// </summary>
        public bool StartOpenVPN()
        {
            if (context.OpenVpnPath == "")
            {
                log.Error("Working directory or openvpn path is not set");
                return false;
            }

            openVPNLog = "";

            openVpnThread = new Thread(RunOpenVpnAndCleanUp);
            openVpnThread.Start();

            return true;
        }

        /// <summary>
        /// Sets the abort flag before sending SIGTERM, so that when the process ends the server
        /// loop reports EXITED instead of trying the next server. curState is set directly, so no
        /// status event is raised for it.
        /// </summary>
        public void StopOpenVPNBin()
        {
            bAbortAndBailOut = true;
            SendCmdToOpenVpn("signal SIGTERM");
            curState = VpnConnectionState.DISCONNECTED;
        }

        /// <summary>
        /// Same steps as StopOpenVPNBin. The state machine calls it when a SIGTERM line is not part
        /// of a server reset, which ends the whole run.
        /// </summary>
        public void StopOpenVPN()
        {
            log.Information("stopOpenVPNBin(): setting bTerminateTryNextServer");
            bAbortAndBailOut = true;
            SendCmdToOpenVpn("signal SIGTERM");
            curState = VpnConnectionState.DISCONNECTED;
        }

        /// <summary>
        /// Waits for the run StartOpenVPN began to end, its OpenVPN process closed; false when it
        /// still runs after the given time.
        /// </summary>
        public bool WaitForStop(int milliseconds)
        {
            // Comparing with the current thread keeps the run thread, for example a status handler
            // called from it, from joining itself, a join that could never end early.
            return openVpnThread == null || openVpnThread == Thread.CurrentThread || openVpnThread.Join(milliseconds);
        }

        public void AbortOpenVPN()
        {
            log.Information("stopOpenVPNBin(): setting bAbortAndBailOut");
            // The retry flag is cleared because the server loop checks it before the abort flag; a
            // pending retry would otherwise start the same server again instead of ending the run.
            bRetryCurrentServer = false;
            bAbortAndBailOut = true;
            SendCmdToOpenVpn("signal SIGTERM");
        }

        private void runOpenVPN()
        {
            // Names and handle values, written as decimal strings, that CSetEnvironmentVariables
            // keeps set for the whole server loop, so every OpenVPN process started inside it gets
            // them.
            string[] names = new string[2];
            string[] values = new string[2];
            names[0] = "{E11FDF36-036B-4b74-8FD6-55E202CDA761}";
            values[0] = cspPinHandling.HCancelEvent.ToString();
            names[1] = "{81185474-7DA8-4e24-A126-F2244832F681}";
            values[1] = CspPinHandling.HPinFileMapping.ToString();
            // Runs once per run, before any server is tried.
            OpenVPNCleaner cleaner = new OpenVPNCleaner(context);
            cleaner.CleanUpProcesses();

            // Subscribed on every run, the handler of an earlier run on this instance removed first,
            // so each message is processed once.
            OpenVpnResponse -= new TcpResponseEventHandler(OpenVpnProcessMessage);
            OpenVpnResponse += new TcpResponseEventHandler(OpenVpnProcessMessage);

            using (new CSetEnvironmentVariables(names, values))
            {
                // Cleared once per run; the per-server flags are cleared inside the loop.
                connectionResetRetries = 0;
                bRetryCurrentServer = false;

                // The index only counts attempts: context.NextServer advances the context itself,
                // and a retry steps the index back. For example, with three servers and one early
                // reset on the first, four processes are started.
                for (int i = 0; i < context.ServerCount; i++)
                {
                    log.Information("Using server " + i.ToString());
                    bTerminateTryNextServer = false;
                    bAbortAndBailOut = false;
                    _loggedOn = false;

                    connectingStart = DateTime.MinValue;
                    connectionStart = DateTime.MinValue;

                    sendBytes = 0;
                    receivedBytes = 0;

                    // The state machine starts each server from DISCONNECTED, waiting for the
                    // management greeting.
                    ChangeStatus(VpnConnectionState.DISCONNECTED);

                    OpenVPNProcessFactory processFactory = new OpenVPNProcessFactory(context);
                    vpnProcess = processFactory.GetNewOpenVPNProcess();
                    // A null process means the command line could not be built; the run ends here
                    // without an EXITED status and without trying other servers, while
                    // RunOpenVpnAndCleanUp still deletes the management password file.
                    if (vpnProcess == null)
                        return;

                    try
                    {
                        // Exceptions from here to the end of the session are caught below,
                        // reported as SIGTERM and OpenVpnExited, and the loop goes on to the
                        // clean-up for this server.
                        vpnProcess.Start();
                        log.Information("OpenVPN Process started, TcpClient trying to connect...");

                        TcpClient mgmtConn = null;
                        int retries = 0;

                        #region Launch OpenVPN Process & Connect Management API
                        while (mgmtConn == null && retries < MAX_MGMT_CONNECTS)
                        {
                            // If the process has already died, the loop stops waiting for the
                            // management port. The outer code still runs Close, deletes the
                            // temp files and goes on with the next server.
                            if (vpnProcess.HasExited)
                                break;

                            try
                            {
                                // The address and port come from static members of
                                // OpenVPNCmdLineFactory; a refused connection throws and counts as
                                // one failed attempt.
                                mgmtConn = new TcpClient(OpenVPNCmdLineFactory.ManagementIP, OpenVPNCmdLineFactory.ManagementPort);
                            }
                            catch (Exception e)
                            {
                                mgmtConn = null;
                                retries += 1;
                                log.Information("Connection attempt {0} failed, retrying in a second:  {1}", retries, e.Message);
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                        #endregion
                        // Without a connection, the code goes straight to waiting for the process
                        // to end, killing it if needed.
                        if (mgmtConn == null)
                            log.Information("All attempts to connect to the openvpn process failed, bailing out");
                        else
                        {
                            // Disables Nagle's algorithm so each short command is sent at once.
                            mgmtConn.NoDelay = true;

                            try
                            {
                                log.Information("Connected to Management API (bTerminateTryNextServer={0})", bTerminateTryNextServer);
                                Stream stream = mgmtConn.GetStream();

                                ovpnStreamReader = new StreamReader(stream);
                                ovpnStreamWriter = new StreamWriter(stream);
                                string response = "";

                                #region Login to OpenVPN Management Interface
                                System.Threading.Thread.Sleep(1000); // IMPORTANT Otherwise we would read out only a part of the management interface greeting!

                                // Whatever text is waiting is read and dropped; it is not passed
                                // to the state machine.
                                int avail = mgmtConn.Available;
                                char[] buf = new char[100];
                                ovpnStreamReader.Read(buf, 0, avail); // Read the rest, we are only interested when socket is ready
                                response = System.Convert.ToString(buf);
                                // The password is the first line sent on the connection, before
                                // any command from the state machine.
                                SendCmdToOpenVpn(OpenVPNCmdLineFactory.MgmtPassword);
                                #endregion

                                #region Main loop
                                // Each line is raised synchronously, so the state machine runs on
                                // this thread, and the commands it sends go out before the next
                                // line is read.
                                while (!bTerminateTryNextServer && !bAbortAndBailOut)
                                {
                                    // Process TCP commands
                                    avail = mgmtConn.Available;
                                    while (avail > 0)
                                    {
                                        response = ovpnStreamReader.ReadLine();
                                        TcpResponseEvent(new TcpResponseEventArgs(response));
                                        // Available counts bytes, so the loop subtracts the line
                                        // plus its CR and LF. For example, with 30 bytes waiting
                                        // and a 20-character first line, 8 remain and one more
                                        // line is read.
                                        avail -= response.Length + 2/*EOL*/;
                                    }
                                    // Give GUI Time
                                    System.Threading.Thread.Sleep(10);

                                    // Exit Check
                                    if (vpnProcess.HasExited)
                                    {
                                        // A signaled cancel event means the PIN dialog was
                                        // cancelled, so the run is aborted rather than retried or
                                        // moved to the next server.
                                        if (cspPinHandling.HCancelEvent != IntPtr.Zero &&
                                            WaitForSingleObject(cspPinHandling.HCancelEvent, 0) == 0)
                                        {
                                            log.Debug("user has pressed the cancel button in the csp pin dialog");
                                            bRetryCurrentServer = false;
                                            bAbortAndBailOut = true;
                                        }

                                        if (bTerminateTryNextServer || bAbortAndBailOut)
                                            break; // break from loop: closing connection requested! (server is not responding)

                                        // Only the last line read is checked, which is the
                                        // greeting text if no line has been read since.
                                        if (response.Contains("auth-failure"))
                                        {
                                            log.Debug("OpenVPNClient has exited: AUTH-FAIL.");
                                            OnError(ErrorType.AuthenticationFailed);
                                            log.Debug("Notified state machine.");
                                        }
                                        else if (bRetryCurrentServer)
                                        {
                                            log.Debug("OpenVPNClient exited after early connection reset, retry pending.");
                                        }
                                        else
                                        {
                                            log.Debug("OpenVPNClient has exited unexpectedly.");
                                            OnError(ErrorType.OpenVpnExited);
                                            log.Debug("Notified state machine.");
                                        }

                                        // Runs the SIGTERM branch of the state machine, whose
                                        // flags decide between the next server and ending the run.
                                        TcpResponseEvent(new TcpResponseEventArgs("SIGTERM")); // Notify state maschine that OpenVPN has exited
                                        break; // break from loop: closing connection requested!
                                    }
                                }
                                #endregion

                                stream.Close();
                            }
                            catch (Exception e)
                            {
                                log.Error("Exception while using TcpClient: " + e.Message);
                                // Any failure while reading or handling lines is reported to the
                                // state machine as a process exit.
                                TcpResponseEvent(new TcpResponseEventArgs("SIGTERM")); // Notify state maschine that OpenVPN has exited
                            }
                            finally
                            {
                                try
                                {
                                    mgmtConn.Close();
                                }
                                catch (Exception e)
                                {
                                    log.Error("Exception while closing tcp client: " + e.Message, e);
                                }
                            }
                        }

                        // The process gets four seconds to end on its own after the session is
                        // over and is killed after that.
                        if (!vpnProcess.WaitForExit(4000))
                        {
                            vpnProcess.Kill();
                        }
                        log.Information("OpenVPN Process terminated.");
                    }
                    catch (Exception e)
                    {
                        log.Error("Exception while executing OpenVPN: " + e.Message, e);
                        log.Debug("Notified state machine.");
                        // The SIGTERM line goes to the state machine before the OpenVpnExited
                        // error is dispatched.
                        TcpResponseEvent(new TcpResponseEventArgs("SIGTERM")); // Notify state maschine that OpenVPN has exited
                        OnError(ErrorType.OpenVpnExited);
                    }

                    // Clean-up for each server attempt, done whether it ended normally, failed or
                    // was retried.
                    vpnProcess.Close();
                    vpnProcess = null;
                    VpnServerConfigSanitizer.DeleteTempFiles();
                    log.Information("OpenVPN stopped for this server.");

                    // Checked before the abort flag, so a pending early-reset retry wins unless
                    // AbortOpenVPN or the PIN cancel cleared it.
                    if (bRetryCurrentServer)
                    {
                        bRetryCurrentServer = false;
                        log.Information("Retrying server {0} after early connection reset (attempt {1} of {2})...", i, connectionResetRetries, MAX_CONNECTION_RESET_RETRIES);
                        System.Threading.Thread.Sleep(ConnectionResetRetryDelay);
                        // Offsets the loop increment, so the same index and the same context
                        // server are used again.
                        i--;
                    }
                    else
                    {
                        // An abort ends the server loop with EXITED. Because the SIGTERM path
                        // sets bAbortAndBailOut outside a server reset, a process exit that is not
                        // a retry or reset also ends up here.
                        if (bAbortAndBailOut)
                        {
                            ChangeStatus(VpnConnectionState.EXITED);
                            return;
                        }

                        // Reached when the server ended through a reset, so the context moves to
                        // its next server.
                        context.NextServer();
                    }
                }
                // Reached only after every iteration moved on through a server reset; no EXITED
                // status is set on this path.
                log.Information("OpenVPN finished");
            } // sets the environment variable. Have to do with this using construct otherwise we can't re-set the variables. 
        } // run_openvpn thread

        /// <summary>
        /// Entry point of the run thread. The finally block deletes the management password file
        /// even when runOpenVPN returns early or throws.
        /// </summary>
        private void RunOpenVpnAndCleanUp()
        {
            try
            {
                runOpenVPN();
            }
            finally
            {
                OpenVPNCmdLineFactory.DeleteManagementPasswordFile();
            }
        }

        public void SendSigTerm()
        {
            log.Information("Sending sigterm to openvpn client");
            SendCmdToOpenVpn("signal SIGTERM");
        }

        /// <summary>
        /// Returns false when no connection has ever been opened or the write throws. Each command
        /// is ended by a newline and flushed at once.
        /// </summary>
        public bool SendCmdToOpenVpn(string cmd)
        {
            if (ovpnStreamWriter == null)
                return false;

            try
            {
                ovpnStreamWriter.WriteLine(cmd);
                ovpnStreamWriter.Flush();
            }
            catch (Exception e)
            {
                log.Error("Exception while sending command: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread, which is the run thread for every call
        /// in this class.
        /// </summary>
        private void TcpResponseEvent(TcpResponseEventArgs e)
        {
            if (OpenVpnResponse != null)
                OpenVpnResponse(this, e);
        }

        /// <summary>
        /// The two prefixes are tested separately; any other FATAL line is only logged by the
        /// caller.
        /// </summary>
        private void parseFatalMessages(string message)
        {
            if (message.StartsWith(">FATAL:Cannot load certificate"))
            {
				log.Error("Certificate not found!");

                OnError(ErrorType.CertificateNotFound);
            }

            if (message.StartsWith(">FATAL:TAP"))
            {
                log.Error("TAP Adapter not found!");

                OnError(ErrorType.TapNotFound);
            }
        }

        /// <summary>
        /// Every LOG line is appended to openVPNLog, whether or not it matched the static IP test
        /// above.
        /// </summary>
        private void parseLogMessages(string message)
        {
            if (message.Contains("NETSH: C:\\Windows\\system32\\netsh.exe interface ip set address 1 dhcp"))
            {
                log.Error("Adapter has static ip!");

                OnError(ErrorType.StaticIpFound);
            }

            openVPNLog += message + "\r\n";
        }

        /// <summary>
        /// The order of tests matters: SIGTERM, FATAL, LOG, NEXTSERVER and ENDSERVERLOOP lines
        /// return before the switch, except a LOG line carrying CONNECTED,SUCCESS while in
        /// ASSIGN_IP, which also goes through the switch.
        /// </summary>
        private void ControlStateInternal(string openvpnMessage)
        {
            if (!openvpnMessage.Contains("BYTECOUNT"))
				log.Information("OPENVPN: " + openvpnMessage);

            // Other interrupt messages. While EXITING, a SIGTERM line answers ResetStateMachine:
            // this server is given up and the run goes on with the next one.
            if (openvpnMessage.Contains("SIGTERM"))
            {
                // Read before ChangeStatus, which overwrites the EXITING state it depends on.
                bool bServerReset = curState == VpnConnectionState.EXITING || bTerminateTryNextServer;
                ChangeStatus(VpnConnectionState.DISCONNECTED);
                OnReceiveSigterm();
                // A server reset ends only the polling loop for this server; any other SIGTERM
                // stops the run through StopOpenVPN, which leads to EXITED.
                if (bServerReset)
                    bTerminateTryNextServer = true;
                else
                    StopOpenVPN();
                
				log.Information("OpenVPN stopped.");

                OpenVPNCmdLineFactory.DeletePasswordFile();
                OnReceiveSigtermDone();
                return;
            }

            // error handling

            if (openvpnMessage.Contains(">FATAL"))
            {
                parseFatalMessages(openvpnMessage);
                return;
            }

            if (openvpnMessage.Contains(">LOG"))
            {

                // Route statuses
                if (curState == VpnConnectionState.ASSIGN_IP && openvpnMessage.Contains("CONNECTED,SUCCESS"))
                {
                    // parser Adapter-Reset, Route ok
                    parseLogMessages(openvpnMessage);
                    // and do normal state machine processing
                }
                else
                {
                    parseLogMessages(openvpnMessage);
                    return;
                }

            }

            // Only the number of parts is checked; the value after the colon is not used.
            // "NEXTSERVER:2" gives two parts, while "NEXTSERVER:a:b" gives three and calls
            // OnNextServerError.
            if (openvpnMessage.StartsWith("NEXTSERVER:"))
            {
                ChangeStatus(VpnConnectionState.DISCONNECTED);
                OnEnterNextServer();
                string[] tokenList = openvpnMessage.Split(':');
                if (tokenList.Length != 2)
                {
                    OnNextServerError();
                    log.Error("NEXTSERVER: tokenlist with {0} items", tokenList.Length);
                    return;
                }

                return;
            }

            if (openvpnMessage.StartsWith("ENDSERVERLOOP"))
            {
                OnEndServerLoop();
                ChangeStatus(VpnConnectionState.DISCONNECTED);
                return;
            }

            // Perform state machine

            switch (curState)
            {
                // Every case calls its hook for each line, even when no transition follows.
                // DISCONNECTED waits for the management greeting and turns on state notifications,
                // which give the >STATE: lines the later cases test.
                case VpnConnectionState.DISCONNECTED:
                    {
                        OnEnterConnectableState();
                        isReconnecting = false;

                        if (openvpnMessage.StartsWith(">INFO:OpenVPN Management Interface"))
                        {
                            // Instruct OpenVPN to send state messages
                            SendCmdToOpenVpn("state on");

                            // Each new management session starts with no tolerated RESOLVE used
                            // yet.
                            resolveCount = 0;
                            ChangeStatus(VpnConnectionState.HOLDRELEASE);
                            OnStartManage();
                        }

                        break;
                    }

                case VpnConnectionState.HOLDRELEASE:
                    {
                        OnEnterHoldRelease("");

                        // The first line starting with SUCCESS after entering this state releases
                        // the hold.
                        if (openvpnMessage.StartsWith(">HOLD:Waiting") == false && openvpnMessage.StartsWith("SUCCESS") == true)
                        {
                            SendCmdToOpenVpn("hold release");
                            ChangeStatus(VpnConnectionState.HOLDRELEASE2);
                            OnSuccessHoldRelease();
                        }

                        break;
                    }

                case VpnConnectionState.HOLDRELEASE2:
                    {
                        OnEnterHoldRelease2();
                        if (openvpnMessage.StartsWith("SUCCESS") == true)
                        {
                            ChangeStatus(VpnConnectionState.CONNECTING);
                            OnSuccessHoldRelease2();

                            // "log on" turns on the >LOG lines that parseLogMessages collects.
                            if (!_loggedOn)
                            {
                                _loggedOn = true;
                                SendCmdToOpenVpn("log on");
                            }
                        }
                        break;
                    }

                case VpnConnectionState.CONNECTING:
                    {
                        OnConnecting();

                        // The timeout is only checked when a line arrives. Unlike the other
                        // resets, it also calls StopOpenVPNBin, which sets the abort flag, so the
                        // run ends with EXITED instead of moving to the next server.
                        if (CheckForTimeout())
                        {
                            ResetStateMachine();
                            StopOpenVPNBin();
                            return;
                        }

                        if (openvpnMessage.StartsWith(">STATE:"))
                        {
                            if (openvpnMessage.Contains("AUTH,,,"))
                            {
                                ChangeStatus(VpnConnectionState.AUTHENTICATING);
                                OnConnectingToAuthenticatingTransition();
                            }
                            else if (openvpnMessage.Contains("RECONNECTING"))
                            {
                                // For example, with connectingStart at t and a connection-reset
                                // line at t plus 4 seconds, elapsed is 4 seconds, under the
                                // 10-second window, so with no earlier retry the same server is
                                // tried again.
                                TimeSpan elapsed = connectingStart == DateTime.MinValue ? TimeSpan.Zero : DateTime.Now - connectingStart;
                                if (openvpnMessage.Contains("connection-reset") && elapsed < EarlyResetWindow && connectionResetRetries < MAX_CONNECTION_RESET_RETRIES)
                                {
                                    connectionResetRetries++;
                                    bRetryCurrentServer = true;
                                    log.Warning("Connection was reset {0:0.0}s after connecting started, retrying same server (attempt {1} of {2})", elapsed.TotalSeconds, connectionResetRetries, MAX_CONNECTION_RESET_RETRIES);
                                }
                                else
                                {
                                    log.Error("Status is: RECONNECTING");
                                }
                                // Both branches end the process; the retry flag only decides,
                                // after it has exited, whether the same server runs again.
                                ResetStateMachine();
                            }
                            else if (openvpnMessage.Contains("RESOLVE"))
                            {
                                // A first RESOLVE only logs and sets the error; a second one
                                // within the same connecting phase resets the machine.
                                resolveCount = resolveCount + 1;

                                log.Error("Status is: RESOLVE ({0})", resolveCount);
                                lastError = VpnError.CONNECT_FAILED;
                                if (resolveCount >= 2)
                                {
                                    ResetStateMachine();
                                }
                            }
                        }

                        break;
                    }



                // A tls-error reconnect resets the machine. A lost connection releases the hold
                // and goes back to HOLDRELEASE2 as a reconnect, without running the timeout again
                // here.
                case VpnConnectionState.AUTHENTICATING:
                    OnAuthenticating();

                    if (openvpnMessage.StartsWith(">STATE:"))
                    {
                        if (openvpnMessage.Contains("GET_CONFIG,,,"))
                        {
                            ChangeStatus(VpnConnectionState.GET_CONFIG);
                            OnAuthenticatingToGetConfigTransition();
                        }
                        else if (openvpnMessage.Contains("RECONNECTING") && openvpnMessage.Contains("tls-error"))
                        {
                            ResetStateMachine();
                        }
                    }
                    if (openvpnMessage.StartsWith(">HOLD:Waiting"))
                    {
                        log.Information("Connection lost...");
                        SendCmdToOpenVpn("hold release");
                        isReconnecting = true;
                        OnConnectionLost();
                        ChangeStatus(VpnConnectionState.HOLDRELEASE2);
                    }

                    break;


                case VpnConnectionState.GET_CONFIG:
                    // After a reconnect, any line at all completes the connection, and no new IP
                    // is read.
                    if (isReconnecting == true)
                    {
                        isReconnecting = false;
                        OnGetConfig();
                        lastError = VpnError.OK;
                        ChangeStatus(VpnConnectionState.CONNECTED);
                        OnReconnectGetConfigToConnectedTransition();
                    }
                    else
                    {

                        OnGetIP();
                        if (openvpnMessage.StartsWith(">STATE:"))
                        {
                            if (openvpnMessage.Contains("ASSIGN_IP,,"))
                            {
                                ChangeStatus(VpnConnectionState.ASSIGN_IP);
                                OnGetIPToAssignIPTransition();
                            }
                            // Moves to DISCONNECTED without a reset or SIGTERM; the run then waits
                            // for whatever lines follow.
                            if (openvpnMessage.Contains("EXITING"))
                            {
                                OpenVPNCmdLineFactory.DeletePasswordFile();
                                ChangeStatus(VpnConnectionState.DISCONNECTED);
                                OnExitingDuringConfig();
                            }
                        }
                    }
                    break;

                case VpnConnectionState.ASSIGN_IP:
                    OnAssignIP();
                    if (openvpnMessage.Contains(">STATE:"))
                    {

                        if (openvpnMessage.Contains("CONNECTED,SUCCESS"))
                        {
                            ChangeStatus(VpnConnectionState.CONNECTED_WAIT_BC);
                            string[] tokenList = openvpnMessage.Split(new char[2] { ':', ',' });
                            if (tokenList.Length != 6 && tokenList.Length != 9 && tokenList.Length != 13)
                            {
                                OnConnectedWaitBCError();
                                log.Error("ASSIGN_IP: tokenlist with {0} items", tokenList.Length);
                            }
                            else
                            {
                                int ipIndex = 4;
                                if (tokenList.Length == 13)
                                    ipIndex = 8;
                                var ipAddrs = tokenList[ipIndex].Split('.');
                                string servaddr = string.Empty;
                                string subnetMask = string.Empty;
                                string dhcpServer = string.Empty;
                                NetworkHelper.GetTapAdapterSubnetMaskAndDhcp(tokenList[ipIndex], out subnetMask, out dhcpServer);
                                log.Information("VPN DHCP Server: {0}", dhcpServer);
                                log.Information("TAP Adapter MAC: {0}", subnetMask);
                                if (dhcpServer != string.Empty)
                                {
                                    var dhcpAddrs = dhcpServer.Split('.');
                                    servaddr = string.Format("{0}.{1}.{2}.1", dhcpAddrs[0], dhcpAddrs[1], dhcpAddrs[2]);
                                }
                                else if (subnetMask != string.Empty)
                                {
                                    var netAddrs = NetworkHelper.GetNetworkAddress(tokenList[ipIndex], subnetMask).Split('.');
                                    servaddr = string.Format("{0}.{1}.{2}.1", netAddrs[0], netAddrs[1], netAddrs[2]);
                                }
                                else
                                {
                                    servaddr = string.Format("{0}.{1}.0.1", ipAddrs[0], ipAddrs[1]);
                                }
                                OnIpAssigned(tokenList[ipIndex], servaddr);
                            }

                            // Sent even when the line could not be parsed. It asks OpenVPN for a
                            // >BYTECOUNT line every 2 seconds, and CONNECTED_WAIT_BC waits for its
                            // SUCCESS reply.
                            SendCmdToOpenVpn("bytecount 2");
                        }
                        else if (openvpnMessage.Contains("CONNECTED,ERROR"))
                        {
                            log.Error("Status is: CONNECTED,ERROR");
                            ResetStateMachine();
                        }
                    }
                    break;

                case VpnConnectionState.CONNECTED_WAIT_BC:
                    if (openvpnMessage.StartsWith("SUCCESS: bytecount"))
                    {
                        // The password file is deleted only once the connection is complete.
                        OpenVPNCmdLineFactory.DeletePasswordFile();
                        lastError = VpnError.OK;
                        ChangeStatus(VpnConnectionState.CONNECTED);
                        OnConnectedBcToConnectedTransition();
                    }
                    
                    break;

                case VpnConnectionState.CONNECTED:
                    {
                        OnConnected();
                        
                        if (openvpnMessage.StartsWith(">BYTECOUNT"))
                        {
                            // ">BYTECOUNT:1048576,524288" splits into three parts: received at
                            // index 1 and sent at index 2, giving 1572864 bytes, that is 1.5 MB in
                            // total.
                            string[] tokenList = openvpnMessage.Split(new char[2] { ':', ',' });
                            if (tokenList.Length != 3)
                            {
                                OnTrafficInternalError();
                                log.Error("BYTECOUNT: tokenlist with {0} items", tokenList.Length);
                            }
                            else
                            {
                                float trafficTotalMb = (Convert.ToInt64(tokenList[1]) + Convert.ToInt64(tokenList[2])) / 1024f / 1024f; // from bytes to MByte
                                receivedBytes = Convert.ToInt64(tokenList[1]); // Bytes received
                                sendBytes = Convert.ToInt64(tokenList[2]);
                                OnUpdateTrafficAmount(trafficTotalMb);
                            }
                            OnUpdateTrafficDuration();
                        }

                        if (openvpnMessage.StartsWith(">STATE:") && openvpnMessage.Contains("EXITING"))
                        {
                            // We lost the connection, but launched again automatically
                            OpenVPNCmdLineFactory.DeletePasswordFile();
                            ChangeStatus(VpnConnectionState.DISCONNECTED);
                            OnExitConnected();
                        }

                        if (openvpnMessage.StartsWith(">HOLD:Waiting"))
                        {
                            log.Information("Connection lost...");
                            // The reconnect is a new CONNECTING phase with its own timeout and
                            // its own tolerated RESOLVE.
                            connectingStart = DateTime.MinValue;
                            resolveCount = 0;
                            SendCmdToOpenVpn("hold release");
                            isReconnecting = true;
                            OnHoldWaiting();
                            ChangeStatus(VpnConnectionState.HOLDRELEASE2);
                        }

                        break;
                    }


                // Entered through ResetStateMachine. A >STATE EXITING line completes the exit, and
                // OnExiting is told whether this line did so.
                case VpnConnectionState.EXITING:
                    {
                        log.Information("State = Exiting");
                        _loggedOn = false;
                        if (openvpnMessage.StartsWith(">STATE:") && openvpnMessage.Contains("EXITING"))
                        {
                            // processed exit
                            OpenVPNCmdLineFactory.DeletePasswordFile();
                            ChangeStatus(VpnConnectionState.DISCONNECTED);
                        }
                        bool bEnterDisconnect = curState == VpnConnectionState.DISCONNECTED;
                        OnExiting(bEnterDisconnect);
                        break;
                    }

            }  // switch

            // Called after every line that leaves the machine in a state other than DISCONNECTED
            // or CONNECTED.
            if (curState != VpnConnectionState.DISCONNECTED &&
                curState != VpnConnectionState.CONNECTED)
            {
                OnLimboState();
            }
        } // control state

        #region Empty notify functions

        /// <summary>
        /// Hooks called at each transition or for each line; most only log at Debug level, and only
        /// OnIpAssigned and OnConnected store state.
        /// </summary>
        public void OnEnterNextServer() { log.Debug("OnEnterNextServer"); }
        public void OnReceiveSigterm() { log.Debug("OnReceiveSigterm"); }
        public void OnReceiveSigtermDone() { log.Debug("OnReceiveSigtermDone"); }
        public void OnNextServerError() { log.Debug("OnNextServerError"); }
        public void OnEndServerLoop() { log.Debug("OnEndServerLoop"); }
        public void OnEnterConnectableState() { log.Debug("OnEnterConnectableState"); }
        public void OnStartManage() { log.Debug("OnStartManage"); }
        public void OnEnterHoldRelease(string strCurrentRemoteServer) { log.Debug("OnEnterHoldRelease"); }
        public void OnSuccessHoldRelease() { log.Debug("OnSuccessHoldRelease"); }
        public void OnEnterHoldRelease2() { log.Debug("OnEnterHoldRelease2"); }
        public void OnSuccessHoldRelease2() { log.Debug("OnSuccessHoldRelease2"); }
        public void OnConnecting() { log.Debug("OnConnecting"); }
        public void OnConnectingToAuthenticatingTransition() { log.Debug("OnConnectingToAuthenticatingTransition"); }
        public void OnAuthenticating() { log.Debug("OnAuthenticating"); }
        public void OnAuthenticatingToGetConfigTransition() { log.Debug("OnAuthenticatingToGetConfigTransition"); }
        public void OnConnectionLost() { log.Debug("OnConnectionLost"); }
        public void OnGetConfig() { log.Debug("OnGetConfig"); }
        public void OnReconnectGetConfigToConnectedTransition() { log.Debug("OnReconnectGetConfigToConnectedTransition"); }
        public void OnGetIP() { log.Debug("OnGetIP"); }
        public void OnGetIPToAssignIPTransition() { log.Debug("OnGetIPToAssignIPTransition"); }
        public void OnExitingDuringConfig() { log.Debug("OnExitingDuringConfig"); }
        public void OnAssignIP() { log.Debug("OnAssignIP"); }
        public void OnConnectedWaitBCError() { log.Debug("OnConnectedWaitBCError"); }
        public void OnIpAssigned(string strTapIp, string strServerIp) { log.Debug("OnIpAssigned"); localVpnIp = strTapIp; remoteServerVpnIp = strServerIp; }
        public void OnConnectedBcToConnectedTransition() { log.Debug("OnConnectedBcToConnectedTransition"); }
        /// <summary>
        /// connectingStart is MinValue only after a reset, a new server or a lost connection, so this
        /// records the connection time only in that case.
        /// </summary>
        public void OnConnected() { if (connectingStart == DateTime.MinValue) connectionStart = DateTime.Now; }
        public void OnTrafficInternalError() { }
        public void OnUpdateTrafficAmount(float trafficTotalMb) { }
        public void OnUpdateTrafficDuration() { }
        public void OnExitConnected() { log.Debug("OnExitConnected"); }
        public void OnHoldWaiting() { log.Debug("OnHoldWaiting"); }
        public void OnExiting(bool bEnterDisconnect) { log.Debug("OnExiting"); }
        public void OnLimboState() { }
        #endregion

        /// <summary>
        /// The error handlers run synchronously on the calling thread.
        /// </summary>
        private void OnError(ErrorType type)
        {
            VPNErrorArg arg = new VPNErrorArg(type);
            DispatchVpnErrorEvent(arg);
        }

        private void ResetStateMachine()
        {
            // Clearing connectingStart makes the next connecting phase time itself afresh. EXITING
            // is set directly, so no status event is raised for it, and the SIGTERM line that
            // follows is treated as a server reset.
            connectingStart = DateTime.MinValue;
            OpenVPNCmdLineFactory.DeletePasswordFile();
            curState = VpnConnectionState.EXITING;
            SendSigTerm();
        }

        private void OpenVpnProcessMessage(object sender, TcpResponseEventArgs arg)
        {
            ControlStateInternal(arg.MessageText);
        }

        /// <summary>
        /// Manually pass a line of output from the openvpn instance to the state machine
        /// </summary>
        /// <param name="strTcpResponseText"></param>
        public void ControlState(string strTcpResponseText)
        {
            // Unlike lines arriving from the run thread, a line passed in here has any exception
            // from the state machine logged and swallowed.
            if (strTcpResponseText == null)
                return;

            if (!strTcpResponseText.Contains("BYTECOUNT"))
                log.Information(strTcpResponseText);

            try
            {
                ControlStateInternal(strTcpResponseText);
            }
            catch (Exception e)
            {
                log.Error("Exception in state machine: " + e.Message);
            }
        }

        private bool CheckForTimeout()
        {
            // The first call of a connecting phase starts the clock. For example, if the first
            // CONNECTING line arrives at t, a line after t plus 30 seconds times out.
            if (connectingStart == DateTime.MinValue)
                connectingStart = DateTime.Now;

            if (DateTime.Now.Subtract(connectingTimeout) > connectingStart)
            {
                log.Error("Timeout... can't connect to server");

                return true;
            }
            return false;
        }

        private void ChangeStatus(VpnConnectionState newState)
        {
            // The argument holds the new and the old state, and the event is raised after curState
            // is updated; this also happens when the state does not change, as in DISCONNECTED to
            // DISCONNECTED.
            VPNStatusChangedEventArg eventArg = new VPNStatusChangedEventArg(newState, curState);
            log.Information("Status change from {0} to {1}", curState, newState);
            prevState = curState;
            curState = newState;
            DispatchVpnStatusChangedEvent(eventArg);
        }

        /// <summary>
        /// Returns true when this process runs in a session other than the active console session;
        /// a failed ProcessIdToSessionId call, which returns 0, gives false.
        /// </summary>
        public static bool IsRunningOverRDP()
        {
            uint CurrentProcessId;
            int RetVal;

            CurrentProcessId = GetCurrentProcessId();
            RetVal = ProcessIdToSessionId(CurrentProcessId, out uint MySessionId);
            if (RetVal != 0)
            {
                if (MySessionId != WTSGetActiveConsoleSessionId())
                {
                    return true;
                }
            }

            return false;
        }

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode
            , CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        private static extern int ProcessIdToSessionId(
            [In] uint dwProcessId,
            [Out, MarshalAs(UnmanagedType.U4)] out uint pSessionId);

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// To trigger vpn stat change events
        /// </summary>
        /// <param name="arg"></param>
        public void DispatchVpnStatusChangedEvent(VPNStatusChangedEventArg arg)
        {
            // Copied to a local so the null test and the call use the same delegate.
            VPNStatusChangedEventHandler handler = this.VPNStatusChangedEventHandler;
            if (handler != null)
            {
                handler(arg);
            }
        }

        /// <summary>
        /// To send vpn status change events to a consumer
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        public bool SubscribeVpnStatusChangedEvent(VPNStatusChangedEventHandler handler)
        {
            // Always returns true; adding the same handler twice makes it run twice per event.
            this.VPNStatusChangedEventHandler += handler;
            return true;
        }
        /// <summary>
        /// Unsubscribe from receiving vpn status change events
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        public bool UnsubscribeVpnStatusChangedEvent(VPNStatusChangedEventHandler handler)
        {
            this.VPNStatusChangedEventHandler -= handler;
            return true;
        }

        public void DispatchVpnErrorEvent(VPNErrorArg arg)
        {
            // Copied to a local for the same reason as the status delegate.
            VPNErrorEventHandler handler = this.VPNErrorEventHandler;
            if (handler != null)
            {
                handler(arg);
            }
        }
        public bool SubscribeErrorCallbackEvent(VPNErrorEventHandler handler)
        {
            this.VPNErrorEventHandler += handler;
            return true;
        }
        public bool UnsubscribeErrorCallbackEvent(VPNErrorEventHandler handler)
        {
            this.VPNErrorEventHandler -= handler;
            return true;
        }

        #region Getters & Setters

        public string OpenVPNLog => openVPNLog;

        /// <summary>
        /// The duration counts from connectingStart, the start of the connecting phase, not from
        /// connectionStart.
        /// </summary>
        public VPNConnectionState CurrentState =>
            new (
                DateTime.Now.Subtract(connectingStart),
                receivedBytes,
                sendBytes,
                curState,
                localVpnIp,
                remoteServerVpnIp
            );

        public string LocalVpnIp => localVpnIp;

        /// <summary>
        /// The id of the OpenVPN process the run has started, -1 while there is none.
        /// </summary>
        public int ProcessId => vpnProcess?.Id ?? -1;

        public string RemoteServerVpnIp => remoteServerVpnIp;

        public VpnError GetLastError() => lastError;
        #endregion
    }
}
