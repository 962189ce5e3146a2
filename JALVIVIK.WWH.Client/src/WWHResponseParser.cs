/*
 * Turns a WWH server reply, a JSON array of objects, into WWHServerResponse entries. The action,
 * key, values and val1 fields are read as text, and any missing field stays empty. WWHEngine
 * dispatches on Action and Key, reads Values for delay parameters and passes Parameter to
 * callbacks.
 */
using Serilog;
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace JALVIVIK.WWH.Client;

public class WWHServerResponse
{
	private string action = "";
	private string key = "";
	private List<string> values = new List<string>();
	private string parameter = "";

	/// <summary>
	/// The values list is stored as passed, not copied.
	/// </summary>
	public WWHServerResponse(string action, string key, List<string> values, string parameter)
	{
		this.action = action;
		this.values = values;
		this.key = key;
		this.parameter = parameter;
	}

	public string Action
	{
		get
		{
			return action;
		}
	}

	public string Key
	{
		get
		{
			return key;
		}
	}

	public List<string> Values
	{
		get
		{
			return values;
		}
	}

	public string Parameter
	{
		get
		{
			return parameter;
		}
	}
}

public class WWHResponseParser
{
	#region Fields
	protected ILogger log = Log.ForContext(typeof(WWHResponseParser));
	#endregion Fields

	public List<WWHServerResponse> ParseReponse(string response)
	{
		List<WWHServerResponse> parsedResponseList = new List<WWHServerResponse>();

		JArray jarray = null;

		if (response == "")
		{
			return parsedResponseList;
		}

		try
		{
			// Invalid JSON or a top level that is not an array is logged with the raw text and
			// gives an empty list.
			jarray = JArray.Parse(response);
		}
		catch (System.Exception ex)
		{
			log.Error("Failed to parse response from WWH Server: " + ex.Message);
			log.Error("Response is: " + response);
			return parsedResponseList;
		}

		try
		{
			// Each element is cast to JObject and each value to JValue. A non-object element or a
			// nested value throws, and the error is logged. Entries parsed before it are kept, so
			// [{"action":"call"},5] gives one entry.
			foreach (JObject jsonResponse in jarray)
			{
				string key = "";
				List<string> values = new List<string>();
				string parameter = "";
				string action = "";

				if (jsonResponse["action"] != null)
				{
					action = jsonResponse["action"].ToString();
				}

				if (jsonResponse["key"] != null)
				{
					key = jsonResponse["key"].ToString();
				}

				// parse all jsernode in value-array
				if (jsonResponse["values"] != null)
				{
					foreach (JValue valueObject in (JArray)jsonResponse["values"] )
					{
						values.Add(valueObject.ToString());
					}
				}

				// Only val1 becomes the parameter; other val fields are ignored.
				if (jsonResponse["val1"] != null)
				{
					parameter = jsonResponse["val1"].ToString();
				}

				WWHServerResponse parsedResponse = new WWHServerResponse(action, key, values, parameter);

				parsedResponseList.Add(parsedResponse);
			}
		}
		catch (System.Exception ex)
		{
			log.Error("Failed to parse response array from WWH Server: " + ex.Message);
			log.Error("Response is: " + response);
		}

		return parsedResponseList;
	}
}
