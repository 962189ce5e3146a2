/*
 * Builds a command whose request carries the push query string and a one-element JSON array
 * calling deleteAllVms; WWHClient.DeleteAllVms runs it.
 */
using Serilog;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client.Commands
{
	public class DeleteAllVmsCommand : WWHClientCommand
	{
		public DeleteAllVmsCommand(SessionContext context)
		{
			this.context = context;
			queryString = "?push=1";

			clientResponse = "[{\"action\":\"call\",\"function\":\"deleteAllVms\"}]";
		}
	}
}
