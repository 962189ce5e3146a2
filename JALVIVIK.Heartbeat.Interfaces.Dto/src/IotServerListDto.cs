namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Endpoint data for IoT pushes; paths are relative to Host or Ip.
    /// </summary>
    public class IotServerListDto
    {
        public string Host { get; set; }
        public string Ip { get; set; }
        public string TokenRegPath { get; set; }
        public string DataPushPath { get; set; }
    }
}
