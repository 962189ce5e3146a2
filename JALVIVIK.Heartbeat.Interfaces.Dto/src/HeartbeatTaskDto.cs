using System;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Type selects how Parameter is read.
    /// </summary>
    public class HeartbeatTaskDto
    {
        public string Type { get; set; }
        public HeartbeatParameterDto Parameter { get; set; }
    }
}
