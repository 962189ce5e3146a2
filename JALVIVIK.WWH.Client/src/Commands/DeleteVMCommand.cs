/*
 * Builds a command that calls deleteVm for one VM. The id is sent as a JSON string, so vmId 7
 * gives "vmId":"7".
 */
using Serilog;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client.Commands
{
	public class DeleteVmCommand : WWHClientCommand
	{
		public DeleteVmCommand(SessionContext context, int vmId)
		{
			this.context = context;
			queryString = "?push=1";

			clientResponse = "[{\"action\":\"call\",\"function\":\"deleteVm\",\"vmId\":\"" + vmId.ToString() + "\"}]";
		}
	}
}
