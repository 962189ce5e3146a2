using System;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Type() returns the task type tag used for events.
    /// </summary>
    public static class WwhParameterEvent 
    {
        public static string Type() { return "process_event"; }
    }
    /// <summary>
    /// Action strings are matched literally by both sides; changing a value breaks existing peers.
    /// </summary>
    public static class WwhParameterAction 
    {
        public const string StartVpn = "start_vpn";
        public const string StopVpn = "stop_vpn";
        public const string GetClientLog = "get_client_log";
        public const string TriggerRollout = "trigger_rollout";
        public const string Reboot = "reboot";
        public const string PushConfig = "push_config";
        public const string PullConfig = "pull_config";
        public const string ExtendVm = "extend_vm";
        public const string SetRoutedNetworks = "set_routed_networks";


        public static string Type() { return "process_action"; }

        /// <summary>
        /// Selects which part of the config a push carries; values match ConfigEndpoint entries.
        /// </summary>
        public static class PushConfigParameter
        {
            public const string DeviceInfo = "device_info";
            public const string LocalNetworks = "local_networks";
            public const string RoutedNetworks = "routed_networks";            
            public const string RpForwards = "rp_forwards";
        }

        /// <summary>
        /// Same strings as the push side but covers user_info instead of device_info and
        /// local_networks.
        /// </summary>
        public static class PullConfigParameter
        {
            public const string RoutedNetworks = "routed_networks";
            public const string RpForwards = "rp_forwards";
            public const string UserInfo = "user_info";
        }
    }

}
