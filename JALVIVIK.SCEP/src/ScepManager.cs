/*
 * Enrolls a client certificate over SCEP by running the external sscep and openssl programs, then
 * imports the result into the current user's personal certificate store. RequestCertificate is the
 * entry point and runs the steps in a fixed order: clear old temp files, fetch the CA
 * certificates, write an openssl config from a resource template, create a key and CSR, enroll,
 * verify the chain, build a PKCS#12 file and import it. Each step returns a bool, and the first
 * failure is mapped to a ScepStatus after cleanup. The steps share state through fields: temp file
 * paths, plus the v3Mode flag and CA paths that GetCa sets and later steps read.
 */
using JALVIVIK.SCEP.Models;
using JALVIVIK.SCEP.Properties;
using Serilog;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace JALVIVIK.SCEP
{
    public class ScepManager
    {
        /// <summary>
        /// These are file names only; each path field below joins one of them to the temp folder,
        /// so every instance works on the same files.
        /// </summary>
        public static readonly string scepCa = "awcpscepca.pem";
        public static readonly string scepPpk = "awcpsceppk.pem";
        public static readonly string scepCsr = "awcpscepcsr.pem";
        public static readonly string scepCert = "awcpscepcert.pem";
        public static readonly string scepConfig = "awcpscepconfig.txt";
        public static readonly string scepCertP12 = "awcpcert.p12";
        /// <summary>
        /// Default for the passphrase field, which is used both to write and to reopen the PKCS#12
        /// file.
        /// </summary>
        public static readonly string phrase = "CHANGE_ME_P12_PASSPHRASE";

        // lets hope that operaiting system should always have the access to the temoporary folder
        // see https://learn.microsoft.com/de-de/dotnet/api/system.io.path.gettemppath?view=net-8.0#remarks
        private string caFile = Path.GetTempPath() + scepCa;
        /// <summary>
        /// The four v3 CA paths start equal to caFile. GetCa reassigns them only when the server
        /// answer comes as numbered files, so in single-file mode CheckCertificate uses caFile for
        /// both the root and the sub CA.
        /// </summary>
        private string caFileV3 = Path.GetTempPath() + scepCa;
        private string subCaFileV3 = Path.GetTempPath() + scepCa;
        private string ra1FileV3 = Path.GetTempPath() + scepCa;
        private string ra2FileV3 = Path.GetTempPath() + scepCa;
        /// <summary>
        /// Holds the unencrypted private key from openssl until CleanUp deletes it.
        /// </summary>
        private string privateKeyFile = Path.GetTempPath() + scepPpk;
        private string csrFile = Path.GetTempPath() + scepCsr;
        private string certFile = Path.GetTempPath() + scepCert;
        private string csrConfigFile = Path.GetTempPath() + scepConfig;
        private string p12File = Path.GetTempPath() + scepCertP12;
        private ILogger log = Log.ForContext(typeof(ScepManager));

        private string opensslExecutable = string.Empty;
        private string sscepExecutable = string.Empty;
        private string passphrase = phrase;
        private string scepUrl = string.Empty;

        /// <summary>
        /// Lower-case hex, compared against the lower-cased Thumbprint of a single-file CA answer.
        /// </summary>
        private const string pkiv2Thumbprint = "b794b571c522337c54e2b322af3bfd2836038944";

        /// <summary>
        /// Set by GetCa when the CA answer is split into numbered files; it selects the config
        /// template and the enroll arguments.
        /// </summary>
        private bool v3Mode = false;

        /// <summary>
        /// Stores the SCEP URL and the paths of the sscep and openssl programs; none of them is
        /// checked until a request runs.
        /// </summary>
        public ScepManager(string scepUrl, string sscepExecutable, string opensslExecutable)
        {
            this.scepUrl = scepUrl;
            this.sscepExecutable = sscepExecutable;
            this.opensslExecutable = opensslExecutable;
        }

        /// <summary>
        /// Clears CLASSICSCEP for this process, since an empty value removes the variable, and the
        /// sscep processes started later inherit that environment.
        /// </summary>
        private void Init()
        {
            Environment.SetEnvironmentVariable("CLASSICSCEP", String.Empty);
        }

        // quote a value for the command line, so that it stays a single argument
        private static string QuoteArgument(string value)
        {
            // Embedded double quotes are removed and trailing backslashes trimmed, because a
            // backslash right before the closing quote would escape it; for example the input x"y\
            // becomes "xy" with the surrounding quotes.
            var text = (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');
            return "\"" + text + "\"";
        }

        /// <summary>
        /// Removes every temporary file of the enrollment. Missing files are skipped and failures
        /// only logged, so it can run both before a request and after any outcome.
        /// </summary>
        public void CleanUp()
        {
            DeleteIfPresent(privateKeyFile);
            DeleteIfPresent(csrFile);
            DeleteIfPresent(certFile);
            DeleteIfPresent(csrConfigFile);
            DeleteIfPresent(p12File);
            DeleteCaFiles();
        }

        // watch out for the ca files, to be removed after the sscep operation
        private void DeleteCaFiles()
        {
            DeleteIfPresent(caFile);
            // or we are in ca v3 mode, the ca file is suffixed by '-x'
            // delete all of them
            try
            {
                var directory = Path.GetDirectoryName(caFile);
                if (string.IsNullOrEmpty(directory))
                {
                    return;
                }
                // The pattern matches the numbered files, such as awcpscepca.pem-0, that a v3
                // answer leaves beside caFile.
                var matching = Directory.GetFiles(directory, $"{scepCa}-*");
                foreach (var path in matching)
                {
                    DeleteIfPresent(path);
                }
            }
            catch (Exception ex)
            {
                log.Warning($"Could not look for the ca files of the scep enrollment: {ex.Message}");
            }
        }

        // delete the file given, if it is present
        // log anything but fails as Warning
        private void DeleteIfPresent(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return;
                };
                File.Delete(path);
                log.Debug("Removed temporary scep file {0}", path);
            }
            catch (Exception ex)
            {
                log.Warning("Could not remove the temporary scep file {0}: {1}", path, ex.Message);
            }
        }

        /// <summary>
        /// Runs sscep getca into caFile and accepts the answer in one of two shapes. It is either a
        /// single CA file whose thumbprint must match the constant, or numbered files -0 to -3 that
        /// are sorted into root, sub CA and RA paths. A launch error, parse error, mismatch or
        /// missing file returns false.
        /// </summary>
        public bool GetCa()
        {
            Log.Information("Getting CA...");

            Process cmd = new Process();
            cmd.StartInfo.FileName = sscepExecutable;
            // Only the URL goes through QuoteArgument; the temp paths are wrapped in quotes
            // directly.
            cmd.StartInfo.Arguments = $"getca -u {QuoteArgument(scepUrl)} -c \"{caFile}\" -v";
            cmd.StartInfo.WorkingDirectory = "";
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.CreateNoWindow = true;
            cmd.StartInfo.RedirectStandardOutput = true;

            try
            {
                log.Information("Starting sscep with arguments {0}", cmd.StartInfo.Arguments);
                cmd.Start();
                string msg = "";
                // Output is read line by line until sscep exits and the remainder afterwards; a
                // null from ReadLine at end of stream still appends a line break.
                while (!cmd.HasExited)
                {
                    msg += cmd.StandardOutput.ReadLine() + "\r\n";
                }
                cmd.WaitForExit();
                msg = msg + cmd.StandardOutput.ReadToEnd();
                log.Information("Getting CA output: " + msg);
            }
            catch (Exception ex)
            {
                log.Error("Getting CA failed: " + ex.Message);
                return false;
            }
            if (File.Exists(caFile))
            {
                try
                {
                    X509Certificate2 ca = new X509Certificate2(caFile);
                    // Thumbprint is upper-case hex, hence ToLower before comparing with the
                    // lower-case constant.
                    if (ca.Thumbprint.ToLower() != pkiv2Thumbprint)
                    {
                        log.Error("CA has wrong thumbrint!");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("CA parse error: " + ex.Message);
                    return false;
                }
            }
            else if (File.Exists(caFile + "-0"))
            {
                v3Mode = true;
                // All four numbered files must exist; any file beyond -3 is not looked at.
                if (!File.Exists(caFile + "-0") || !File.Exists(caFile + "-1") || !File.Exists(caFile + "-2") || !File.Exists(caFile + "-3"))
                {
                    log.Error("CA files missing!");
                    return false;
                }
                // the first RA certificate of the answer is the signature one (-c), the next the encryption one (-e)
                ra1FileV3 = ra2FileV3 = caFile;
                try
                {
                    // Files are handled in numeric order, so the lower-numbered RA certificate
                    // becomes ra1FileV3.
                    CheckAndAssignCertificate(caFile + "-0");
                    CheckAndAssignCertificate(caFile + "-1");
                    CheckAndAssignCertificate(caFile + "-2");
                    CheckAndAssignCertificate(caFile + "-3");
                }
                catch (Exception ex)
                {
                    log.Error("CA parse error: " + ex.Message);
                    return false;
                }
            }
            else
            {
                log.Error("CA file missing!");
                return false;
            }

            log.Information("Getting CA... OK");
            return true;
        }

        /// <summary>
        /// Returns true only if the file parses and its lower-cased thumbprint equals
        /// expectedThumbprint, which must therefore be given in lower case; errors are logged, not
        /// thrown.
        /// </summary>
        private bool CheckCertificate(string fileName, string expectedThumbprint)
        {
            try
            {
                X509Certificate2 ca = new X509Certificate2(fileName);
                if (ca.Thumbprint.ToLower() != expectedThumbprint)
                {
                    log.Error("CA has wrong thumbprint!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("CA parse error: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sorts one CA answer file by a substring of its subject, testing RA, then SUB, then ROOT,
        /// and the first match wins. The first RA certificate fills ra1FileV3 while that still
        /// equals caFile; any later one overwrites ra2FileV3. A subject matching none changes
        /// nothing, and a parse failure throws to the caller.
        /// </summary>
        private bool CheckAndAssignCertificate(string fileName)
        {
            if (!File.Exists(fileName))
            {
                log.Error("CA file '" + fileName + "' missing!");
                return false;
            }
            var cert = new X509Certificate2(fileName);
            if (cert.Subject.Contains("RA"))
            {
                if (ra1FileV3 == caFile)
                {
                    ra1FileV3 = fileName;
                }
                else
                {
                    ra2FileV3 = fileName;
                }
            }
            else if (cert.Subject.Contains("SUB"))
            {
                subCaFileV3 = fileName;
            }
            else if (cert.Subject.Contains("ROOT"))
            {
                caFileV3 = fileName;
            }

            return true;
        }

        /// <summary>
        /// Runs the whole enrollment. CleanUp first removes leftovers of an earlier run, and after
        /// a failing step CleanUp runs before the matching status is returned, just as it does
        /// after success.
        /// </summary>
        public ScepStatus RequestCertificate(String commonName)
        {
            log.Information("Request new certificate for {0}", commonName);
            CleanUp();
            Init();
            // GetCa must run before the config and enroll steps because it sets v3Mode and the CA
            // and RA paths they read.
            if (!GetCa())
            {
                CleanUp();
                return ScepStatus.GET_CA_FAILED;
            };

            if (!CreateLocalCSRConfigFile(commonName))
            {
                CleanUp();
                return ScepStatus.CSR_FAILED;
            };

            if (!CreateLocalCSRFile(commonName))
            {
                CleanUp();
                return ScepStatus.CSR_FAILED;
            };

            if (!EnrollCertificate(commonName))
            {
                CleanUp();
                return ScepStatus.ENROLL_FAILED;
            };

            // The chain check needs the CA paths from GetCa and the certificate from
            // EnrollCertificate, and runs before anything is written to the store.
            if (!CheckCertificate())
            {
                CleanUp();
                return ScepStatus.CERTIFICAT_INVALID;
            };

            if (!ImportCertificate(commonName))
            {
                CleanUp();
                return ScepStatus.IMPORT_FAILED;
            };

            CleanUp();
            return ScepStatus.OK;
        }

        /// <summary>
        /// Formats the resource template with the common name as {0} and writes it to
        /// csrConfigFile; the v3 template is chosen when GetCa found numbered CA files.
        /// </summary>
        private bool CreateLocalCSRConfigFile(string commonName)
        {
            log.Information("Creating local csr config file...");
            ResourceManager rm = new ResourceManager("JALVIVIK.SCEP.Properties.Resources", Assembly.GetExecutingAssembly());

            string configTmpl = string.Empty;
            if (v3Mode)
            {
                configTmpl = rm.GetString("SCEP_CONFIG_FILE_V3", CultureInfo.CurrentCulture);
            }
            else
            {
                configTmpl = rm.GetString("SCEP_CONFIG_FILE", CultureInfo.CurrentCulture);
            }
            var config = string.Format(configTmpl, commonName);
            try
            {
                File.WriteAllText(csrConfigFile, config);
            }
            catch (Exception e)
            {
                log.Error("Can't write csr config file: " + e.Message);
                return false;
            }

            log.Information("Creating local csr config file... OK");
            return true;
        }

        /// <summary>
        /// Has openssl create a new 2048-bit RSA key and a CSR from the config file; -nodes writes
        /// the key without encryption. Success is judged by both output files existing, not by the
        /// exit code.
        /// </summary>
        private bool CreateLocalCSRFile(string commonName)
        {
            Log.Information("Creating local csr...");

            {
                Process cmd = new Process();
                cmd.StartInfo.FileName = opensslExecutable;
                cmd.StartInfo.Arguments = $"req -config \"{csrConfigFile}\" -newkey rsa:2048 -keyout \"{privateKeyFile}\" -out \"{csrFile}\" -nodes";
                cmd.StartInfo.WorkingDirectory = "";
                cmd.StartInfo.UseShellExecute = false;
                cmd.StartInfo.CreateNoWindow = true;
                cmd.StartInfo.RedirectStandardOutput = true;

                try
                {
                    cmd.Start();
                    cmd.WaitForExit();
                    cmd.StandardOutput.ReadToEnd();
                }
                catch (Exception exc)
                {
                    log.Error("Creating local csr file failed: " + exc.Message);
                    return false;
                }

                if (!File.Exists(privateKeyFile))
                {
                    log.Error("Private key file missing!");
                    return false;
                }
                if (!File.Exists(csrFile))
                {
                    log.Error("CSR file missing!");
                    return false;
                }
            }

            log.Information("Creating local csr... ok");
            return true;
        }

        /// <summary>
        /// Sends the CSR with sscep enroll using 3DES and SHA-256. In v3 mode the signature and
        /// encryption RA certificates are passed separately with -c and -e; otherwise the single CA
        /// file is passed with -c.
        /// </summary>
        private bool EnrollCertificate(string commonName)
        {
            log.Information("Enroll certificate...");

            Process cmd = new Process();
            cmd.StartInfo.FileName = sscepExecutable;
            if (v3Mode)
            {
                cmd.StartInfo.Arguments = $"enroll -u {QuoteArgument(scepUrl)} -E 3des -S sha256 -c \"{ra1FileV3}\" -e \"{ra2FileV3}\" -k \"{privateKeyFile}\" -r \"{csrFile}\" -l \"{certFile}\" -v";
            }
            else
            {
                cmd.StartInfo.Arguments = $"enroll -u {QuoteArgument(scepUrl)} -E 3des -S sha256 -c \"{caFile}\" -k \"{privateKeyFile}\" -r \"{csrFile}\" -l \"{certFile}\" -v";
            }

            cmd.StartInfo.WorkingDirectory = "";
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.CreateNoWindow = true;
            cmd.StartInfo.RedirectStandardOutput = true;

            try
            {
                cmd.Start();
                string msg = "";
                while (!cmd.HasExited)
                {
                    // ReadToEnd blocks until sscep closes its output, so msg normally holds the
                    // whole output after the first pass.
                    msg += cmd.StandardOutput.ReadToEnd();
                }
                cmd.WaitForExit();

                // Success needs a SUCCESS status line and no FAILURE line; output with neither
                // also returns false, and these returns log nothing.
                if (msg.Contains("pkistatus: FAILURE"))
                {
                    return false;
                }
                if (!msg.Contains("pkistatus: SUCCESS"))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to enroll certificate: " + ex.Message);
                return false;
            }

            // Even after a SUCCESS status, the certificate file written by -l must exist.
            if (!File.Exists(certFile))
            {
                log.Error("Failed to enroll certificate. File missing!");
                return false;
            }

            log.Information("Enroll certificate... ok");
            return true;
        }

        /// <summary>
        /// Packs key and certificate into a PKCS#12 file with openssl, then reopens it with the
        /// same passphrase and adds it to the current user's personal store.
        /// </summary>
        private bool ImportCertificate(string commonName)
        {         
            log.Information("Import certificate...");

            {
                Process cmd = new Process();
                cmd.StartInfo.FileName = opensslExecutable;
                // Both key and certificate are encrypted with PBE-SHA1-3DES, and success is judged
                // by the p12 file existing.
                cmd.StartInfo.Arguments = $"pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -out \"{p12File}\" -inkey \"{privateKeyFile}\" -in \"{certFile}\" -passout pass:{passphrase}";

                cmd.StartInfo.WorkingDirectory = "";
                cmd.StartInfo.UseShellExecute = false;
                cmd.StartInfo.CreateNoWindow = true;
                cmd.StartInfo.RedirectStandardOutput = true;

                try
                {
                    cmd.Start();
                    cmd.WaitForExit();
                    cmd.StandardOutput.ReadToEnd();
                }
                catch (Exception exc)
                {
                    log.Error("Creating local p12 file failed: " + exc.Message);
                    return false;
                }

                if (!File.Exists(p12File))
                {
                    log.Error("p12 file missing!");
                    return false;
                }
            }

            {
                try
                {
                    // Any certificate in the store whose simple name equals commonName is removed
                    // first, so the new one replaces earlier enrollments for that name.
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    // The loop walks a separate collection copied from store.Certificates, so
                    // removing from the store does not change the sequence being enumerated.
                    foreach (var certificate in new X509Certificate2Collection(store.Certificates))
                    {
                        if (certificate.GetNameInfo(X509NameType.SimpleName, false) == commonName)
                        {
                            store.Remove(certificate);
                        }
                    }
                    // PersistKeySet keeps the imported private key after this object is gone, so
                    // the stored certificate stays usable with its key.
                    X509Certificate2 importCertificate = new X509Certificate2(p12File, passphrase, X509KeyStorageFlags.PersistKeySet);
                    store.Add(importCertificate);
                    store.Close();
                }
                catch (Exception exc)
                {
                    log.Error("Can't import certificate into store: " + exc.Message);
                    return false;
                }
            }

            log.Information("Import certificate... ok");
            return true;
        }

        /// <summary>
        /// Verifies the enrolled certificate against caFileV3 and subCaFileV3, which in single-file
        /// mode are both caFile. If NotBefore lies ahead it waits first: with NotBefore 12.7 s away
        /// the cast truncates to 12, and the sleep is (12 + 5) × 1000 = 17000 ms.
        /// </summary>
        private bool CheckCertificate()
        {
            try
            {
                X509Certificate2 ca = new X509Certificate2(caFileV3);
                X509Certificate2 subca = new X509Certificate2(subCaFileV3);
                X509Certificate2 client = new X509Certificate2(certFile);

                if (DateTime.Now < client.NotBefore)
                {
                    Thread.Sleep(((int)client.NotBefore.Subtract(DateTime.Now).TotalSeconds + 5) * 1000);
                }

                X509Chain chain = new X509Chain();
                // Revocation is not checked and URL retrieval gets zero time, so the chain can
                // only be built from the extra store and the local stores.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                // VerificationTime is read after the possible sleep, so the client certificate is
                // already inside its validity period.
                chain.ChainPolicy.VerificationTime = DateTime.Now;
                chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 0);
                chain.ChainPolicy.ExtraStore.Add(ca);
                chain.ChainPolicy.ExtraStore.Add(subca);

                // an unknown root is allowed, so the chain must reach the certificate of the CA file
                return chain.Build(client) && chain.ChainElements.Cast<X509ChainElement>().Any(element => element.Certificate.Thumbprint == ca.Thumbprint);
            }
            catch (Exception ex)
            {
                log.Error("Certificate check failed: " + ex.Message);
                return false;
            }
        }
    }
}
