namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Identifies the reporting device; BuildNr defaults to 0 when the sender omits it.
    /// </summary>
    public class DeviceInfoDto
    {
        public string SerialNumber { get; set; }
        public string DeviceType { get; set; }
        public string FwVersion { get; set; }
        public int BuildNr { get; set; }
    }
}
