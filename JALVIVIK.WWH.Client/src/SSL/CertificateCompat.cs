using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace JALVIVIK.WWH.Client.SSL;

/// <summary>
/// net48 lacks X509Certificate2.MatchesHostname and X509Certificate2Collection.ImportFromPemFile;
/// these stand in for them with the same meaning.
/// </summary>
internal static class CertificateCompat
{
	public static bool MatchesHostname(this X509Certificate2 certificate, string hostname, bool allowWildcards, bool allowCommonName)
	{
		var names = new List<string>();
		foreach (var extension in certificate.Extensions)
		{
			if (extension.Oid?.Value != "2.5.29.17")
				continue;
			foreach (var line in extension.Format(true).Split('\n', ','))
			{
				var parts = line.Split(new[] { '=', ':' }, 2);
				if (parts.Length == 2 && parts[0].Trim().StartsWith("DNS", StringComparison.OrdinalIgnoreCase))
					names.Add(parts[1].Trim());
			}
		}
		// The common name counts only when the certificate has no DNS name at all.
		if (names.Count == 0 && allowCommonName)
			names.Add(certificate.GetNameInfo(X509NameType.SimpleName, false));

		// A wildcard covers one label: "*.example.com" matches "a.example.com", not "example.com"
		// or "a.b.example.com".
		return names.Any(name => string.Equals(name, hostname, StringComparison.OrdinalIgnoreCase)
			|| (allowWildcards && name.StartsWith("*.") && hostname.IndexOf('.') > 0
				&& string.Equals(name.Substring(1), hostname.Substring(hostname.IndexOf('.')), StringComparison.OrdinalIgnoreCase)));
	}

	public static void ImportFromPemFile(this X509Certificate2Collection collection, string certPemFilePath)
	{
		var pem = File.ReadAllText(certPemFilePath);
		foreach (Match match in Regex.Matches(pem, "-----BEGIN CERTIFICATE-----(.*?)-----END CERTIFICATE-----", RegexOptions.Singleline))
			collection.Add(new X509Certificate2(Convert.FromBase64String(match.Groups[1].Value.Trim())));
	}
}
