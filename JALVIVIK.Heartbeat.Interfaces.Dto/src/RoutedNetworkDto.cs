namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    public class RoutedNetworkDto
    {
        public string RemoteNetwork { get; set; }
        public string RemoteSubnet { get; set; }
        public string Gateway { get; set; }
        /// <summary>
        /// Status is a raw int with no enum mapping here.
        /// </summary>
        public int Status { get; set; }
    }
}
