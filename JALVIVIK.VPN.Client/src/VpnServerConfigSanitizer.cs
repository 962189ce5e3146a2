using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using Serilog;

namespace JALVIVIK.VPN.Client
{
    /// <summary>
    /// Raised when the server tuple cannot result in a sane OpenVPN invocation.
    /// </summary>
    public class InvalidVpnServerConfigException : Exception
    {
        public InvalidVpnServerConfigException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Turns untrusted server tuples into well-formed OpenVPN parameters.
    ///
    /// The config column is tokenized into options and their values first.
    /// %placeholder% values are resolved against
    /// <see cref="VpnServerListDto.Files"/> and written to temporary files;
    /// anything unexpected is rejected instead of being passed on blindly.
    ///
    /// A whitelist for general options (<see cref="AllowedOptions"/>) plus a
    /// hard deny list for script/auth related options form the defence. The
    /// whitelist is only enforced when <see cref="EnforceAllowList"/> is true.
    /// </summary>
    public class VpnServerConfigSanitizer
    {
        /// <summary>
        /// Static logger, shared by all instances.
        /// </summary>
        private static ILogger log = Log.ForContext(typeof(VpnServerConfigSanitizer));

        /// <summary>
        /// Options that are harmless for a client connection and usually part
        /// of server configs.
        /// </summary>
        private static readonly HashSet<string> AllowedOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "--verify-x509-name",
            "--remote-cert-eku",
            "--remote-cert-tls",
            "--cipher",
            "--data-ciphers",
            "--data-ciphers-fallback",
            "--auth",
            "--ca",
            "--tls-auth",
            "--tls-crypt",
            "--key-direction",
            "--tls-version-min",
            "--float",
            "--comp-lzo",
            "--compress",
            "--mssfix",
            "--tun-mtu",
            "--fragment",
            "--ping",
            "--ping-restart",
            "--reneg-sec"
        };

        /// <summary>
        /// Options that can make OpenVPN execute arbitrary programs, point at
        /// files the client must not see, write files, hand local data to the
        /// server or detach/redirect everything we start. A server delivering
        /// one of these is refused.
        /// </summary>
        private static readonly HashSet<string> DeniedOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "--up",
            "--down",
            "--route-up",
            "--route-pre-down",
            "--ipchange",
            "--iproute",
            "--dns-updown",
            "--tls-verify",
            "--tls-crypt-v2-verify",
            "--tls-export-cert",
            "--auth-user-pass",
            "--auth-user-pass-verify",
            "--askpass",
            "--push-peer-info",
            "--writepid",
            "--client-connect",
            "--client-disconnect",
            "--learn-address",
            "--script-security",
            "--plugin",
            "--config",
            "--cd",
            "--chroot",
            "--daemon",
            "--setenv",
            "--setenv-safe",
            "--remote",
            "--management",
            "--management-hold",
            "--management-client",
            "--management-query-passwords",
            "--management-external-key",
            "--management-external-cert",
            "--syslog",
            "--cryptoapicert",
            "--dev-node",
            "--http-proxy",
            "--log",
            "--log-append",
            "--status"
        };

        /// <summary>
        /// <c>%id%</c> occupies an entire value position. Anything else —
        /// <c>%% …%%</c> included — is not a placeholder and is rejected.
        /// </summary>
        private static readonly Regex PlaceholderToken = new Regex(@"^%([^%\s]+)%$", RegexOptions.Compiled);

        /// <summary>
        /// Strict enforcement of the option whitelist above. Off by default.
        /// </summary>
        public static bool EnforceAllowList { get; set; } = false;

        /// <summary>
        /// Temporary files created while resolving %placeholders%. They are
        /// removed by <see cref="DeleteTempFiles"/>.
        /// </summary>
        private static readonly List<string> TempFiles = new List<string>();
        /// <summary>
        /// Guards TempFiles, which is shared by all instances.
        /// </summary>
        private static readonly object TempFilesLock = new object();

        /// <summary>
        /// Placeholder ids are resolved per instance and case-insensitively, so "%CA%" and "%ca%"
        /// share one file.
        /// </summary>
        private readonly Dictionary<string, string> resolvedPlaceholders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The minimal validation which has to happen before a server entry
        /// enters the pool at all: the tuple needs an address that could ever be
        /// dialed, a valid port and a supported protocol.
        /// </summary>
        public static void ValidateConnectionData(VpnServerListDto server)
        {
            if (server == null)
            {
                throw new InvalidVpnServerConfigException("Server entry is null.");
            }

            bool hasIp = !string.IsNullOrWhiteSpace(server.Ip);
            bool hasDns = !string.IsNullOrWhiteSpace(server.Dns);

            if (!hasIp && !hasDns)
            {
                throw new InvalidVpnServerConfigException("Server entry has neither an ip nor a dns name.");
            }

            if (hasIp && !System.Net.IPAddress.TryParse(server.Ip, out _))
            {
                throw new InvalidVpnServerConfigException($"'{server.Ip}' is not a valid ip address.");
            }

            if (hasDns && Uri.CheckHostName(server.Dns) == UriHostNameType.Unknown)
            {
                throw new InvalidVpnServerConfigException($"'{server.Dns}' is not a valid host name.");
            }

            // Ports are inclusive from 1 to 65535, so port 0 is rejected.
            if (server.Port < 1 || server.Port > 65535)
            {
                throw new InvalidVpnServerConfigException($"Port {server.Port} is out of range.");
            }

            if (!IsAllowedProtocol(server.Protocol))
            {
                throw new InvalidVpnServerConfigException($"Protocol '{server.Protocol}' is not supported.");
            }
        }

        /// <summary>
        /// True when the server entry is usable. Entries without a valid
        /// connection tuple must never end up in the connection pool.
        /// </summary>
        public static bool IsUsable(VpnServerListDto server)
        {
            try
            {
                ValidateConnectionData(server);
                return true;
            }
            catch (InvalidVpnServerConfigException e)
            {
                log.Warning("Ignoring vpn server entry: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the option part of the OpenVPN command line from the
        /// delivered config column by rebuilding it from tokens: values that
        /// are empty or contain whitespace are quoted so that they travel
        /// through OpenVPN as one argument instead of being split apart.
        /// </summary>
        public string BuildServerOptions(VpnServerListDto server)
        {
            List<OptionGroup> groups = GroupTokens(Tokenize(server.Config));

            foreach (OptionGroup group in groups)
            {
                if (DeniedOptions.Contains(group.Name))
                {
                    throw new InvalidVpnServerConfigException($"Option '{group.Name}' must not be supplied by the server.");
                }

                if (!AllowedOptions.Contains(group.Name))
                {
                    if (EnforceAllowList)
                    {
                        throw new InvalidVpnServerConfigException($"Option '{group.Name}' is not in the allow list.");
                    }

                    log.Warning("Option '{Option}' is not in the allow list and would be rejected once the allow list is enforced.", group.Name);
                }

                // Values are replaced in place, so the groups that get serialized hold the
                // resolved file paths.
                for (int i = 0; i < group.Values.Count; i++)
                {
                    group.Values[i] = ResolveValue(group.Values[i], server);
                }
            }

            // Must run after resolution, because it relies on resolvedPlaceholders being filled.
            WarnAboutUnreferencedFiles(server);

            return Serialize(groups);
        }

        /// <summary>
        /// Removes the temporary placeholder files.
        /// </summary>
        public static void DeleteTempFiles()
        {
            // The list is copied and cleared under the lock, and deletion happens outside it, so
            // slow file I/O never blocks other threads adding files.
            List<string> filesToDelete;
            lock (TempFilesLock)
            {
                filesToDelete = new List<string>(TempFiles);
                TempFiles.Clear();
            }

            foreach (string path in filesToDelete)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    // A failed delete is logged and the path is dropped from the list, so it is
                    // not retried.
                    log.Warning("Could not delete temporary config file {Path}: {Message}", path, e.Message);
                }
            }
        }

        private string ResolveValue(string value, VpnServerListDto server)
        {
            Match token = PlaceholderToken.Match(value);
            if (token.Success)
            {
                return ResolveFilePlaceholder(token.Groups[1].Value, server);
            }

            if (value.IndexOf('%') >= 0)
            {
                throw new InvalidVpnServerConfigException($"Unexpected '%' in value '{value}'.");
            }

            // Quotes were already removed during tokenizing, so any quote still inside a value
            // means a malformed entry.
            if (value.IndexOf('"') >= 0)
            {
                throw new InvalidVpnServerConfigException($"Unexpected quote in value '{value}'.");
            }

            return value;
        }

        private string ResolveFilePlaceholder(string id, VpnServerListDto server)
        {
            // The same placeholder may be referenced in every connection option;
            // it must only ever result in one temporary file.
            if (resolvedPlaceholders.TryGetValue(id, out string existing))
            {
                return existing;
            }

            // The first entry with a matching id wins when ids are duplicated.
            VpnConfigFile file = server.Files?.FirstOrDefault(f => string.Equals(f.Id, id, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                throw new InvalidVpnServerConfigException($"Placeholder '%{id}%' has no matching entry in the delivered file list.");
            }

            // The name is server controlled, so it never ends up in the path at all.
            string path = Path.Combine(Path.GetTempPath(), $"awcp-{Guid.NewGuid():N}.tmp");
            // A null content is written as an empty file.
            File.WriteAllText(path, file.Content ?? string.Empty);

            resolvedPlaceholders[id] = path;
            lock (TempFilesLock)
            {
                TempFiles.Add(path);
            }

            log.Information("Resolved config placeholder '%{Placeholder}%' to {Path}", id, path);
            return path;
        }

        private void WarnAboutUnreferencedFiles(VpnServerListDto server)
        {
            if (server.Files == null)
            {
                return;
            }

            foreach (VpnConfigFile file in server.Files)
            {
                // A null id is looked up as an empty key.
                if (!resolvedPlaceholders.ContainsKey(file.Id ?? string.Empty))
                {
                    log.Warning("Config file '{Id}' was delivered but is not referenced by the configuration and was not written.", file.Id);
                }
            }
        }

        /// <summary>
        /// Splits the column at whitespace, but keeps quoted values together.
        /// The quotes themselves are dropped: <c>--cipher "AES-256-GCM"</c>
        /// comes out as the two tokens <c>--cipher</c> <c>AES-256-GCM</c>.
        /// </summary>
        private static List<string> Tokenize(string config)
        {
            var tokens = new List<string>();
            if (string.IsNullOrWhiteSpace(config))
            {
                return tokens;
            }

            var current = new StringBuilder();
            bool inQuotes = false;
            bool tokenStarted = false;

            // A quote toggles quoting and also starts a token, so "" yields one empty token; a
            // quote in mid-word joins both sides, so a"b c" becomes the single token ab c.
            foreach (char c in config)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    tokenStarted = true;
                    continue;
                }

                if (!inQuotes && char.IsWhiteSpace(c))
                {
                    if (tokenStarted)
                    {
                        tokens.Add(current.ToString());
                        current.Clear();
                        tokenStarted = false;
                    }
                    continue;
                }

                current.Append(c);
                tokenStarted = true;
            }

            if (inQuotes)
            {
                throw new InvalidVpnServerConfigException("Unbalanced quote in the server configuration.");
            }

            // The last token has no trailing whitespace to flush it, so it is added here.
            if (tokenStarted)
            {
                tokens.Add(current.ToString());
            }

            return tokens;
        }

        /// <summary>
        /// Groups the tokens into options (a token starting with <c>--</c>) and
        /// their values.
        /// </summary>
        private static List<OptionGroup> GroupTokens(List<string> tokens)
        {
            var groups = new List<OptionGroup>();
            OptionGroup current = null;

            foreach (string token in tokens)
            {
                // Any token starting with "--" opens a new option, even a value that was quoted in
                // the column.
                if (token.StartsWith("--", StringComparison.Ordinal))
                {
                    current = new OptionGroup(token);
                    groups.Add(current);
                    continue;
                }

                // Leading values with no option before them are rejected rather than dropped.
                if (current == null)
                {
                    throw new InvalidVpnServerConfigException($"Value '{token}' appears before any option in the server configuration.");
                }

                current.Values.Add(token);
            }

            return groups;
        }

        private static string Serialize(IEnumerable<OptionGroup> groups)
        {
            var result = new StringBuilder();
            foreach (OptionGroup group in groups)
            {
                // A quoted option token may hold whitespace too; it is quoted as well, so that it
                // is not split into an option the deny list never saw and its arguments.
                result.Append(' ').Append(group.Name.IndexOf(' ') >= 0 || group.Name.IndexOf('\t') >= 0 ? "\"" + group.Name + "\"" : group.Name);

                foreach (string value in group.Values)
                {
                    result.Append(' ');

                    // Empty values and values containing whitespace are quoted
                    // so that they stay a single argument.
                    if (value.Length == 0 || value.IndexOf(' ') >= 0 || value.IndexOf('\t') >= 0)
                    {
                        result.Append('"').Append(value).Append('"');
                    }
                    else
                    {
                        result.Append(value);
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Case-insensitive; null fails every comparison, so an entry with no protocol is rejected.
        /// </summary>
        private static bool IsAllowedProtocol(string protocol)
        {
            return string.Equals(protocol, "udp", StringComparison.OrdinalIgnoreCase)
                || string.Equals(protocol, "tcp", StringComparison.OrdinalIgnoreCase)
                || string.Equals(protocol, "tcp-client", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// One option and its ordered values; the values are mutable so they can be resolved in
        /// place.
        /// </summary>
        private sealed class OptionGroup
        {
            public OptionGroup(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public List<string> Values { get; } = new List<string>();
        }
    }
}
