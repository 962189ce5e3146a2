/*
 * Holds the client's saved preferences as plain data: language and window options, the stored user
 * accounts with their authentication choices, and proxy settings, where only the proxy method adds
 * any logic.
 */
using System.Collections.Generic;
using JALVIVIK.VPN.Client.UserInterface.Models;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard
{
    public class ProxySetting
    {
        private string _method;

        public string Method
        {
            // An unset or empty method reads back as "none", so callers always get a value.
            get { return string.IsNullOrEmpty(_method) ? "none" : _method; }
            set { _method = value; }
        }

        public string IP { get; set; }	
        public string Port { get; set; }	
        public bool Retry { get; set; }

        public bool UseProxy { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips this property, so the password is neither written out nor read
        /// back when settings are serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Password { get; set; }

        public string User { get; set; }
        public string Verbose { get; set; }	
    }


    public class UserSetting
    {
        public string Language { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so entries can be added straight away.
        /// </summary>
        public List<UserData> UserDataList { get; set; } = new List<UserData>();

        public bool IsMinimized { get; set; }

        public bool IsWwhLegacy { get; set; }

        public bool ShowInTaskbar { get; set; }

        public bool DisableRemoteVpn { get; set; }

        public ProxySetting ProxySetting { get; set; }


    }

    public class UserData
    {
        public string Username { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public string SmartCardPassword { get; set; }

        public string CertificateCommonName { get; set; }

        public bool AuthStatus { get; set; }
       
        public bool isSelected { get; set; }
    }
}
