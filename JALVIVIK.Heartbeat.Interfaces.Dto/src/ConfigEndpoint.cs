namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Endpoint names reused as keys; several equal the PushConfig and PullConfig strings and must
    /// stay in step.
    /// </summary>
    public static class ConfigEndpoint 
    {
        public const string DeviceInfo = "device_info";        
        public const string LocalNetworks = "local_networks";
        public const string RoutedNetworks = "routed_networks";        
        public const string RpForwards = "rp_forwards";
        public const string IotServerList = "iot_server_list";
        public const string VpnServerList = "vpn_server_list";
        public const string WwhConfig = "wwh_config";
        public const string Vm = "vm";
        public const string UserInfo = "user_info";
    }
}
