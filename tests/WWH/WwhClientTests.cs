using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;
using Newtonsoft.Json.Linq;
using WwhServer;
using Xunit;

namespace Tests.WWH;

/// <summary>The legacy client's jobs through WWHClient against the management-server stand-in.</summary>
public class WwhClientTests : IDisposable
{
	// Self-signed certificate of a test client; plain http does not present it.
	static readonly X509Certificate Certificate = new X509Certificate(Convert.FromBase64String(
		"MIIBizCCATGgAwIBAgIUVdAwtXbRll//pRy62NDYkUpjd/MwCgYIKoZIzj0EAwIwGjEYMBYGA1UEAwwPd3doLXRlc3QtY2xpZW50MCAXDTI2MTIxNDA5MzUyMloYDzIxMjYxMTIwMDkzNTIyWjAaMRgwFgYDVQQDDA93d2gtdGVzdC1jbGllbnQwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAASer5i4vW6FFF03CKeYV/nyDZjbIHgKQuBVVAgXOmby58GVMCJPqP1sffiQlSkxnRm85tsS4sD4xJgsk7ZZ3nevo1MwUTAdBgNVHQ4EFgQUKabniKgb5P8O/Ggn1vYt6guZZxswHwYDVR0jBBgwFoAUKabniKgb5P8O/Ggn1vYt6guZZxswDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNIADBFAiBe3yhHsV7J5zxKAqxRD4HlU3z/NFVHNEX7E2tTUPETIgIhAIh5NfO6s8tAPEsc/XZCCzGWSagahdZjLJTuMR1/2/R8"));

	/// <summary>
	/// Start replaces every ' with ", so no value in this text may contain an apostrophe.
	/// </summary>
	const string Data = @"{ 'serverDelay': 1, 'clientDelay': 1, 'minClientVersion': '',
		'user': { 'login': 'jdoe', 'firstName': 'Jane', 'lastName': 'Doe', 'displayName': 'Jane Doe', 'url': 'portal', 'customer': 'ACME' },
		'vpnServers': [ { 'Name': 'Local VPN server', 'ShortName': 'LOCAL', 'Ip': 'localhost', 'Protocol': 'tcp', 'Port': 11194 } ],
		'vms': [ { 'id': 1, 'name': 'vm-1', 'duration': 60 }, { 'id': 2, 'name': 'vm-2', 'duration': 120 } ] }";

	readonly List<string> files = new List<string>();
	readonly List<IDisposable> servers = new List<IDisposable>();
	readonly StandInServer server;
	readonly WWHClient client;

	public WwhClientTests()
	{
		server = Start(Data);
		client = new WWHClient(Certificate, null, new List<Uri> { new Uri(server.BaseUrl + "wwh") });
	}

	StandInServer Start(string data)
	{
		var file = Path.GetTempFileName();
		files.Add(file);
		File.WriteAllText(file, data.Replace('\'', '"'));
		var standIn = new StandInServer(new WwhState(file), 0);
		servers.Add(standIn);
		standIn.Start();
		return standIn;
	}

	public void Dispose()
	{
		// The heartbeat is stopped before the servers and files it may still use go away. The
		// order is client, then servers, then the data files the servers read.
		client.StopHeartbeat();
		servers.ForEach(s => s.Dispose());
		files.ForEach(File.Delete);
	}

	static void WaitFor(Func<bool> condition)
	{
		// The deadline is 20 s, and the condition is polled every 50 ms.
		var until = DateTime.UtcNow.AddSeconds(20);
		while (!condition())
		{
			Assert.True(DateTime.UtcNow < until, "timed out");
			Thread.Sleep(50);
		}
	}

	[Fact]
	public void HeartbeatGoesOnlineAcknowledgesTheDelaysAndStops()
	{
		var statuses = new List<WWHStatus>();
		client.SubscribeWWHStatusChangedEvent(arg => { lock (statuses) statuses.Add(arg.NewStatus); });

		Assert.True(client.StartHeartbeat());
		WaitFor(() => client.Status == WWHStatus.Online);
		// Both delays are acknowledged. sdel comes back as the string "1" taken from serverDelay.
		WaitFor(() => server.State.Snapshot()["acceptedDelays"].Count() == 2);
		Assert.Equal("1", (string)server.State.Snapshot()["acceptedDelays"]["sdel"]);

		Assert.True(client.StopHeartbeat());
		Assert.Equal(WWHStatus.Offline, client.Status);
		Assert.Equal(WwhError.WWHOK, client.CurrentError);
		Assert.Equal(WWHStatus.Online, statuses[0]);
	}

	[Fact]
	public void QueuedRemoteCallReachesTheSubscriberAndIsAcknowledgedAfterARestart()
	{
		client.SubscribeWWHFunctionCallbackEvent(arg =>
			new JsonRpcFunctionResponse(arg.Key + " " + arg.Parameter + @" done in C:\VPN", arg.Key, arg.Action));
		var online = new ManualResetEventSlim();
		client.SubscribeWWHStatusChangedEvent(arg => { if (arg.NewStatus == WWHStatus.Online) online.Set(); });
		client.StartHeartbeat();
		Assert.True(online.Wait(20000));
		// Stops while the engine sends the delays' acknowledgement, not while it waits.
		client.StopHeartbeat();
		client.StartHeartbeat();
		WaitFor(() => client.Status == WWHStatus.Online);

		// The call is picked up by the heartbeat of the restarted client.
		server.State.Queue(new JObject { ["action"] = "call", ["key"] = RemoteFunctionCalls.CONNECT_VPN, ["val1"] = "LOCAL" });

		WaitFor(() => server.State.Snapshot()["acks"].Any());
		var ack = server.State.Snapshot()["acks"][0];
		Assert.Equal("connectvpn", (string)ack["call"]["key"]);
		// The backslash has to survive the JSON round trip unchanged.
		Assert.Equal(@"connectvpn LOCAL done in C:\VPN", (string)ack["answer"]["result"]);
		Assert.Empty(server.State.Snapshot()["sent"]);
	}

	[Fact]
	public void UnreadableDelayWaitsBeforeTheNextInit()
	{
		var offline = new ManualResetEventSlim();
		client.SubscribeWWHStatusChangedEvent(arg => { if (arg.NewStatus == WWHStatus.Offline) offline.Set(); });
		client.StartHeartbeat();
		WaitFor(() => client.Status == WWHStatus.Online);

		// The delay value is not a number, so the client goes Offline.
		server.State.Queue(new JObject { ["action"] = "param", ["key"] = "sdel", ["values"] = new JArray("soon") });

		Assert.True(offline.Wait(20000));
		// A new init within these 2 s would raise inits above 1.
		Thread.Sleep(2000);
		Assert.Equal(1, (int)server.State.Snapshot()["inits"]);
	}

	[Fact]
	public void GetVpnServerListReturnsTheServersTheServerHolds()
	{
		// The response is an array. Its first element holds the list under
		// get_win_vpn_client_server.
		var list = JArray.Parse(client.GetVpnServerList())[0]["get_win_vpn_client_server"].ToObject<List<VpnServerListDto>>();

		Assert.Equal("LOCAL", Assert.Single(list).ShortName);
		Assert.Equal(11194, list[0].Port);
	}

	[Fact]
	public void GetUserInfoFillsTheResponse()
	{
		Assert.Equal(WwhError.WWHOK, client.GetUserInfo(out var user));

		Assert.Equal("jdoe", user.Login);
		Assert.Equal("Jane Doe", user.DisplayName);
		Assert.Equal("portal", user.PortalAlias);
		Assert.Equal("ACME", user.Customer);
		// VmCnt counts the two entries of the vms array.
		Assert.Equal(2, user.VmCnt);
	}

	[Fact]
	public void PushSendsThePayload()
	{
		Assert.Equal(WwhError.WWHOK, client.Push("[{\"action\":\"push\",\"key\":\"device_info\",\"os\":\"linux\"}]"));

		Assert.Equal("linux", (string)server.State.Snapshot()["pushed"][0]["os"]);
	}

	[Fact]
	public void VmsAreExtendedAndDeleted()
	{
		Assert.Equal(WwhError.WWHOK, client.ExtendVm(2, 30));
		// vms[1] is id 2, and its duration is 120 + 30 = 150.
		Assert.Equal(150, (int)server.State.Snapshot()["vms"][1]["duration"]);

		Assert.Equal(WwhError.WWHOK, client.DeleteVm(1));
		// Once the entry is gone, deleting or extending it again reports WWH_RET_ERR.
		Assert.Equal(WwhError.WWH_RET_ERR, client.DeleteVm(1));
		Assert.Equal(WwhError.WWH_RET_ERR, client.ExtendVm(1, 30));

		Assert.Equal(WwhError.WWHOK, client.DeleteAllVms());
		client.GetUserInfo(out var user);
		Assert.Equal(0, user.VmCnt);
	}

	[Fact]
	public void SetCurrentUpdateStatusReachesTheServer()
	{
		Assert.Equal(WwhError.WWHOK, client.SetCurrentUpdateStatus(3, 50));

		var status = server.State.Snapshot()["updateStatus"];
		Assert.Equal(3, (int)status["currentStatus"]);
		Assert.Equal(50, (int)status["progress"]);
	}

	[Fact]
	public void ServerDownGivesServerErrors()
	{
		// The probe listener is stopped before use, so the connection is refused.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/wwh";
		probe.Stop();
		var down = new WWHClient(Certificate, null, new List<Uri> { new Uri(url) });

		// On failure, GetVpnServerList returns an empty string instead of an error code.
		Assert.Equal("", down.GetVpnServerList());
		Assert.Equal(WwhError.WWH_SERVER_ERROR, down.GetUserInfo(out _));
		Assert.Equal(WwhError.WWH_SERVER_ERROR, down.DeleteAllVms());

		down.StartHeartbeat();
		// The failed heartbeat reports through CurrentError, and Status stays Offline.
		WaitFor(() => down.CurrentError == WwhError.WWH_SERVER_ERROR);
		down.StopHeartbeat();
		Assert.Equal(WWHStatus.Offline, down.Status);
	}

	[Fact]
	public void ServerErrorAnswersAreMapped()
	{
		Assert.Equal(WwhError.WWH_SERVER_ERROR, client.Push("[{\"action\":\"call\",\"function\":\"unknown\"}]"));

		// A minClientVersion above the client's own makes the server refuse, which maps to
		// SC_CRITICAL.
		var refusing = Start(Data.Replace("'minClientVersion': ''", "'minClientVersion': '999.0'"));
		var old = new WWHClient(Certificate, null, new List<Uri> { new Uri(refusing.BaseUrl + "wwh") });
		Assert.Equal(WwhError.SC_CRITICAL, old.GetUserInfo(out _));
	}

	[Fact]
	public void HeartbeatGoesOfflineWhenTheServerStops()
	{
		var statuses = new List<WWHStatus>();
		client.SubscribeWWHStatusChangedEvent(arg => { lock (statuses) statuses.Add(arg.NewStatus); });
		client.StartHeartbeat();
		WaitFor(() => client.Status == WWHStatus.Online);

		server.Dispose();

		WaitFor(() => client.Status == WWHStatus.Offline);
		Assert.NotEqual(WwhError.WWHOK, client.CurrentError);
		// Only the first two statuses are compared; retries may add more after them.
		Assert.Equal(new[] { WWHStatus.Online, WWHStatus.Offline }, statuses.Take(2).ToArray());
	}

	[Fact]
	public void RetriedCommandWaitsForItsOwnAnswer()
	{
		var refusing = Start(Data.Replace("'minClientVersion': ''", "'minClientVersion': '999.0'"));
		// The first URL refuses and the second works. The same command object is run again after
		// NextServer and must not reuse the first answer.
		var context = new SessionContext(Certificate, null, new List<Uri> { new Uri(refusing.BaseUrl + "wwh"), new Uri(server.BaseUrl + "wwh") });
		var cmd = new GetVpnServerListCommand(context);

		Assert.False(cmd.Execute());
		Assert.Equal(WwhError.SC_CRITICAL, cmd.Error);
		context.NextServer();
		Assert.True(cmd.Execute());
		Assert.Contains("LOCAL", cmd.ServerResponse);
	}

	[Fact]
	public void HttpsServerOutsideThePinnedAuthoritiesIsRefused()
	{
		// This folder holds the generated key and certificate and is deleted in finally.
		var dir = Path.Combine(Path.GetTempPath(), "wwh-tls-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// The certificate is self-signed for localhost and valid for one day. It comes from none
		// of the client's authorities, so the client must report TRUST_FAILURE rather than a
		// server error.
		Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=localhost -addext subjectAltName=DNS:localhost")
			{ WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
		// -www answers every request with a status page, which is enough for the TLS handshake to
		// run.
		using var tls = Process.Start(new ProcessStartInfo("openssl", "s_server -quiet -www -accept " + port + " -cert cert.pem -key key.pem")
			{ WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
		try
		{
			// This waits until s_server accepts connections; each refused attempt throws
			// SocketException.
			WaitFor(() => { try { new TcpClient("localhost", port).Close(); return true; } catch (SocketException) { return false; } });
			var pinned = new WWHClient(Certificate, null, new List<Uri> { new Uri("https://localhost:" + port + "/wwh") });

			Assert.Equal(WwhError.TRUST_FAILURE, pinned.GetUserInfo(out _));
		}
		finally
		{
			tls.Kill();
			Directory.Delete(dir, true);
		}
	}
}
