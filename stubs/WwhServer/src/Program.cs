// Stand-in for the management server (WWH) the client talks to: the real one is the maker's and
// can't be had. A small HTTP server on 127.0.0.1 answering the legacy protocol (LegacyRoutes) and
// WWH3 (Wwh3Routes) from the data file it is started with (WwhState) and from the requests, plus
// admin requests that queue remote calls and tasks (AdminRoutes). Further protocols add their routes
// with StandInServer.Map.
//   mono WwhServer.exe [--data wwh-data.json] [--port N]   (port 0 or none: a free port)
using System.Threading;

namespace WwhServer;

public static class Program
{
	public static int Main(string[] args)
	{
		var dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwh-data.json");
		var port = 0;
		for (var i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--data")
				dataFile = args[i + 1];
			else if (args[i] == "--port")
				port = int.Parse(args[i + 1]);
			else
			{
				Console.Error.WriteLine("usage: WwhServer.exe [--data FILE] [--port N]");
				return 1;
			}
		}

		using (var server = new StandInServer(new WwhState(dataFile), port))
		{
			server.Log = line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
			server.Start();
			Console.WriteLine("WWH stand-in listening on " + server.BaseUrl + " (data " + dataFile + ")");
			Thread.Sleep(Timeout.Infinite);
		}
		return 0;
	}
}
