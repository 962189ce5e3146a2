/*
 * Pushes the XRemote master settings with ?push=1: the constructor builds a one-element JSON array
 * holding an updateXRemote call with resolution, ports and version, serialises it into the body,
 * and the inherited Execute posts it.
 */
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client.Commands
{
    public class XRemoteMasterConfigCommand : WWHClientCommand
    {
        public XRemoteMasterConfigCommand(SessionContext context, XRemoteMasterConfig xRemoteMasterConfig)
        {
            this.context = context;
            queryString = "?push=1";

            clientResponse = prepareXRemoteMasterJSONConfiguration(xRemoteMasterConfig);
        }

        private JArray prepareXRemoteMasterConfiguration(XRemoteMasterConfig xRemoteMasterConfig)
        {
            JArray jArray = new JArray();

            JObject jObjectConfig = new JObject();
            jObjectConfig["action"] = "call";
            jObjectConfig["function"] = "updateXRemote";
            // Status is fixed at 0; only the config values vary between commands.
            jObjectConfig["status"] = 0;
            jObjectConfig["resX"] = xRemoteMasterConfig.XResolution;
            jObjectConfig["resY"] = xRemoteMasterConfig.YResolution;
            jObjectConfig["port"] = xRemoteMasterConfig.TcpPort;
            jObjectConfig["iperfPort"] = xRemoteMasterConfig.IperfPort;
            jObjectConfig["version"] = xRemoteMasterConfig.MasterVersion;
            jArray.Add(jObjectConfig);
            return jArray;
        }

        private string prepareXRemoteMasterJSONConfiguration(XRemoteMasterConfig xRemoteMasterConfig)
        {
            // SerializeObject writes the array compactly on one line, as the default
            // no-indentation formatting.
            return JsonConvert.SerializeObject(prepareXRemoteMasterConfiguration(xRemoteMasterConfig));
        }
    }
}
