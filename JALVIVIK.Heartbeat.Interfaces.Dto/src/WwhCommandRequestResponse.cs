using Newtonsoft.Json;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Members travel as numbers, so insert only at the end; MessageReceieved keeps its spelling
    /// for compatibility of names.
    /// </summary>
    public enum WwhCommandRequestResponseStatus
    {
        None,
        MessageSent,
        MessageReceieved,
        Failed,
        Success
    }    
    public class WwhCommandRequestResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }
        public object Data { get; set; }
        public WwhCommandRequestResponseStatus Status { get; set; }

        /// <summary>
        /// JSON round trip turns Data into T; null Data gives default(T), mismatched shapes throw.
        /// </summary>
        public T GetData<T>()
        {
            var p = JsonConvert.SerializeObject(Data);
            return JsonConvert.DeserializeObject<T>(p);
        }

    }
}
