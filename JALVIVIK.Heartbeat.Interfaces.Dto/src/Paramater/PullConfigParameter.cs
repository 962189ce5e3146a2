namespace JALVIVIK.Heartbeat.Interfaces.Dto.Paramater
{
    public class PullConfigParameter
    {
        public string Config { get; set; }
        /// <summary>
        /// When true, the pull also asks for a push back.
        /// </summary>
        public bool RequestPush { get; set; } = false;
    }
}
