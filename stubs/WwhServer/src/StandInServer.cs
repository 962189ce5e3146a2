// Stand-in for the management server (WWH), see Program.cs: the HTTP listener on 127.0.0.1 and its
// route table. Each protocol maps its path prefix to a handler (the legacy protocol takes "/", WWH3
// "/wwh3/", the admin requests "/admin/"); the longest matching prefix answers.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace WwhServer;

public delegate (int Status, string Body) RouteHandler(HttpListenerRequest request, string body);

public class StandInServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly List<KeyValuePair<string, RouteHandler>> routes = new List<KeyValuePair<string, RouteHandler>>();

	public WwhState State { get; }
	public int Port { get; }
	public string BaseUrl => "http://127.0.0.1:" + Port + "/";
	public Action<string> Log { get; set; } = _ => { };

	/// <summary>Port 0 takes a free port.</summary>
	public StandInServer(WwhState state, int port)
	{
		State = state;
		Port = port != 0 ? port : FreePort();
		listener.Prefixes.Add(BaseUrl);
		Map("/", new LegacyRoutes(state).Handle);
		Map("/admin/", new AdminRoutes(state).Handle);
		Map(Wwh3Routes.Prefix, new Wwh3Routes(state).Handle);
	}

	public void Map(string prefix, RouteHandler handler)
	{
		routes.Add(new KeyValuePair<string, RouteHandler>(prefix, handler));
		routes.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
	}

	static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public void Start()
	{
		listener.Start();
		Task.Run(AcceptLoop);
	}

	async Task AcceptLoop()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			_ = Task.Run(() => Answer(context));
		}
	}

	void Answer(HttpListenerContext context)
	{
		var request = context.Request;
		(int Status, string Body) reply;
		try
		{
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			Log(request.HttpMethod + " " + request.Url.PathAndQuery + " " + body);
			var route = routes.First(r => request.Url.AbsolutePath.StartsWith(r.Key, StringComparison.Ordinal));
			reply = route.Value(request, body);
		}
		catch (Exception ex)
		{
			reply = (500, ex.Message);
		}
		try
		{
			Log("-> " + reply.Status + " " + reply.Body);
			var bytes = Encoding.UTF8.GetBytes(reply.Body);
			context.Response.StatusCode = reply.Status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
		catch (Exception)
		{
			// The client gave up on the request (timeout or abort).
		}
	}

	public void Dispose()
	{
		listener.Close();
	}
}
