using System.Collections.Generic;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Lists may be null when a dependency kind is not constrained; nothing here defaults them.
    /// </summary>
    public class RolloutDependenciesDto
    {
        public List<SoftwareDependencyDto> Software { get; set; }
        public string MinimumOSVersion { get; set; }
        public List<string> HardwareFamily { get; set; }
        public List<string> HardwareType { get; set; }

    }
}
