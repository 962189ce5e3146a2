// Stand-in for the management server (WWH), see Program.cs: requests of whoever runs the stand-in.
// POST /admin/call with {"key":"connectvpn","val1":"..."} queues a remote call for the client's next
// heartbeat ("action" defaults to "call"); GET /admin/state shows what the server holds and what the
// client answered. POST /admin/task with {"action":"start_vpn","parameter":...} queues a WWH3 task
// ("type" defaults to "process_action").
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WwhServer;

public class AdminRoutes
{
	readonly WwhState state;

	public AdminRoutes(WwhState state)
	{
		this.state = state;
	}

	public (int, string) Handle(HttpListenerRequest request, string body)
	{
		switch (request.HttpMethod + " " + request.Url.AbsolutePath)
		{
			case "POST /admin/call":
				JObject call;
				try
				{
					call = JObject.Parse(body);
				}
				catch (JsonException)
				{
					return (400, "body is not a JSON object");
				}
				if ((string)call["key"] == null)
					return (400, "key missing");
				if (call["action"] == null)
					call["action"] = "call";
				state.Queue(call);
				return (200, call.ToString(Formatting.None));
			case "POST /admin/task":
				JObject task;
				try
				{
					task = JObject.Parse(body);
				}
				catch (JsonException)
				{
					return (400, "body is not a JSON object");
				}
				if ((string)task["action"] == null)
					return (400, "action missing");
				return (200, state.QueueTask((string)task["type"] ?? "process_action", (string)task["action"], task["parameter"]).ToString(Formatting.None));
			case "GET /admin/state":
				return (200, state.Snapshot().ToString());
			default:
				return (404, "no such admin request");
		}
	}
}
