// Stand-in for sscep, the SCEP client ScepManager runs; not the real program. It plays client
// and CA at once: it connects to the host and port of the -u URL (an unreachable URL fails as it
// would), answers getca from a test CA (root, sub CA, RA signature and RA encryption certificates)
// that it makes once with the real openssl in sscep-ca/ beside this exe, and answers enroll by
// signing the request with the sub CA through openssl. getca.pem there is the CA's answer, in order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Sscep
{
    internal static class Program
    {
        private static readonly string CaDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sscep-ca");
        private const string Answer = "getca.pem";
        private const string EndMark = "-----END CERTIFICATE-----";

        private const string Extensions = @"[ req ]
distinguished_name = dn
[ dn ]
[ ca ]
basicConstraints = critical, CA:TRUE
keyUsage = critical, keyCertSign, cRLSign
[ ra ]
basicConstraints = CA:FALSE
keyUsage = critical, digitalSignature, keyEncipherment
[ client ]
basicConstraints = CA:FALSE
keyUsage = critical, digitalSignature, keyEncipherment
extendedKeyUsage = clientAuth
";

        private static int Main(string[] args)
        {
            var command = args.Length > 0 ? args[0] : string.Empty;
            var options = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                options[args[i]] = args[i] != "-v" && i + 1 < args.Length ? args[++i] : string.Empty;
            }
            if ((command != "getca" && command != "enroll") || !options.ContainsKey("-u") || !options.ContainsKey("-c"))
            {
                Console.Error.WriteLine("usage: sscep getca|enroll -u url -c ca-file [-e enc-cert] [-k key] [-r csr] [-l cert] [-E alg] [-S alg] [-v]");
                return 1;
            }
            try
            {
                Connect(options["-u"]);
                MakeCa();
                return command == "getca" ? GetCa(options["-c"]) : Enroll(options);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("sscep: " + e.GetBaseException().Message);
                return 1;
            }
        }

        private static void Connect(string url)
        {
            var uri = new Uri(url);
            using (var client = new TcpClient())
            {
                if (!client.ConnectAsync(uri.Host, uri.Port).Wait(5000))
                {
                    throw new Exception($"cannot connect to {uri.Host}:{uri.Port}: timed out");
                }
            }
            Console.WriteLine($"sscep: connected to {uri.Host}:{uri.Port}");
        }

        private static int GetCa(string caFile)
        {
            var certs = File.ReadAllText(Path.Combine(CaDir, Answer)).Split(new[] { EndMark }, StringSplitOptions.None)
                .Where(part => part.Contains("-----BEGIN CERTIFICATE-----"))
                .Select(part => part.Trim() + "\n" + EndMark + "\n").ToList();
            if (certs.Count == 0)
            {
                throw new Exception("no certificates in the CA's answer");
            }
            for (int i = 0; i < certs.Count; i++)
            {
                // one certificate goes to the file named, several to file-0, file-1, ...
                var file = certs.Count == 1 ? caFile : $"{caFile}-{i}";
                File.WriteAllText(file, certs[i]);
                Console.WriteLine($"sscep: found certificate with subject: {new X509Certificate2(file).Subject}");
                Console.WriteLine($"sscep: CA certificate written as {file}");
            }
            return 0;
        }

        private static int Enroll(Dictionary<string, string> options)
        {
            var key = Path.GetFullPath(options["-k"]);
            var csr = Path.GetFullPath(options["-r"]);
            var certFile = Path.GetFullPath(options["-l"]);
            var digest = options.ContainsKey("-S") ? options["-S"] : "sha256";
            // the request must be signed with the key given and encrypted for this CA's RA (-e, else -c)
            if (OpenSsl($"req -in \"{csr}\" -noout -pubkey") != OpenSsl($"pkey -in \"{key}\" -pubout"))
            {
                throw new Exception($"{key} is not the key of the request {csr}");
            }
            var encryption = new X509Certificate2(options.ContainsKey("-e") ? options["-e"] : options["-c"]);
            string status = "SUCCESS";
            if (!encryption.Equals(new X509Certificate2(Path.Combine(CaDir, "ra-enc.pem"))))
            {
                Console.WriteLine($"sscep: the CA cannot decrypt a request for {encryption.Subject}");
                status = "FAILURE";
            }
            else
            {
                try
                {
                    Sign(csr, "sub", certFile, "client", digest);
                }
                catch (Exception e)
                {
                    Console.WriteLine("sscep: the CA rejected the request: " + e.Message);
                    status = "FAILURE";
                }
            }
            // the reply is signed by the RA: it verifies with the RA signature certificate only
            if (!new X509Certificate2(options["-c"]).Equals(new X509Certificate2(Path.Combine(CaDir, "ra-sign.pem"))))
            {
                DeleteIfPresent(certFile);
                throw new Exception($"the signature of the reply does not verify with {options["-c"]}");
            }
            Console.WriteLine($"sscep: pkistatus: {status}");
            if (status != "SUCCESS")
            {
                DeleteIfPresent(certFile);
                return 2;
            }
            Console.WriteLine($"sscep: certificate written as {certFile}");
            return 0;
        }

        // the test CA is made once: root, sub CA signed by the root, RA certificates signed by the sub CA
        private static void MakeCa()
        {
            if (File.Exists(Path.Combine(CaDir, Answer)))
            {
                return;
            }
            Directory.CreateDirectory(CaDir);
            File.WriteAllText(Path.Combine(CaDir, "ext.cnf"), Extensions);
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.pem -subj \"/CN=JALVIVIK Test ROOT CA\" -days 3650 -config ext.cnf -extensions ca");
            Issue("sub", "/CN=JALVIVIK Test SUB CA", "root", "ca");
            Issue("ra-sign", "/CN=JALVIVIK Test RA signature", "sub", "ra");
            Issue("ra-enc", "/CN=JALVIVIK Test RA encryption", "sub", "ra");
            var answer = string.Concat(new[] { "ra-sign", "ra-enc", "sub", "root" }.Select(name => File.ReadAllText(Path.Combine(CaDir, name + ".pem"))));
            File.WriteAllText(Path.Combine(CaDir, Answer), answer);
        }

        private static void Issue(string name, string subject, string issuer, string extensions)
        {
            OpenSsl($"req -new -newkey rsa:2048 -nodes -keyout {name}.key -out {name}.csr -subj \"{subject}\" -config ext.cnf");
            Sign(name + ".csr", issuer, name + ".pem", extensions, "sha256");
        }

        private static void Sign(string csr, string issuer, string certFile, string extensions, string digest)
        {
            OpenSsl($"x509 -req -in \"{csr}\" -CA {issuer}.pem -CAkey {issuer}.key -CAcreateserial -days 365 -{digest} -extfile ext.cnf -extensions {extensions} -out \"{certFile}\"");
        }

        // runs the real openssl in the CA folder, returns its output, throws with its errors
        private static string OpenSsl(string arguments)
        {
            var info = new ProcessStartInfo("openssl", arguments)
            {
                WorkingDirectory = CaDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception($"openssl {arguments.Split(' ')[0]} failed: {error.Result.Trim()}");
                }
                return output;
            }
        }

        private static void DeleteIfPresent(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
    }
}
