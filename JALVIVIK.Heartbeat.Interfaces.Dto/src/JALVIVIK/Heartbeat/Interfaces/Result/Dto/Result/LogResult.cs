namespace JALVIVIK.Heartbeat.Interfaces.Result.Dto.Result
{
    /// <summary>
    /// Carries log text returned for a log request; Text may be null when nothing was read.
    /// </summary>
    public class LogResult
    {
        public string Text { get; set; }
    }
}
