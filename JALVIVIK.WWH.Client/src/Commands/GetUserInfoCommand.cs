/*
 * Builds a command that calls getUserInfo with the push query string; WWHClient.GetUserInfo parses
 * the reply into a UserInfoResponse.
 */
using Serilog;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client.Commands
{
	public class GetUserInfoCommand : WWHClientCommand
	{
		public GetUserInfoCommand(SessionContext context)
		{
			this.context = context;
			queryString = "?push=1";

			clientResponse = "[{\"action\":\"call\",\"function\":\"getUserInfo\"}]";
		}
	}
}
