using System.Collections.Generic;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Enum values serialize as numbers here, so reordering members changes the wire meaning.
    /// </summary>
    public enum HeartbeatScopeDto
    {
        All,
        Heartbeat,
        Rollout,
        Iot
    }

    public class HeartbeatTokenRequest
    {
        public List< HeartbeatScopeDto> Scopes { get; set; }        
    }
}
