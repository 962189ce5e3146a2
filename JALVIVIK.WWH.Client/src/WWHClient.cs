/*
 * Gives one session a public interface. The constructor builds a SessionContext and a WWHEngine
 * that share it. Heartbeat and event subscription calls go straight to the engine. The remaining
 * methods each run one command on the same context and turn its reply into a string, a
 * UserInfoResponse or a WwhError. Those methods report their own errors, separate from the
 * engine's CurrentError.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.WWH.Client.Commands;
using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client;

public class WWHClient
{
	#region Constructors
	private X509Certificate clientCert;
	WWHEngine engine;
	private SessionContext context;

	List<Uri> serverList = new List<Uri>();

	public WWHClient(X509Certificate certificate, WebProxy proxy, List<Uri> serverList)
	{
		context = new SessionContext(certificate, proxy, serverList);

		clientCert = certificate;
		this.serverList = serverList;

		engine = new WWHEngine(context);
	}
	#endregion Constructors

	public bool StartHeartbeat()
	{
		return engine.StartHeartbeat();
	}

	public bool StopHeartbeat()
	{
		return engine.StopHeartbeat(true);
	}

	public bool SubscribeWWHStatusChangedEvent(WWHStatusChangedEventHandler handler)
	{
		return engine.SubscribeWWHStatusChangedEvent(handler);
	}

	public bool UnsubscribeWWHStatusChangedEvent(WWHStatusChangedEventHandler handler)
	{
		return engine.UnsubscribeWWHStatusChangedEvent(handler);
	}

	public bool SubscribeWWHFunctionCallbackEvent(WWHJsonRpcCallbackEventHandler handler)
	{
		return engine.SubscribeWWHFunctionCallbackEvent(handler);
	}

	public bool UnsubscribeWWHFunctionCallbackEvent(WWHJsonRpcCallbackEventHandler handler)
	{
		return engine.UnsubscribeWWHFunctionCallbackEvent(handler);
	}

	public string GetVpnServerList()
	{
		GetVpnServerListCommand cmd = new GetVpnServerListCommand(context);

		// A failed first attempt is retried once with the same command. After two failures the
		// empty string is the failure result.
		if (!cmd.Execute())
		{
			if (!cmd.Execute())
			{
				return "";
			}
		}
	
		// The reply is returned as raw JSON text and is not parsed.
		return cmd.ServerResponse;
	}

	public string GetIotServerList()
	{
		GetIotServerListCommand cmd = new GetIotServerListCommand(context);

		if (!cmd.Execute())
		{
			if (!cmd.Execute())
			{
				return "";
			}
		}
	
		return cmd.ServerResponse;
	}

	/// <summary>
	/// When the command fails, the out value is a default UserInfoResponse and the command's error
	/// is returned. An empty reply also gives defaults, but with WWHOK. Otherwise the reply must be
	/// a one-element array whose object holds a getUserInfo object. Any other element count returns
	/// cmd.Error with userResponse still null.
	/// </summary>
	public WwhError GetUserInfo(out UserInfoResponse userResponse)
	{
		GetUserInfoCommand cmd = new GetUserInfoCommand(context);

		userResponse = null;
		if (!cmd.Execute())
		{
			userResponse = new UserInfoResponse();
			return cmd.Error;
		}

		if (cmd.ServerResponse == "")
		{
			userResponse = new UserInfoResponse();
			return WwhError.WWHOK;
		}

		// A reply that is not a JSON array makes JArray.Parse throw out of this method.
		JArray jArray = JArray.Parse(cmd.ServerResponse);

		if (jArray.Count != 1)
		{
			return cmd.Error;
		}

		var res = (JObject)jArray[0];
		var userInfo = (JObject)res["getUserInfo"];

		userResponse = new UserInfoResponse();


		// Each key that is present is copied as text, and the url key goes into PortalAlias.
		if (userInfo["login"] != null)
		{
			userResponse.Login = userInfo["login"].ToString();
		}
		if (userInfo["firstName"] != null)
		{
			userResponse.FirstName = userInfo["firstName"].ToString();
		}
		if (userInfo["lastName"] != null)
		{
			userResponse.LastName = userInfo["lastName"].ToString();
		}
		if (userInfo["displayName"] != null)
		{
			userResponse.DisplayName = userInfo["displayName"].ToString();
		}
		if (userInfo["url"] != null)
		{
			userResponse.PortalAlias = userInfo["url"].ToString();
		}
		if (userInfo["customer"] != null)
		{
			userResponse.Customer = userInfo["customer"].ToString();
		}		
		// vmCnt is converted only when it is non-empty, so "3" gives 3. Text that is not numeric
		// makes Convert.ToInt32 throw.
		if (!string.IsNullOrEmpty(userInfo["vmCnt"]?.ToString()))
		{
			userResponse.VmCnt = Convert.ToInt32(userInfo["vmCnt"].ToString());
		}

		return WwhError.WWHOK;
	}

	/// <summary>
	/// Only success of the command matters here; the content of the reply is not checked.
	/// </summary>
	public WwhError Push(string payload) {
		var cmd = new PushCommand(context, payload);

		if (!cmd.Execute()) {
			return cmd.Error;
		}

		return WwhError.WWHOK;		
	}

	public WwhError DeleteVm(int vmId)
	{
		DeleteVmCommand cmd = new DeleteVmCommand(context, vmId);

		if (!cmd.Execute())
		{
			return cmd.Error;
		}		

		// The comparison is exact, spaces included: [{ "deleteVm": "ok" }] or the same with an
		// unquoted ok. Any other layout, such as [{"deleteVm":"ok"}], gives WWH_RET_ERR.
		if (cmd.ServerResponse == "[{ \"deleteVm\": \"ok\" }]" ||
			cmd.ServerResponse == "[{ \"deleteVm\": ok }]")
		{
			return WwhError.WWHOK;
		}
		else 
		{
			return WwhError.WWH_RET_ERR;
		}
	}

	public WwhError ExtendVm(int vmId, int duration)
	{
		var cmd = new ExtendVmCommand(context, vmId, duration);

		if (!cmd.Execute())
		{
			return cmd.Error;
		}

		// Uses the same exact-text rule as DeleteVm, with the key extendVm.
		if (cmd.ServerResponse == "[{ \"extendVm\": \"ok\" }]" ||
			cmd.ServerResponse == "[{ \"extendVm\": ok }]")
		{
			return WwhError.WWHOK;
		}
		else
		{
			return WwhError.WWH_RET_ERR;
		}
	}

	public WwhError SetCurrentUpdateStatus(int status, int progress)
	{
		var cmd = new SetCurrentUpdateStatusCommand(context, status, progress);

		if (!cmd.Execute())
		{
			return cmd.Error;
		}

		// Uses the same exact-text rule as DeleteVm, with the key setCurrentUpdateStatus.
		if (cmd.ServerResponse == "[{ \"setCurrentUpdateStatus\": \"ok\" }]" ||
			cmd.ServerResponse == "[{ \"setCurrentUpdateStatus\": ok }]")
		{
			return WwhError.WWHOK;
		}
		else
		{
			return WwhError.WWH_RET_ERR;
		}
	}

	public WwhError DeleteAllVms()
	{
		DeleteAllVmsCommand cmd = new DeleteAllVmsCommand(context);

		if (!cmd.Execute())
		{
			return cmd.Error;
		}

		// Uses the same exact-text rule as DeleteVm, with the key deleteAllVms.
		if (cmd.ServerResponse == "[{ \"deleteAllVms\": \"ok\" }]" ||
			cmd.ServerResponse == "[{ \"deleteAllVms\": ok }]")
		{
			return WwhError.WWHOK;
		}
		else
		{
			return WwhError.WWH_RET_ERR;
		}
	}

	#region Properties
	public WWHStatus Status
	{
		get
		{
			if (engine != null)
				return engine.Status;
			else
				return WWHStatus.Offline;
		}
	}

	public WwhError CurrentError
	{
		get
		{
			// Reflects only the heartbeat loop's last command, not the one-shot methods of this
			// class.
			return engine.CurrentError;
		}
	}

	#endregion Properties
}
