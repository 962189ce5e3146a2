/*
 * Builds a command that calls get_iot_server with the push query string;
 * WWHClient.GetIotServerList returns the raw reply.
 */
using Serilog;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client.Commands
{
	public class GetIotServerListCommand : WWHClientCommand
	{
		public GetIotServerListCommand(SessionContext context)
		{
			this.context = context;
			queryString = "?push=1";

			clientResponse = "[{\"action\":\"call\",\"function\":\"get_iot_server\"}]";
		}
	}
}
