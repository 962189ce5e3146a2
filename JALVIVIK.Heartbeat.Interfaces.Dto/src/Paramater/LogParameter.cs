namespace JALVIVIK.Heartbeat.Interfaces.Dto.Paramater
{
    /// <summary>
    /// Number of log rows requested; 0 when not given.
    /// </summary>
    public class LogParameter
    {
        public int Rows { get; set; }
    }
}
