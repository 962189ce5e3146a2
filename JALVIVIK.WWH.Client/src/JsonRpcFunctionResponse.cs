/*
 * Holds the answer that a subscribed function handler gives for one server instruction: its JSON
 * text, key and action. WWHEngine collects these for a pass and passes the list to
 * JsonRpcAckCommand.
 */
using System;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Configuration;

namespace JALVIVIK.WWH.Client
{
	public class JsonRpcFunctionResponse
	{
		/// <summary>
		/// The fields are public and can be written directly; the properties below only read them.
		/// </summary>
		public string jsonResponse = string.Empty;
		public string key = string.Empty;
		public string action = string.Empty;

		public JsonRpcFunctionResponse(string jsonResponse, string key, string action)
		{
			this.jsonResponse = jsonResponse;
			this.key = key;
			this.action = action;
		}

		public string JsonResponse
		{
			get
			{
				return jsonResponse;
			}
		}

		public string Key
		{
			get
			{
				return key;
			}
		}

		public string Action
		{
			get
			{
				return action;
			}
		}
	}
}
