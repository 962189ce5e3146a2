// Stand-in for the management server (WWH), see Program.cs: what the server knows, loaded from the
// data file it is started with and changed by the requests it receives (VMs deleted or extended,
// update status, remote calls and WWH3 tasks queued by the admin route and the client's answers to
// them, WWH3 tokens issued).
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WwhServer;

public class WwhState
{
	readonly object sync = new object();
	readonly JObject data;
	readonly List<JObject> queued = new List<JObject>();
	readonly List<JObject> sent = new List<JObject>();
	readonly JArray acks = new JArray();
	readonly JArray pushed = new JArray();
	readonly JObject acceptedDelays = new JObject();
	readonly List<JObject> tasks = new List<JObject>();
	readonly JArray results = new JArray();
	readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
	JObject updateStatus;
	JObject xRemote;
	int inits;

	public WwhState(string dataFile)
	{
		data = JObject.Parse(File.ReadAllText(dataFile));
	}

	/// <summary>Server delay in seconds ("sdel"); the client adds it to its request timeouts.</summary>
	public int ServerDelay => (int?)data["serverDelay"] ?? 30;

	/// <summary>Seconds the client waits between heartbeats ("cdel").</summary>
	public int ClientDelay => (int?)data["clientDelay"] ?? 5;

	/// <summary>WWH3: failed heartbeats in a row before the client waits waitingPeriod seconds.</summary>
	public int RetryBeforeWait => (int?)data["retryBeforeWait"] ?? 5;

	public int WaitingPeriod => (int?)data["waitingPeriod"] ?? 30;

	public string MinClientVersion => (string)data["minClientVersion"] ?? "";

	public JToken Get(string name)
	{
		lock (sync)
			return data[name]?.DeepClone() ?? new JArray();
	}

	public JObject UserInfo()
	{
		lock (sync)
		{
			var user = (JObject)data["user"]?.DeepClone() ?? new JObject();
			user["vmCnt"] = Vms.Count;
			return user;
		}
	}

	JArray Vms => (JArray)(data["vms"] ??= new JArray());

	JObject FindVm(string id) => Vms.OfType<JObject>().FirstOrDefault(vm => (string)vm["id"] == id);

	public bool DeleteVm(string id)
	{
		lock (sync)
		{
			var vm = FindVm(id);
			vm?.Remove();
			return vm != null;
		}
	}

	public bool ExtendVm(string id, int minutes)
	{
		lock (sync)
		{
			var vm = FindVm(id);
			if (vm != null)
				vm["duration"] = ((int?)vm["duration"] ?? 0) + minutes;
			return vm != null;
		}
	}

	public void DeleteAllVms()
	{
		lock (sync)
			Vms.Clear();
	}

	public void SetUpdateStatus(JObject status)
	{
		lock (sync)
			updateStatus = status;
	}

	public void SetXRemote(JObject config)
	{
		lock (sync)
			xRemote = config;
	}

	public void AddPushed(JObject entry)
	{
		lock (sync)
			pushed.Add(entry);
	}

	public void Init()
	{
		lock (sync)
			inits++;
	}

	public void AcceptDelay(string key, string value)
	{
		lock (sync)
			acceptedDelays[key] = value;
	}

	public void Queue(JObject call)
	{
		lock (sync)
			queued.Add(call);
	}

	/// <summary>Hands out the queued calls; they stay as sent until the client answers them.</summary>
	public JArray TakeCalls()
	{
		lock (sync)
		{
			var calls = new JArray(queued);
			sent.AddRange(queued);
			queued.Clear();
			return calls;
		}
	}

	/// <summary>Records the client's answer to a sent call (matched by key and action).</summary>
	public void Ack(JObject answer)
	{
		lock (sync)
		{
			var call = sent.FirstOrDefault(c => (string)c["key"] == (string)answer["key"] && (string)c["action"] == (string)answer["action"]);
			if (call != null)
				sent.Remove(call);
			acks.Add(new JObject { ["call"] = call, ["answer"] = answer, ["time"] = DateTime.UtcNow });
		}
	}

	/// <summary>A WWH3 token (HeartbeatAccessTokenDto) living "tokenLifetime" seconds (default 3600).</summary>
	public JObject IssueToken()
	{
		lock (sync)
		{
			var begin = DateTime.UtcNow;
			var end = begin.AddSeconds((int?)data["tokenLifetime"] ?? 3600);
			var jwt = "standin." + Guid.NewGuid().ToString("N");
			tokens[jwt] = end;
			return new JObject { ["BeginDate"] = begin, ["EndDate"] = end, ["Jwt"] = jwt, ["IotTimeseriesUrl"] = "" };
		}
	}

	public bool ValidToken(string jwt)
	{
		lock (sync)
			return tokens.TryGetValue(jwt, out var end) && end > DateTime.UtcNow;
	}

	/// <summary>Queues a WWH3 task (HeartbeatTaskDto) for the next heartbeat.</summary>
	public JObject QueueTask(string type, string action, JToken parameter)
	{
		var task = new JObject
		{
			["Type"] = type,
			["Parameter"] = new JObject { ["Action"] = action, ["ActionId"] = Guid.NewGuid(), ["Parameter"] = parameter },
		};
		lock (sync)
		{
			tasks.Add(task);
			Monitor.PulseAll(sync);
		}
		return task;
	}

	/// <summary>Hands out the queued WWH3 tasks, waiting up to the given time for one.</summary>
	public JArray TakeTasks(TimeSpan wait)
	{
		lock (sync)
		{
			var until = DateTime.UtcNow + wait;
			while (tasks.Count == 0 && DateTime.UtcNow < until)
				Monitor.Wait(sync, until - DateTime.UtcNow);
			var taken = new JArray(tasks);
			tasks.Clear();
			return taken;
		}
	}

	public void AddResult(JObject result)
	{
		lock (sync)
			results.Add(result);
	}

	public JObject Snapshot()
	{
		lock (sync)
			return new JObject
			{
				["inits"] = inits,
				["acceptedDelays"] = acceptedDelays.DeepClone(),
				["queued"] = new JArray(queued),
				["sent"] = new JArray(sent),
				["acks"] = acks.DeepClone(),
				["vms"] = Vms.DeepClone(),
				["updateStatus"] = updateStatus?.DeepClone(),
				["xRemote"] = xRemote?.DeepClone(),
				["pushed"] = pushed.DeepClone(),
				["tokens"] = tokens.Count,
				["tasks"] = new JArray(tasks),
				["results"] = results.DeepClone(),
			};
	}
}
