namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Lowercase names are sent as is; vmCnt reads 0 when missing.
    /// </summary>
    public class UserInfoDto
    {
        public string login { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string displayName { get; set; }
        public string customer { get; set; }
        public int vmCnt { get; set; }
    }
}
