// Stand-in for the management server (WWH), see Program.cs: the legacy protocol. Every request is a
// POST of a JSON array: "?init=1" opens the session and is answered with the delays ("param"
// sdel/cdel); a POST without query is the heartbeat, sent every cdel seconds, carrying the
// acknowledged delays or the answers to remote calls and answered with the queued remote calls;
// "?push=1" carries function calls ({"action":"call","function":...}) answered one object each.
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WwhServer;

public class LegacyRoutes
{
	const string UserAgent = "AWCPcsharpUserAgent";
	readonly WwhState state;

	public LegacyRoutes(WwhState state)
	{
		this.state = state;
	}

	public (int, string) Handle(HttpListenerRequest request, string body)
	{
		if (request.HttpMethod != "POST")
			return (405, "POST only");
		if (!SupportedClient(request.UserAgent))
			return (403, "client not supported");

		JArray entries;
		try
		{
			entries = JArray.Parse(body);
		}
		catch (JsonException)
		{
			return (400, "body is not a JSON array");
		}

		if (request.QueryString["init"] == "1")
			return (200, Init());
		if (request.QueryString["push"] == "1")
			return Push(entries);
		return (200, Heartbeat(entries));
	}

	/// <summary>
	/// The client sends "AWCPcsharpUserAgent;version;"; with minClientVersion set in the data file,
	/// older or unknown versions are refused.
	/// </summary>
	bool SupportedClient(string userAgent)
	{
		if (state.MinClientVersion == "")
			return true;
		var parts = (userAgent ?? "").Split(';');
		return parts[0] == UserAgent && parts.Length > 1 && Version.TryParse(parts[1], out var version)
			&& version >= Version.Parse(state.MinClientVersion);
	}

	string Init()
	{
		state.Init();
		return new JArray(
			new JObject { ["action"] = "param", ["key"] = "sdel", ["values"] = new JArray(state.ServerDelay.ToString()) },
			new JObject { ["action"] = "param", ["key"] = "cdel", ["values"] = new JArray(state.ClientDelay.ToString()) }
		).ToString(Formatting.None);
	}

	string Heartbeat(JArray entries)
	{
		foreach (var entry in entries.OfType<JObject>())
		{
			if ((string)entry["action"] == "param")
				state.AcceptDelay((string)entry["key"], (string)entry["values"]?.First);
			else if (entry.ContainsKey("result"))
				state.Ack(entry);
		}
		return state.TakeCalls().ToString(Formatting.None);
	}

	/// <summary>
	/// Answers "[{ "function": result }, ...]" in the spacing the client compares against; an
	/// unknown function fails the whole request with 400.
	/// </summary>
	(int, string) Push(JArray entries)
	{
		var answers = new List<string>();
		foreach (var entry in entries.OfType<JObject>())
		{
			var function = (string)entry["function"];
			JToken result;
			switch (function)
			{
				case "get_win_vpn_client_server":
					result = state.Get("vpnServers");
					break;
				case "get_iot_server":
					result = state.Get("iotServers");
					break;
				case "getUserInfo":
					result = state.UserInfo();
					break;
				case "deleteVm":
					result = state.DeleteVm((string)entry["vmId"]) ? "ok" : "vm not found";
					break;
				case "extendVm":
					result = state.ExtendVm((string)entry["vmId"], (int)entry["duration"]) ? "ok" : "vm not found";
					break;
				case "deleteAllVms":
					state.DeleteAllVms();
					result = "ok";
					break;
				case "setCurrentUpdateStatus":
					state.SetUpdateStatus(entry);
					result = "ok";
					break;
				case "updateXRemote":
					state.SetXRemote(entry);
					result = "ok";
					break;
				case null:
					// Data pushed without a function call is kept as it came.
					state.AddPushed(entry);
					function = "push";
					result = "ok";
					break;
				default:
					return (400, "unknown function " + function);
			}
			answers.Add("{ " + JsonConvert.ToString(function) + ": " + result.ToString(Formatting.None) + " }");
		}
		return (200, "[" + string.Join(", ", answers) + "]");
	}
}
