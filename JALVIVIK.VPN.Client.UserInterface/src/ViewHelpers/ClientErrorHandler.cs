/*
 * Keeps at most one error for the user to see, built from VPN, TAP adapter and WWH failure codes
 * with a priority, a localized message and an expiry. The three Add*Error methods map a code to a
 * message and pass it to AddError. AddError drops repeats of the stored error and lets an expired
 * one lapse; otherwise it keeps the new error if its priority value is at least the stored one's.
 * Codes without a mapping clear the stored error of that source instead. GetCurrentError drops an
 * expired error before returning, so callers that poll it see errors vanish on their own.
 */
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client.Models;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VpnTap.Modules;
using Microsoft.Extensions.Configuration;
using Serilog;
using System;

namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers
{
    public class ClientErrorHandler
    {
        private static ILogger log = Log.ForContext(typeof(ClientErrorHandler));

        /// <summary>
        /// The single error on show, where null means none; new errors replace it, and nothing is
        /// queued behind it.
        /// </summary>
        private ClientError? currentError;

        private readonly string tapAdapterName;

        public ClientErrorHandler(IConfiguration? configuration = null)
        {
            // Without a configuration or this key, the adapter name is empty; it is used only in
            // the TAP_INVALID message.
            tapAdapterName = configuration?["Settings:TapAdapterName"] ?? "";
        }

        public void AddVpnError(VpnError vpnError)
        {
            ClientError error = new ClientError();

            error.Priority = ClientErrorPriority.high;
            error.Type = ClientErrorType.VPN;
            error.Date = DateTime.Now;
            // VPN errors expire 20 seconds after being raised, and an identical report within that
            // window is ignored by AddError.
            error.Expiration = DateTime.Now.AddSeconds(20);

            switch (vpnError)
            {
                case VpnError.AUTH_FAILED:
                    error.Message = GenericContentsRsrc.VpnAuthFailed;
                    break;
                case VpnError.CONNECT_FAILED:
                    error.Message = GenericContentsRsrc.VpnConnectFailed;
                    break;
                case VpnError.PROXY_AUTH_FAILED:
                    error.Message = GenericContentsRsrc.ProxyAuthFailed;
                    break;
                case VpnError.TAP_INVALID:
                    // Formats the resource with the raise time as argument 0 and the adapter name
                    // as argument 1.
                    error.Message = string.Format(GenericContentsRsrc.TapInvalid, error.Date, tapAdapterName);
                    break;
                default:
                    // An unmapped VPN code leaves Message empty, so the check below adds nothing,
                    // and any stored VPN error is cleared.
                    ResetError(ClientErrorType.VPN);
                    break;
            }

            if (!String.IsNullOrEmpty(error.Message)) { AddError(error); }
        }

        public void AddTapError(TapStatus tapStatus)
        {
            ClientError error = new ClientError();

            error.Priority = ClientErrorPriority.critical;
            error.Type = ClientErrorType.CLIENT;
            error.Date = DateTime.Now;
            // Adapter errors are critical and last a day; every TapStatus, including values with
            // no case, gives the same no-adapter message, so the message is never empty.
            error.Expiration = DateTime.Now.AddDays(1);

            switch (tapStatus)
            {
                case TapStatus.NO_TAP_FOUND:
                    error.Message = GenericContentsRsrc.NoTapFound;
                    break;
                case TapStatus.TAP_HAS_BEEN_REMOVED:
                    error.Message = GenericContentsRsrc.NoTapFound;
                    break;
                default:
                    error.Message = GenericContentsRsrc.NoTapFound;
                    break;
            }

            AddError(error);
        }

        public void AddWwhError(WwhError wwhError)
        {
            ClientError error = new ClientError();

            error.Priority = ClientErrorPriority.medium;
            error.Type = ClientErrorType.WWH;
            error.Date = DateTime.Now;
            error.Expiration = DateTime.Now.AddSeconds(20);

            switch (wwhError)
            {

                case WwhError.CONNECT_FAILED:
                    error.Message = GenericContentsRsrc.WWHConnectFailed;
                    break;
                case WwhError.CONNECT_TIMEOUT:
                    error.Message = GenericContentsRsrc.WWHConnectTimeout;
                    break;
                case WwhError.PROXY_NEGOTIATION_ERROR:
                    error.Message = GenericContentsRsrc.WWHProxyAuthFailed;
                    break;
                case WwhError.PROXY_DNS_FAILED:
                    error.Message = GenericContentsRsrc.WWHProxyDnsFailed;
                    break;
                case WwhError.PROXY_CONNECT_FAILED:
                    error.Message = GenericContentsRsrc.WWHProxyConnectFailed;
                    break;
                case WwhError.DNS_FAILED:
                    error.Message = GenericContentsRsrc.WWHDnsFailed;
                    break;
                case WwhError.AUTH_FAILED:
                    error.Message = GenericContentsRsrc.WWHAuthFailed;
                    break;
                case WwhError.TRUST_FAILURE:
                    error.Message = GenericContentsRsrc.TrustFailure;
                    break;
                case WwhError.WWH_SERVER_ERROR:
                    error.Message = GenericContentsRsrc.WwhServerError;
                    break;
                case WwhError.SSL_CONNECTION:
                    error.Message = GenericContentsRsrc.WwhSslError;
                    break;
                default:
                    ResetError(ClientErrorType.WWH);
                    break;
            }

            if (!String.IsNullOrEmpty(error.Message)) { AddError(error); }
        }

        /// <summary>
        /// Overwrites Date with the current time. An identical error by message, priority and type
        /// is ignored while the stored one has not expired, so repeated reports neither log nor
        /// extend its expiry.
        /// </summary>
        public void AddError(ClientError error)
        {
            error.Date = DateTime.Now;

            if (currentError != null &&
                currentError.Expiration >= DateTime.Now &&
                error.Message == currentError.Message &&
                error.Priority == currentError.Priority &&
                error.Type == currentError.Type)
            {
                return;
            }

            // This is logged before the priority check, so an error that loses to a higher-ranked
            // stored one is still written to the log.
            log.Warning("Client error ({Type}, priority {Priority}): {Message}", error.Type, error.Priority, error.Message);

            //initial replacement
            if (currentError != null &&
                currentError.Expiration < DateTime.Now)
            {
                // Clearing an expired error first lets any new error take its place whatever its
                // priority.
                currentError = null;
            }

            //add first error
            if (currentError == null)
            {
                currentError = error;
            }

            //add newer, more important error
            if (currentError.Priority <= error.Priority)
            {
                // Equal priority also replaces, so the latest error of equal rank wins, and
                // ranking follows the enum's underlying values. When currentError was just set
                // above, this assigns the same object again.
                currentError = error;
            }
        }

        /// <summary>
        /// Clears only when the stored error came from the same source, so a VPN reset leaves a
        /// stored CLIENT or WWH error in place.
        /// </summary>
        public void ResetError(ClientErrorType type)
        {
            //check if current error is of same repspective type
            if (currentError != null && currentError.Type == type)
            {
                currentError = null;
            }
        }

        public ClientError? GetCurrentError()
        {
            //reset current error if expired
            if (currentError != null && currentError.Expiration < DateTime.Now)
            {
                // An error whose Expiration was never set keeps DateTime.MinValue and is dropped
                // on the first call.
                currentError = null;
            }
            return currentError;
        }
    }
}
