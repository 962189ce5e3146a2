using System.Collections.Generic;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    public class VpnServerListDto
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Ip { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public string Dns { get; set; }
        public string Config { get; set; }

        public List<VpnConfigFile> Files { get; set; } = new List<VpnConfigFile>();

        /// <summary>
        /// Appends without clearing, so calling twice duplicates files; a null dictionary throws.
        /// Keys become Ids, values become Content.
        /// </summary>
        public void AddConfigFiles( Dictionary<string, string> fileDict)
        {
            foreach ( KeyValuePair<string,string> file in fileDict)
            {
                Files.Add(new VpnConfigFile { Content = file.Value, Id = file.Key});
            }
        }
    }

    public class VpnConfigFile
    {
        public string Id { get; set; }
        public string Content { get; set; }
    }
}
