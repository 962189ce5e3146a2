/*
 * Builds a command that calls get_win_vpn_client_server with the push query string;
 * WWHClient.GetVpnServerList returns the raw reply.
 */
using Serilog;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client.Commands
{
	public class GetVpnServerListCommand : WWHClientCommand
	{
		public GetVpnServerListCommand(SessionContext context)
		{
			this.context = context;
			queryString = "?push=1";

			clientResponse = "[{\"action\":\"call\",\"function\":\"get_win_vpn_client_server\"}]";
		}
	}
}
