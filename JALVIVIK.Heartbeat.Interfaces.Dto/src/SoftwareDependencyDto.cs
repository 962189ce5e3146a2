using System;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Public fields; both may be null when absent from the payload.
    /// </summary>
    public class SoftwareDependencyDto
    {
        public string Identifier;
        public string Version;
    }
}
