using System.Collections.Generic;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{        
    /// <summary>
    /// Tasks starts empty, so callers can add without a null check unless a payload sets it to
    /// null.
    /// </summary>
    public class HeartbeatResultDto
    {
        public List<HeartbeatTaskDto> Tasks { get; set; } = new List<HeartbeatTaskDto>();
    }
}
