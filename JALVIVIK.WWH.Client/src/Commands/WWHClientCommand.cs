/*
 * Sends one command to the server and blocks until its reply is handled: Execute builds a POST
 * carrying the client certificate, writes the body synchronously, then starts the response
 * asynchronously and waits on allDone, which RequestFinished sets from the callback thread. The
 * fields success, serverResponse and error are written on that thread and are read through
 * Execute's return value, ServerResponse and Error after Execute returns. Web failures are mapped
 * from the WebException status, and then from any HTTP status, to WwhError values. Abort cancels
 * the pending request, which the callback reports as a failure so that a waiting Execute returns
 * false.
 */
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.WWH.Client;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace JALVIVIK.WWH.Client.Commands
{
    /// <summary>
    /// Base class for one HTTP POST to the current server; subclasses set only the body, query
    /// string and extra timeout. An instance holds one request at a time; Execute may be called
    /// again to retry it.
    /// </summary>
    public class WWHClientCommand
    {
        protected SessionContext context;
        /// <summary>
        /// Manual reset, so it stays signalled after Set until the next Execute resets it.
        /// </summary>
        private ManualResetEvent allDone = new ManualResetEvent(false);
        /// <summary>
        /// Kept in a field because RequestFinished and Abort both use it; replaced on every
        /// Execute.
        /// </summary>
        private HttpWebRequest request = null;
        /// <summary>
        /// Set by RequestFinished before it signals allDone; Execute returns it only after the wait
        /// has succeeded.
        /// </summary>
        private bool success = false;
        protected string clientResponse = "";
        /// <summary>
        /// Assigned only when a 200 reply is read, and not cleared by Execute, so a failed retry
        /// keeps the earlier body.
        /// </summary>
        protected string serverResponse = "";
        protected string queryString = "";
        /// <summary>
        /// Not reset by Execute, so it is only meaningful after a false return; the
        /// missing-certificate return leaves the earlier value.
        /// </summary>
        private WwhError error;
        /// <summary>
        /// Milliseconds added to the server delay for the request timeout; the init command lowers
        /// it to 10000.
        /// </summary>
        protected int addDelay = 20000;
        protected ILogger log = Serilog.Log.ForContext<WWHClientCommand>();

        public virtual bool Execute()
        {
            // The body defaults to "[]" so the POST always carries a JSON array.
            byte[] payload = Encoding.UTF8.GetBytes("[]");   // default empty payload
            // Reset first so a signal left from a previous run cannot end this run's wait early.
            allDone.Reset();
            // Without a client certificate nothing is sent and Error is not updated.
            if (context.Certificate == null)
            {
                return false;
            }
            if (clientResponse != "")
            {
                payload = Encoding.UTF8.GetBytes(clientResponse);
            }


            // The query string is appended to the server address text as is, with no separator
            // handling.
            request = (HttpWebRequest)WebRequest.Create(Convert.ToString(context.CurrentServer) + queryString);
            request.KeepAlive = true;
            request.Method = "POST";
            request.ClientCertificates.Add(context.Certificate);
            request.ContentType = "application/json";
            request.ContentLength = payload.Length;
            // The executing assembly's file version is placed between semicolons after the fixed
            // agent name.
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string productVersion = versionInfo.FileVersion;
            request.UserAgent = "AWCPcsharpUserAgent" + ";" + productVersion + ";";
            // Timeout in milliseconds, e.g. a server delay of 30000 plus the default 20000 gives
            // 50000; the wait below reuses this value.
            request.Timeout = context.HeartbeatDelay.ServerDelay + addDelay;
            // A named connection group keeps these keep-alive connections apart from other
            // requests in the process.
            request.ConnectionGroupName = "WWH";
            request.Proxy = context.Proxy;

            log.Information("Executing WWH Command: " + context.CurrentServer + queryString + " with payload: {" + clientResponse + "}");

            if (payload.Length > 0)
            {
                try
                {
                    // Write payload into request stream
                    Stream st = request.GetRequestStreamAsync().GetAwaiter().GetResult();
                    st.Write(payload, 0, payload.Length);
                    st.Close();
                }
                catch (WebException exc)
                {
                    // A DNS failure is blamed on the proxy only when the exception message
                    // contains the proxy's host name; otherwise it is blamed on the server.
                    if (exc.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        if ((context.Proxy != null) && (context.Proxy.Address != null) && exc.Message.Contains(context.Proxy.Address.DnsSafeHost))
                        {
                            error = WwhError.PROXY_DNS_FAILED;
                        }
                        else
                        {
                            error = WwhError.WWH_DNS_FAILED;
                        }
                    }
                    else if (exc.Status == WebExceptionStatus.TrustFailure)
                    {
                        error = WwhError.TRUST_FAILURE;
                    }
                    else if (exc.Status == WebExceptionStatus.ProtocolError)
                    {
                        error = WwhError.CONNECT_FAILED;
                    }
                    else if (exc.Status == WebExceptionStatus.Timeout)
                    {
                        error = WwhError.CONNECT_TIMEOUT;
                    }
                    else
                    {
                        error = WwhError.WWH_SERVER_ERROR;
                    }
                    log.Error("Command Error: {0}", exc.Message);
                    return false;
                }
                catch (Exception exc)
                {
                    // Any non-web exception while writing the body counts as a server error.
                    log.Error("Command Error: {0}", exc.Message);
                    error = WwhError.WWH_SERVER_ERROR;
                    return false;
                }
            }

            try
            {
                // The response is handled on a callback thread, and Execute then waits on allDone
                // until RequestFinished has set it or the timeout has passed.
                request.BeginGetResponse(new AsyncCallback(RequestFinished), null);
            }
            catch (WebException exc)
            {
                // A synchronous failure that carries an HTTP reply: 503 marks the server as busy,
                // while any other code counts as a server error.
                if (exc.Response != null)
                {
                    if (((HttpWebResponse)exc.Response).StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        log.Error("Executing WWH Command failed: " + exc.Message);
                        error = WwhError.WWH_ISDOINGSTH;
                    }
                    else
                    {
                        log.Error("Executing WWH Command failed: " + exc.Message);
                        error = WwhError.WWH_SERVER_ERROR;
                    }
                    exc.Response.Close();
                }
                else
                {
                    log.Error("Command Error: {0}", exc.Message);
                    error = WwhError.WWH_SERVER_ERROR;
                }
                return false;
            }
            catch (Exception exc)
            {
                log.Error("Command Error: {0}", exc.Message);
                error = WwhError.WWH_SERVER_ERROR;
                return false;
            }

            // BeginGetResponse does not apply request.Timeout, so the wait does: a request still
            // unanswered then is aborted and fails as timed out. Every path in RequestFinished
            // must call Set.
            if (!allDone.WaitOne(request.Timeout))
            {
                // Abort makes the callback run with RequestCanceled and set allDone; waiting again
                // without a limit lets the callback finish before error is overwritten here, so a
                // timed-out command ends with CONNECT_TIMEOUT rather than the callback's
                // WWH_SERVER_ERROR.
                request.Abort();
                allDone.WaitOne();
                log.Error("Executing WWH Command failed: timed out");
                error = WwhError.CONNECT_TIMEOUT;
                return false;
            }

            if (serverResponse != "")
            {
                log.Information("Command OK. Response is: " + serverResponse);
            }
            else
            {
                log.Information("Command OK.");
            }

            // Returns what RequestFinished decided; a 200 reply with an empty body still counts as
            // success.
            return success;
        }

        /// <summary>
        /// Callback for BeginGetResponse; it reads the request field, since the state argument
        /// passed is null.
        /// </summary>
        private void RequestFinished(IAsyncResult result)
        {
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.EndGetResponse(result);
            }
            catch (WebException exc)
            {
                // The first chain picks an error from the status alone; the second decides logging
                // and early signalling, and lets an HTTP reply or a secure-channel failure replace
                // that error.
                if (exc.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    if ((context.Proxy != null) && (context.Proxy.Address != null) && exc.Message.Contains(context.Proxy.Address.DnsSafeHost))
                    {
                        error = WwhError.PROXY_DNS_FAILED;
                    }
                    else
                    {
                        error = WwhError.WWH_DNS_FAILED;
                    }
                }
                else if (exc.Status == WebExceptionStatus.TrustFailure)
                {
                    error = WwhError.TRUST_FAILURE;
                }
                else if (exc.Status == WebExceptionStatus.ProtocolError)
                {
                    error = WwhError.CONNECT_FAILED;
                }
                else if (exc.Status == WebExceptionStatus.Timeout)
                {
                    error = WwhError.CONNECT_TIMEOUT;
                }
                else
                {
                    error = WwhError.WWH_SERVER_ERROR;
                }

                if (exc.Status == WebExceptionStatus.Timeout)
                {
                    log.Error("Executing WWH Command failed: " + exc.Message);
                    success = false;
                    allDone.Set();
                    return;
                }
                else if (exc.Status == WebExceptionStatus.RequestCanceled)
                {
                    success = false;
                    allDone.Set();
                    return;
                }
                else if (exc.Response != null)
                {
                    if (((HttpWebResponse)exc.Response).StatusCode == HttpStatusCode.Forbidden)
                    {
                        log.Error("Executing WWH Command failed: " + exc.Message);
                        error = WwhError.SC_CRITICAL;
                    }
                    else
                    {
                        log.Error("Executing WWH Command failed: " + exc.Message);
                        error = WwhError.WWH_SERVER_ERROR;
                    }
                    // Closing the reply frees its keep-alive connection for the next command.
                    exc.Response.Close();
                }
                else if (exc.Status == WebExceptionStatus.SecureChannelFailure)
                {
                    error = WwhError.AUTH_FAILED;

                }
                log.Error("Executing WWH Command failed: " + exc.Message);
                success = false;
                allDone.Set();
                return;
            }

            // EndGetResponse throws for 4xx and 5xx replies, so the non-200 branch catches other
            // codes such as 204, which also fail.
            if (response != null)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                // StreamReader decodes as UTF-8 unless a byte order mark names
                                // another encoding.
                                serverResponse = sr.ReadToEnd();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // The connection dropped while the body was read.
                        log.Error("Executing WWH Command failed: " + exc.Message);
                        error = WwhError.WWH_SERVER_ERROR;
                        success = false;
                        allDone.Set();
                        return;
                    }
                    finally
                    {
                        // Runs on both paths; on a read failure allDone has already been set
                        // before the reply is closed.
                        response.Close();
                    }
                }
                else
                {
                    log.Error("Executing WWH Command failed: No Response found!");
                    response.Close();
                    success = false;
                    allDone.Set();
                    return;
                }
            }
            else
            {
                log.Error("Executing WWH Command failed: No Response found!");
                success = false;
                allDone.Set();
                return;
            }

            // Reached only after a 200 body has been read in full.
            success = true;
            allDone.Set();
        }

        public void Abort()
        {
            // A blocked Execute then returns false once the callback signals, with error left as
            // WWH_SERVER_ERROR.
            request?.Abort();
        }

        /// <summary>
        /// Raw body of the last 200 reply; read it after Execute returns true.
        /// </summary>
        public string ServerResponse
        {
            get
            {
                return serverResponse;
            }
        }

        /// <summary>
        /// The reason for the last failure, to be read after Execute returns false.
        /// </summary>
        public WwhError Error
        {
            get
            {
                return error;
            }
        }
    }
}
