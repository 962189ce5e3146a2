namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Network and Subnet are kept as strings with no format check.
    /// </summary>
    public class LocalNetworkDto
    {
        public string Network { get; set; }
        public string Subnet { get; set; }

    }
}
