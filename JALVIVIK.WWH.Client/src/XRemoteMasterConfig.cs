/*
 * Holds settings for an XRemote master: the size read as X and Y resolution, a TCP port, an iperf
 * port and a version string. The constructor applies the defaults 1024×768, TCP 3998 and iperf
 * 5209 with its version text.
 */
using Serilog;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using JALVIVIK.WWH.Client.Commands;

namespace JALVIVIK.WWH.Client;

public class XRemoteMasterConfig
{
	public int cxMaster;
	public int cyMaster;
	public int tcpPort;
	public int iperfPort;

	public string version;

	public XRemoteMasterConfig()
	{
		SetParameters(1024, 768, 3998, "4.0.186", 5209);
	}

	/// <summary>
	/// The version comes fourth, before the iperf port, so the argument order differs from the
	/// field order. All five values are overwritten together.
	/// </summary>
	public void SetParameters(int cxMaster, int cyMaster, int tcpPort, string version, int iperfPort)
	{
		this.cxMaster = cxMaster;
		this.cyMaster = cyMaster;
		this.tcpPort = tcpPort;
		this.version = version;
		this.iperfPort = iperfPort;
	}

	public int XResolution
	{
		get
		{
			return cxMaster;
		}
	}

	public int YResolution
	{
		get
		{
			return cyMaster;
		}
	}

	public int TcpPort
	{
		get
		{
			return tcpPort;
		}
	}

	public string MasterVersion
	{
		get
		{
			return version;
		}
	}

	public int IperfPort
	{
		get
		{
			return iperfPort;
		}
	}
}
