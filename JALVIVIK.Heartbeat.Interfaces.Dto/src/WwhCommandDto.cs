using System;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Parameter stays an untyped object until a consumer converts it to a concrete type.
    /// </summary>
    public class WwhCommandDto
    {
        public string CommonName { get; set; }
        public string Action { get; set; }
        public string Type { get; set; }
        public Guid ActionId { get; set; }
        public Object Parameter { get; set; }
    }
}
