using System.Collections.Generic;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.WWH.Client;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard
{
    /// <summary>
    /// Settings for the client: server, enrolment and tool paths, and the sign-in state shown in
    /// the app.
    /// </summary>
    public class AppSettings
    {
        // wwh URI
        public string WwhServer { get; set; }

        // scep URI
        public string ScepUrl { get; set; }

        // Scep cert path
        public string ScepPath { get; set; }

        // open ssl path
        public string OpensslPath { get; set; }

        // open vpn path
        public string OpenVpnPath { get; set; }

        // Tap driver adapter name
        public string TapAdapterName { get; set; }

        // Wwh server list for legacy configuration
        public List<string> WwhServerListLegacy { get; set; }

        // Authentication type
        public AuthenticationType AuthenticationType { get; set; }

        // Smart card password
        public string SmartCardPassword { get; set; }

        // Certificate common name
        public string CertificateCommonName { get; set; }

        /// <summary>
        /// True when the sign-in for this profile has succeeded; shown code never sets it.
        /// </summary>
        public bool AuthStatus { get; set; }

        public UserInfoResponse UserInfo { get; set; }

        /// <summary>
        /// Lower-case name kept as is; renaming it changes the serialized property name.
        /// </summary>
        public bool isSelected { get; set; }
        
    }
}
