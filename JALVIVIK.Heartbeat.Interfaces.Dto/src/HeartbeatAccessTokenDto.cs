using System;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Time-bounded access token; callers should treat it as usable only between BeginDate and
    /// EndDate.
    /// </summary>
    public class HeartbeatAccessTokenDto
    {
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Jwt { get; set; }
        public string IotTimeseriesUrl { get; set; }
    }
}
