/*
 * Drives an external PIV command-line tool to verify or change the smartcard PIN. Each public
 * method builds a quoted argument list aimed at the reader in GlobalContext.SmartcardReader and
 * starts the tool with no window and with standard output redirected. It collects that output,
 * logs it with the PIN values masked, and returns true only for exit code 0. Any exception while
 * starting the tool or reading its output is logged and reported as false. ChangeDefaultPin reuses
 * ChangePin, passing the stored default PIN as the old value.
 */
using System.Diagnostics;
using JALVIVIK.VPN.Client.UserInterface.Smartcard;
using Serilog;

namespace JALVIVIK.VPN.Client.UserInterface.Smartcard
{
    public class YubicoManager
    {
        private string pivToolPath = @"yubico/yubico-piv-tool.exe";
        /// <summary>
        /// Serves as the candidate PIN in CheckDefaultPin and as the old PIN in ChangeDefaultPin.
        /// Redact masks it wherever it appears in logged output.
        /// </summary>
        private string defaultPin = "48132173";
        private ILogger log = Log.ForContext<YubicoManager>();

        /// <summary>
        /// Takes the place of every masked PIN occurrence in logged output.
        /// </summary>
        private const string RedactionMarker = "***";

        public bool CheckDefaultPin()
        {
            log.Information("Checking whether the smartcard still uses the default pin...");

            Process process = new Process();

            process.StartInfo.FileName = pivToolPath;
            // SetArguments appends to Arguments rather than replacing it, so it is called exactly
            // once on each fresh Process.
            SetArguments(process.StartInfo, "-a", "verify-pin", "-P", defaultPin, "-r", GlobalContext.SmartcardReader);
            process.StartInfo.WorkingDirectory = "";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;

            try
            {
                // The logged text comes from a literal that already has *** in place of the PIN,
                // so the real PIN never reaches this log line.
                log.Information("Starting piv tool with arguments {0}", DescribeInvocation("-a verify-pin -P ***"));
                process.Start();
                string output = "";
                // Lines are read while the tool is still running. After it exits, ReadToEnd picks
                // up anything left over. Each ReadLine result gets CRLF appended to it.
                while (!process.HasExited)
                {
                    output += process.StandardOutput.ReadLine() + "\r\n";
                }

                process.WaitForExit();
                output += process.StandardOutput.ReadToEnd();

                log.Information("PIV tool output: " + Redact(output, defaultPin));

                // Exit code 0 means the tool accepted the PIN. Any non-zero code, such as the one
                // for a wrong PIN, gives false.
                if (process.ExitCode == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                log.Error("PIV tool verify pin failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Works the same way as CheckDefaultPin, but with a PIN supplied by the caller and without
        /// the start-up log line.
        /// </summary>
        public bool CheckPin(string pin)
        {
            Process process = new Process();

            process.StartInfo.FileName = pivToolPath;
            SetArguments(process.StartInfo, "-a", "verify-pin", "-P", pin, "-r", GlobalContext.SmartcardReader);
            process.StartInfo.WorkingDirectory = "";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;

            try
            {
                process.Start();
                string output = "";
                while (!process.HasExited)
                {
                    output += process.StandardOutput.ReadLine() + "\r\n";
                }

                process.WaitForExit();
                output += process.StandardOutput.ReadToEnd();

                log.Information("PIV tool output: " + Redact(output, pin));

                if (process.ExitCode == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                log.Error("PIV tool verify pin failed: " + e.Message);
                return false;
            }
        }

        public bool ChangeDefaultPin(string newPin)
        {
            // Succeeds only while the card still accepts the stored default PIN.
            return ChangePin(defaultPin, newPin);
        }

        public bool ChangePin(string oldPin, string newPin)
        {
            log.Information("Changing pin for nextgen sc...");

            Process process = new Process();

            process.StartInfo.FileName = pivToolPath;
            // The old PIN goes after -P and the new PIN after -N. Both are masked before the
            // output is logged.
            SetArguments(process.StartInfo, "-a", "change-pin", "-P", oldPin, "-N", newPin, "-r", GlobalContext.SmartcardReader);
            process.StartInfo.WorkingDirectory = "";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;

            try
            {
                log.Information("Starting piv tool with arguments {0}", DescribeInvocation("-a change-pin -P *** -N ***"));
                process.Start();
                string output = "";
                while (!process.HasExited)
                {
                    output += process.StandardOutput.ReadLine() + "\r\n";
                }

                process.WaitForExit();
                output += process.StandardOutput.ReadToEnd();

                log.Information("PIV tool output: " + Redact(output, oldPin, newPin));

                if (process.ExitCode == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                log.Error("PIV tool change pin failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Wraps each argument in double quotes and adds a leading space. For example, ("-a",
        /// "verify-pin") appends ` "-a" "verify-pin"`, and a null argument becomes "".
        /// </summary>
        private static void SetArguments(ProcessStartInfo startInfo, params string[] arguments)
        {
            foreach (string argument in arguments)
            {
                startInfo.Arguments += $" \"{argument ?? ""}\"";
            }
        }

        /// <summary>
        /// Builds the logged form of the command: the caller's already-masked action, then -r and
        /// the quoted reader name. For example, it produces -a verify-pin -P *** -r "Reader 0".
        /// </summary>
        private static string DescribeInvocation(string redactedAction)
        {
            return $"{redactedAction} -r \"{GlobalContext.SmartcardReader}\"";
        }

        /// <summary>
        /// Replaces every occurrence of each secret that is at least four characters long with
        /// RedactionMarker. Shorter or empty secrets stay in the text, and null or empty text is
        /// returned unchanged. For example, "PIN 123456 ok" with the secret "123456" becomes "PIN
        /// *** ok".
        /// </summary>
        private static string Redact(string? text, params string[] secrets)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            foreach (string secret in secrets)
            {
                if (!string.IsNullOrEmpty(secret) && secret.Length >= 4)
                {
                    text = text.Replace(secret, RedactionMarker);
                }
            }

            return text;
        }
    }
}
