namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    public class WwhCommandRequest
    {
        public string CommonName { get; set; }                
        public string Command { get; set; }        
        public string CommandType { get; set; }
        public object CommandParameter { get; set; }
        /// <summary>
        /// Defaults to 60 when the caller leaves WaitDuration unset.
        /// </summary>
        public int WaitDuration { get; set; } = 60;        
    }
}
