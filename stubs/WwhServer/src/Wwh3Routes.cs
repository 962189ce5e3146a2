// Stand-in for the management server (WWH), see Program.cs: the WWH3 routes the client's WwhApi and
// TokenApi call, under "/wwh3/" (the client's Settings:WwhServer points there). POST token
// (HeartbeatTokenRequest) issues a token (HeartbeatAccessTokenDto) living "tokenLifetime" seconds;
// every other route wants it as "Authorization: Bearer", else 401. POST heartbeat is held up to
// serverDelay seconds until a task is queued (POST /admin/task) and answered with the tasks
// (HeartbeatResultDto); POST action_result takes the client's WwhActionResultDto; GET config/<name>
// answers a ConfigEndpoint from the data file.
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WwhServer;

public class Wwh3Routes
{
	public const string Prefix = "/wwh3/";
	readonly WwhState state;

	public Wwh3Routes(WwhState state)
	{
		this.state = state;
	}

	public (int, string) Handle(HttpListenerRequest request, string body)
	{
		var route = request.HttpMethod + " " + request.Url.AbsolutePath.Substring(Prefix.Length);
		if (route == "POST token")
			return (200, state.IssueToken().ToString(Formatting.None));

		var authorization = request.Headers["Authorization"] ?? "";
		if (!authorization.StartsWith("Bearer ") || !state.ValidToken(authorization.Substring(7)))
			return (401, "token missing, unknown or run out");

		switch (route)
		{
			case "POST heartbeat":
				return (200, new JObject { ["Tasks"] = state.TakeTasks(TimeSpan.FromSeconds(state.ServerDelay)) }.ToString(Formatting.None));
			case "POST action_result":
				try
				{
					state.AddResult(JObject.Parse(body));
				}
				catch (JsonException)
				{
					return (400, "body is not a JSON object");
				}
				return (200, "");
			case "GET config/vpn_server_list":
				return (200, state.Get("vpnServers").ToString(Formatting.None));
			case "GET config/iot_server_list":
				return (200, state.Get("iotServers").ToString(Formatting.None));
			case "GET config/user_info":
				return (200, state.UserInfo().ToString(Formatting.None));
			case "GET config/wwh_config":
				return (200, new JObject
				{
					["ServerDelay"] = state.ServerDelay,
					["RetryBeforeWait"] = state.RetryBeforeWait,
					["WaitingPeriod"] = state.WaitingPeriod,
				}.ToString(Formatting.None));
			default:
				return (404, "no such WWH3 request");
		}
	}
}
