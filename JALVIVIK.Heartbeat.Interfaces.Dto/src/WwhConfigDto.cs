namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Defaults apply only when a payload omits a field; an explicit 0 overrides them.
    /// </summary>
    public class WwhConfigDto
    {
        public int ServerDelay { get; set; } = 170;
        public int RetryBeforeWait { get; set; } = 5;
        public int WaitingPeriod { get; set; } = 30;
    }
}
