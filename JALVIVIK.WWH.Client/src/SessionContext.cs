/*
 * Holds the state shared by WWHClient, WWHEngine and every command: the client certificate, the
 * proxy, the server list with a round-robin cursor, and the heartbeat delays. CurrentServer starts
 * at the first list entry and stays null for an empty list.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Serilog;

using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace JALVIVIK.WWH.Client
{
	public class SessionContext
	{
		private X509Certificate certificate = null;

		public X509Certificate Certificate 
		{
			get {
				return certificate;
			}
		}

		private WebProxy proxy = null;

		public WebProxy Proxy
		{
			get {
				return proxy;
			}
		}

		private Uri currentServer = null;

		public Uri CurrentServer
		{
			get
			{
				return currentServer;
			}
		}

		private List<Uri> serverList = null;
		private int currentServerIndex = 0;

		/// <summary>
		/// WWHEngine writes the delays here in milliseconds when the server sends sdel or cdel.
		/// </summary>
		public HeartbeatDelay HeartbeatDelay;

		public SessionContext(X509Certificate certificate, WebProxy proxy, List<Uri> serverList)
		{
			this.certificate = certificate;
			this.proxy = proxy;
			this.serverList = serverList;

			if (serverList.Count > 0)
			{
				currentServer = serverList[0];
			}
		}

		/// <summary>
		/// Moves the cursor forward and wraps to the start. With three servers, index 2 goes back
		/// to 0 and a one-server list stays at 0.
		/// </summary>
		public void NextServer()
		{
			if (serverList.Count == (currentServerIndex + 1))
			{
				currentServerIndex = 0;
			}
			else
			{
				currentServerIndex += 1;
			}

			currentServer = serverList[currentServerIndex];
		}
	}
}
