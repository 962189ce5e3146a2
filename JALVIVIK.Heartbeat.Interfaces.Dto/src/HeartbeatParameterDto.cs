using JALVIVIK.Heartbeat.Interfaces.Result.Dto.Result;
using Newtonsoft.Json;
using System;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    public class HeartbeatParameterDto
    {
        public HeartbeatParameterDto() { }
        /// <summary>
        /// Copies only Action, ActionId and Parameter; CommonName and Type of the command are
        /// dropped. Throws if wwhCommand is null.
        /// </summary>
        public HeartbeatParameterDto(WwhCommandDto wwhCommand)
        {
            Parameter = wwhCommand.Parameter;
            Action = wwhCommand.Action;
            ActionId = wwhCommand.ActionId;
        }

        public string Action { get; set; }
        public Guid ActionId { get; set; }
        public Object Parameter { get; set; }

        /// <summary>
        /// Round-trips Parameter through JSON to turn a loosely typed object into T. A null
        /// Parameter yields default(T); a shape mismatch throws from Newtonsoft.
        /// </summary>
        public T SerializeParameter<T>()
        {
            var p = JsonConvert.SerializeObject(Parameter);
            return JsonConvert.DeserializeObject<T>(p);
        }
    }
}
