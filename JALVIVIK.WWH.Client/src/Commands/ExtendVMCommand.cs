/*
 * Builds a command that calls extendVm. Both numbers are sent as JSON strings, so vmId 7 and
 * duration 30 give "vmId":"7","duration":"30".
 */
using Serilog;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client.Commands
{
	public class ExtendVmCommand : WWHClientCommand
	{
		public ExtendVmCommand(SessionContext context, int vmId,int duration)
		{
			this.context = context;
			queryString = "?push=1";

			clientResponse = "[" + "{\"action\":\"call\",\"function\":\"extendVm\",\"vmId\":\"" + vmId.ToString() + "\",\"duration\":\"" + duration.ToString() + "\"}]";
		}
	}
}
