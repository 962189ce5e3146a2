namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Maps ForwardPort to TargetIp:TargetPort; ports are not range-checked.
    /// </summary>
    public class RpForwardDto
    {
        public int ForwardPort { get; set; }
        public int TargetPort { get; set; }
        public string TargetIp { get; set; }
    }
}
