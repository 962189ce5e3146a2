/*
 * Builds, without starting it, the Process that runs openvpn for the current server of a
 * VpnSessionContext, or returns null when no usable command line exists. OpenVPNConnection calls
 * it once per server attempt and starts the process itself.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Serilog;
using System.Runtime.CompilerServices;

// OpenVPN Process Management API https://openvpn.net/index.php/open-source/documentation/howto.html#mgmt

namespace JALVIVIK.VPN.Client
{
	public class OpenVPNProcessFactory
	{
        private static ILogger log = Log.ForContext(typeof(OpenVPNProcessFactory));

		VpnSessionContext context = null;

		public OpenVPNProcessFactory(VpnSessionContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Returns null when the configuration is rejected, when the working directory or the
		/// command line is empty, or when the command line still contains '%'.
		/// </summary>
		public Process GetNewOpenVPNProcess() 
		{
			OpenVPNCmdLineFactory cmdLineFactory = new OpenVPNCmdLineFactory(context);
			// The working directory is the folder holding this assembly.
			string strWorkDir = Path.GetDirectoryName(Assembly.GetAssembly(typeof(OpenVPNConnection)).Location);
			string strCmdLine;
			try
			{
				strCmdLine = cmdLineFactory.GetCmdLine();
			}
			catch (InvalidVpnServerConfigException exc)
			{
				log.Error("Not starting openvpn, the server configuration was rejected: " + exc.Message);

				return null;
			}
			if (strWorkDir == string.Empty || strCmdLine==string.Empty)
				return null;

			if (strCmdLine.IndexOf('%') >= 0)
			{
				log.Error("Not starting openvpn, the command line contains an unresolved variable: " + strCmdLine);
				return null;
			}

			Process newProc = new Process();
			newProc.StartInfo.FileName = context.OpenVpnPath;
			newProc.StartInfo.Arguments = strCmdLine;
			newProc.StartInfo.WorkingDirectory = strWorkDir; 
			// CreateNoWindow is applied only when UseShellExecute is false.
			newProc.StartInfo.UseShellExecute = false;
			newProc.StartInfo.RedirectStandardOutput = false;
			log.Information("Using ovpn file: " + context.OpenVpnPath);
			log.Information("WorkingDirectory: " + strWorkDir);
			log.Information("Arguments: " + newProc.StartInfo.Arguments);

			newProc.StartInfo.CreateNoWindow = true;
			return newProc;
		}     
	}
}
