namespace JALVIVIK.Heartbeat.Interfaces.Dto.Paramater
{
    public class PushConfigParameter
    {
        public string Config { get; set; }
    }
}
