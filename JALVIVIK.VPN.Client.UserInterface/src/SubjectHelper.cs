using System.Configuration;

using Serilog;

namespace JALVIVIK.VPN.Client.UserInterface
{
    public static class SubjectHelper
    {
        /// <summary>
        /// gets the certificate subject for certificate/smartcard based connections
        /// </summary>
        /// <param name="bSilent">If 'silentMode' shall be used, true, else false</param>
        /// <returns>certificate subject info as string</returns>
        public static string GetCertSubject(bool bSilent)
        {
            // Only the key's presence counts. Any value, even an empty one, skips the
            // authentication-type query.
            if (ConfigurationManager.AppSettings["UseUnlockCode"] != null)
            {
                return Smartcard.CertificateHelper.GetCurrentSoftwareCertCommonName();
            }

            // The returned authentication type is discarded, so either path yields the same
            // software-certificate common name.
            GlobalContext.GetAuthenticationType();

            return Smartcard.CertificateHelper.GetCurrentSoftwareCertCommonName();
        }

        private static ILogger log = Log.ForContext(typeof(SubjectHelper));
    }
}
