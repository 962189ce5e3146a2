/*
 * Checks a TLS server certificate as the callback that WWHEngine adds to ServicePointManager. Each
 * call loads the pinned issuing CAs from a PEM bundle in the Resources folder beside the
 * application. It rejects a missing certificate and a certificate that does not match the request
 * host. It then builds the chain offline with those CAs as an extra store, and finally requires
 * one pinned thumbprint among the chain elements. Each rejection is logged with the certificate
 * and chain details, and an exception thrown inside the checks also rejects.
 */
using Serilog;

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace JALVIVIK.WWH.Client.SSL;

public static class SSLVerification
{
	#region Constants

	/// <summary>
	/// File name of the PEM bundle. ValidateRemoteCertificate joins it to
	/// AppContext.BaseDirectory/Resources.
	/// </summary>
	public static readonly string _autorityName = "velretro-st-ca-chain.pem";

	// Issuing CAs shipped in the above bundle; the server certificate chain
	// must contain one of them.
	private static readonly string[] IssuingCaThumbprints = new string[]
	{
		"79847FA544FFAAED985AC156B6710DD4EB107688",
		"931B531B98B9DB89E1C2D767094F7DE35E587DCE",
	};

	#endregion Constants

	#region Fields
	static ILogger log = Log.ForContext(typeof(SSLVerification));
	#endregion Fields

	#region Methods
	public static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain,
		SslPolicyErrors policyErrors)
	{
		// The bundle is read again on every callback. LoadIssuingCas runs before the try block, so
		// an exception it throws leaves this method instead of turning into false.
		var path = Path.Combine(Path.Combine(AppContext.BaseDirectory, "Resources"), _autorityName);
		log.Debug("Loading the pinned certificate authorities from {Path}", path);
		var allowedIssuingCas = LoadIssuingCas(path);

		try
		{
			// An X509Certificate2 is needed for MatchesHostname and for chain.Build.
			var serverCertificate = new X509Certificate2(certificate);

			// No server certificate at all: reject regardless of anything else.
			if (policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
			{
				log.Warning("Server certificate is NOT trusted: the server presented no certificate.");
				return false;
			}

			// Identity: the certificate must be valid for the host of the request.
			var requestedHost = GetRequestHost(sender);
			// A sender that is neither a WebRequest nor a string gives an empty host, and the
			// certificate is then rejected.
			if (string.IsNullOrEmpty(requestedHost))
			{
				log.Warning("Server certificate is NOT trusted: the target host of the request could not be determined, so the certificate cannot be checked against it.");
				return false;
			}

			// With wildcards allowed, a certificate for *.example.com matches a.example.com but
			// not a.b.example.com. When the certificate has no DNS names, the subject CN is used.
			if (!serverCertificate.MatchesHostname(requestedHost, allowWildcards: true, allowCommonName: true))
			{
				LogUntrustedServerCertificate($"certificate is not valid for the requested host '{requestedHost}'",
					serverCertificate, chain, policyErrors);
				return false;
			}

			// Build the chain offline with the pinned issuing CAs as extra store.
			chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
			// Revocation is not checked and URL retrieval gets a zero timeout, so no network fetch
			// happens. An unknown root still lets Build succeed, so trust rests on the thumbprint
			// pin below and not on the machine root store.
			chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
			chain.ChainPolicy.VerificationTime = DateTime.Now;
			chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 0);
			// Supplies the pinned issuing CAs, which need not be in any system store, so the chain
			// can link to them.
			chain.ChainPolicy.ExtraStore.AddRange(allowedIssuingCas);

			if (!chain.Build(serverCertificate))
			{
				// Each status is written as "information (status)" and all are joined with commas.
				// An empty status list falls back to "Unknown errors.".
				var chainErrors = chain.ChainStatus
					.Select(x => $"{x.StatusInformation.Trim()} ({x.Status})")
					.ToArray();
				var chainErrorText = (chainErrors?.Length ?? 0) > 0 ? string.Join(", ", chainErrors) : "Unknown errors.";

				LogUntrustedServerCertificate($"trust chain did not complete to the known authority anchor. Errors: {chainErrorText}",
					serverCertificate, chain, policyErrors);
				return false;
			}

			// Issuing CA pinning: the chain must contain one of the pinned issuing CAs.
			var pinnedCa = chain.ChainElements.Cast<X509ChainElement>()
				.FirstOrDefault(x => IssuingCaThumbprints.Contains(x.Certificate.Thumbprint, StringComparer.OrdinalIgnoreCase));

			// Null means no chain element has a thumbprint in IssuingCaThumbprints. Thumbprints
			// are compared ignoring case.
			if (pinnedCa == null)
			{
				LogUntrustedServerCertificate("chain does not contain one of the pinned ads-tec ST certificate authorities - possible SSL interception by a proxy or firewall",
					serverCertificate, chain, policyErrors);
				return false;
			}

			log.Debug("Server certificate for host '{Host}' accepted, issued under '{Ca}'",
				requestedHost, pinnedCa.Certificate.Subject);
			return true; // all fine!!!
		}
		catch (Exception ex)
		{
			log.Error(ex, "Server certificate validation failed with an exception, rejecting the certificate.");
			return false;
		}
	}

	/// <summary>
	/// Imports every certificate in the PEM file and keeps the first match for each pinned
	/// thumbprint, in array order. It includes expired ones, since validOnly is false. If any
	/// pinned thumbprint is absent from the file, it throws CryptographicException.
	/// </summary>
	private static X509Certificate2Collection LoadIssuingCas(string chainFile)
	{
		var fileCerts = new X509Certificate2Collection();
		fileCerts.ImportFromPemFile(chainFile);

		var allowed = new X509Certificate2Collection();
		foreach (var thumbprint in IssuingCaThumbprints)
		{
			var match = fileCerts.Find(X509FindType.FindByThumbprint, thumbprint, validOnly: false);
			if (match.Count == 0)
			{
				throw new CryptographicException(
					$"The pinned certificate authority {thumbprint} is not contained in {chainFile}.");
			}

			allowed.Add(match[0]);
		}

		return allowed;
	}

	/// <summary>
	/// HttpWebRequest derives from WebRequest, so both checks take the host from RequestUri. A
	/// string sender is returned whole and is then matched as the host name.
	/// </summary>
	private static string GetRequestHost(object sender)
	{
		if (sender is HttpWebRequest request && request.RequestUri != null)
		{
			return request.RequestUri.Host;
		}
		if (sender is WebRequest webRequest && webRequest.RequestUri != null)
		{
			return webRequest.RequestUri.Host;
		}
		if (sender is string url)
		{
			return url;
		}
		return string.Empty;
	}

	/// <summary>
	/// Dates are printed as yyyy-MM-dd, and the thumbprint and serial number are shown as .NET
	/// gives them.
	/// </summary>
	private static string DescribeCertificate(X509Certificate2 cert)
	{
		return $"subject '{cert.Subject}', issuer '{cert.Issuer}', valid {cert.NotBefore:yyyy-MM-dd} to {cert.NotAfter:yyyy-MM-dd}, thumbprint {cert.Thumbprint}, serial {cert.SerialNumber}";
	}

	/// <summary>
	/// Writes one multi-line warning: the reason and policy errors, the presented certificate, then
	/// each chain element numbered from 0. TrimEnd drops the final newline.
	/// </summary>
	private static void LogUntrustedServerCertificate(string reason,
		X509Certificate2 serverCertificate,
		X509Chain chain,
		SslPolicyErrors policyErrors)
	{
		var sb = new StringBuilder();
		sb.AppendLine($"Server certificate is NOT trusted: {reason} (SslPolicyErrors: {policyErrors})");
		sb.AppendLine($"Presented server certificate: {DescribeCertificate(serverCertificate)}");
		sb.AppendLine("Presented certificate chain:");

		var i = 0;
		foreach (var element in chain.ChainElements)
		{
			sb.AppendLine($"  [{i++}] {DescribeCertificate(element.Certificate)}");
		}

		log.Warning(sb.ToString().TrimEnd());
	}
	#endregion Methods
}
