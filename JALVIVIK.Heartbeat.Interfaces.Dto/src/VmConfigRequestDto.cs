using System;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// extendFor is an int with no unit fixed here; ID 0 means unset.
    /// </summary>
    public class VmConfigRequestDto
    {
        public int ID { get; set; }
        public string Action { get; set; }
        public int extendFor { get; set; }
    }
}
