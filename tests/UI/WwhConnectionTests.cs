using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client.UserInterface;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using JALVIVIK.VPN.Client.UserInterface.VPN;
using JALVIVIK.VPN.Client.UserInterface.Wwh;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using WwhServer;
using Xunit;
using AppContext = JALVIVIK.VPN.Client.UserInterface.AppContext;

namespace Tests.UI;

/// <summary>
/// The UI's management-server connection, built by WwhClientFactory from the program's own
/// services, against the management-server stand-in, over the legacy protocol and WWH3.
/// </summary>
public class WwhConnectionTests : IDisposable
{
	// Self-signed certificate of the test profile, put in the user's store while a test runs.
	const string CommonName = "ui-wwh-test-profile";
	static readonly X509Certificate2 Certificate = new X509Certificate2(Convert.FromBase64String(
		"MIIBkjCCATmgAwIBAgIUK52nwpAD2P9LZ+9w+1pmAp9p4TcwCgYIKoZIzj0EAwIwHjEcMBoGA1UEAwwTdWktd3doLXRlc3QtcHJvZmlsZTAgFw0yNjEyMTQxMDAyMDZaGA8yMTI2MTEyMDEwMDIwNlowHjEcMBoGA1UEAwwTdWktd3doLXRlc3QtcHJvZmlsZTBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABK19k+lnXrpg0CwovnEzwCS7OYYgp4JOH7mWzB5H4/C/dGbqMuGcPPPYsRpiY2sPm3ESB3/4olstngCHPCLZIKGjUzBRMB0GA1UdDgQWBBSVGxOjPnuyRPAaY5GbCBdfhwsKOjAfBgNVHSMEGDAWgBSVGxOjPnuyRPAaY5GbCBdfhwsKOjAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0cAMEQCIHyw7qbX6IkDNBpniqVo0NDbBugaNtH4O9NDyZmBLFr8AiAtdiOg2jAmeE3zzofIhSdZRzCzeo6lWbfBf15Wv0oWzw=="));

	/// <summary>
	/// Single quotes stand for double ones and are swapped when the file is written. The second
	/// server, udp on port 11195, is checked by the list test.
	/// </summary>
	const string Data = @"{ 'serverDelay': 1, 'clientDelay': 1, 'retryBeforeWait': 1, 'waitingPeriod': 1, 'tokenLifetime': 3600, 'minClientVersion': '',
		'user': { 'login': 'jdoe', 'firstName': 'Jane', 'lastName': 'Doe', 'displayName': 'Jane Doe', 'customer': 'ACME' },
		'vpnServers': [ { 'Name': 'First', 'ShortName': 'ONE', 'Ip': '127.0.0.1', 'Protocol': 'tcp', 'Port': 11194 },
		                { 'Name': 'Second', 'ShortName': 'TWO', 'Ip': '127.0.0.1', 'Protocol': 'udp', 'Port': 11195 } ] }";

	readonly string dir = Path.Combine(Path.GetTempPath(), "ui-wwh-" + Guid.NewGuid().ToString("N"));
	readonly StandInServer server;
	readonly ServiceProvider services;
	readonly UserDataStore userDataStore;
	readonly AppContext appContext;

	public WwhConnectionTests() : this(Data)
	{
	}

	/// <summary>
	/// Lets a test build a second fixture with other server data.
	/// </summary>
	WwhConnectionTests(string data)
	{
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "wwh-data.json"), data.Replace('\'', '"'));
		server = new StandInServer(new WwhState(Path.Combine(dir, "wwh-data.json")), 0);
		server.Start();
		// The profile's certificate must be in the user's store for its common name to resolve.
		// Dispose removes it.
		using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
		{
			store.Open(OpenFlags.ReadWrite);
			store.Add(Certificate);
		}

		var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
		{
			["Settings:WwhServer"] = server.BaseUrl + "wwh3/",
			["Settings:WwhServerListLegacy:0"] = server.BaseUrl + "wwh",
		}).Build();
		userDataStore = new UserDataStore(Path.Combine(dir, "userdata.json"));
		userDataStore.AddUserData(new UserData { Username = "Test", AuthenticationType = AuthenticationType.SoftwareCertificate, CertificateCommonName = CommonName, isSelected = true });
		// The program's own service registrations, with the user data kept in the test's folder.
		var collection = (ServiceCollection)typeof(AppContext).Assembly.GetType("JALVIVIK.VPN.Client.UserInterface.Program")
			.GetMethod("AddServices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { configuration });
		// Registered after the program's own services, so resolving UserDataStore gives this
		// test's store.
		collection.AddSingleton(userDataStore);
		services = collection.BuildServiceProvider();
		appContext = services.GetRequiredService<AppContext>();
	}

	public void Dispose()
	{
		// The connection is stopped before the provider and the server it talks to are disposed.
		services.GetRequiredService<WwhClient>().Stop();
		services.Dispose();
		server.Dispose();
		using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
		{
			store.Open(OpenFlags.ReadWrite);
			store.Remove(Certificate);
		}
		Directory.Delete(dir, true);
	}

	/// <summary>Starts the connection as the program does: the setting is read, then the factory builds it.</summary>
	WwhClient Create(bool legacy)
	{
		// The setting must be written before the factory reads it.
		userDataStore.UpdateWwhLegacy(legacy);
		return services.GetRequiredService<WwhClientFactory>().Create();
	}

	/// <summary>
	/// Polls every 50 ms and fails the assertion after 30 s.
	/// </summary>
	static void WaitFor(Func<bool> condition)
	{
		var until = DateTime.UtcNow.AddSeconds(30);
		while (!condition())
		{
			Assert.True(DateTime.UtcNow < until, "timed out");
			Thread.Sleep(50);
		}
	}

	/// <summary>Queues a remote request as the server's admin would, in the protocol's own terms.</summary>
	void Request(bool legacy, string legacyKey, string action)
	{
		// Legacy requests are keyed entries with action "call". WWH3 requests are queued tasks.
		if (legacy)
			server.State.Queue(new JObject { ["key"] = legacyKey, ["action"] = "call", ["val1"] = "" });
		else
			server.State.QueueTask("process_action", action, null);
	}

	/// <summary>The client's answers to the remote requests, in the order they came.</summary>
	List<string> Answers(bool legacy)
	{
		var state = server.State.Snapshot();
		// Legacy answers come from the acks, WWH3 answers from the results, whose field may be
		// cased either way.
		return legacy
			? state["acks"].Select(ack => (string)ack["answer"]["result"]).ToList()
			: state["results"].Select(result => (string)(result["data"] ?? result["Data"])).ToList();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void StatusFollowsTheConnectionAndTheServerStopping(bool legacy)
	{
		var statuses = new List<bool>();
		var client = Create(legacy);
		// Locked because the event can be raised on another thread.
		client.OnStatusChanged += (s, online) => { lock (statuses) statuses.Add(online); };

		WaitFor(() => client.IsOnline);
		Assert.Null(services.GetRequiredService<ClientErrorHandler>().GetCurrentError());

		server.Dispose();
		WaitFor(() => !client.IsOnline);
		// Only the last reported status must be offline. Earlier ones vary with retries.
		Assert.Equal(new[] { false }, statuses.Skip(statuses.Count - 1));
		// The legacy engine reports each failed attempt; the one that drops the connection may end
		// with an error the handler does not show, the next attempts are refused.
		WaitFor(() => services.GetRequiredService<ClientErrorHandler>().GetCurrentError()?.Type == ClientErrorType.WWH);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void FetchesTheVpnServerListAndUserInfo(bool legacy)
	{
		Create(legacy);

		WaitFor(() => appContext.VpnServerList.Count == 2 && appContext.UserInfo != null);
		// The list keeps the order of the server data.
		Assert.Equal(new[] { "ONE", "TWO" }, appContext.VpnServerList.Select(server => server.ShortName));
		Assert.Equal(11195, appContext.VpnServerList[1].Port);
		Assert.Equal("jdoe", appContext.UserInfo.Login);
		Assert.Equal("Jane Doe", appContext.UserInfo.DisplayName);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void RemoteVpnRequestsReachTheVpnAndAreAnsweredUnlessRemoteVpnIsOff(bool legacy)
	{
		// An OpenVPN path of "" makes the engine log and start nothing.
		var vpnClient = new VpnClient(null, "tap", CommonName, "");
		vpnClient.SubscribeVpnStatusChangedEvent(arg => { });
		appContext.VpnClient = vpnClient;
		Create(legacy);
		WaitFor(() => appContext.VpnServerList.Count == 2);

		Request(legacy, "connectvpn", "start_vpn");
		Request(legacy, "disconnectvpn", "stop_vpn");
		WaitFor(() => Answers(legacy).Count == 2);
		Assert.Equal(new[] { "ok", "ok" }, Answers(legacy));
		// The VPN client is handed the same list instance, not a copy.
		Assert.Same(appContext.VpnServerList, vpnClient.VpnServerList);

		// With remote VPN off, a start is refused and a reboot is unsupported on either protocol.
		userDataStore.UpdateDisableRemoteVpn(true);
		Request(legacy, "connectvpn", "start_vpn");
		Request(legacy, "rebootclient", "reboot");
		WaitFor(() => Answers(legacy).Count == 4);
		// Answers accumulate in order, so the first two from before stay in front.
		Assert.Equal(new[] { "refused", "unsupported" }, Answers(legacy).Skip(2));
		if (!legacy)
			Assert.All(server.State.Snapshot()["results"].Skip(2), result => Assert.Equal(WwhActionStatus.Failed, (result["status"] ?? result["Status"]).ToObject<WwhActionStatus>()));
	}

	[Fact]
	public void RunOutTokensAreFetchedAnew()
	{
		// A token lifetime of 1 makes tokens run out during the test. Three fetched shows they are
		// renewed.
		using var shortTokens = new WwhConnectionTests(Data.Replace("'tokenLifetime': 3600", "'tokenLifetime': 1"));
		var client = shortTokens.Create(false);

		WaitFor(() => (int)shortTokens.server.State.Snapshot()["tokens"] >= 3);
		Assert.True(client.IsOnline);
		Assert.Null(shortTokens.services.GetRequiredService<ClientErrorHandler>().GetCurrentError());
	}

	[Fact]
	public void SwitchingTheProtocolOrProfileRebuildsTheConnection()
	{
		var client = Create(false);
		WaitFor(() => client.IsOnline);
		// A WWH3 start makes no legacy init.
		Assert.Equal(0, (int)server.State.Snapshot()["inits"]);

		userDataStore.UpdateWwhLegacy(true);
		WaitFor(() => (int)server.State.Snapshot()["inits"] == 1 && client.IsOnline);

		userDataStore.UpdateWwhLegacy(false);
		// Switching back to WWH3 fetches a second token.
		WaitFor(() => (int)server.State.Snapshot()["tokens"] == 2 && client.IsOnline);

		// Selecting the profile again rebuilds over WWH3, giving a third token while inits stays
		// at 1.
		appContext.SelectedProfileUpdated(userDataStore.GetUserDataList()[0]);
		WaitFor(() => (int)server.State.Snapshot()["tokens"] == 3 && client.IsOnline);
		Assert.Equal(1, (int)server.State.Snapshot()["inits"]);
	}
}
