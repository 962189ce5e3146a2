/*
 * Collects the registry trees for smart card readers, cards and default cryptographic providers
 * into one text section, using the inherited DumpRegistryKey for each of the three keys in turn.
 */
using System;
using System.Text;

namespace JALVIVIK.SupportWizard.Collector
{
    public class SmartcardCollector : RegistryCollector
    {
        public string GetAll()
        {
            StringBuilder sb = new();

            string smartcardReaderKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Calais\Readers";
            string smartcardKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Calais\SmartCards";
            string cspKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Defaults\Provider";

            // A single try covers all three dumps, so an exception stops the remaining sections,
            // but the text built so far is still returned. A missing key only prints "<Key Not
            // Found>", and the exception message goes to the console, not the report.
            try
            {
                sb.AppendLine("== Smartcard Related Information ==");

                sb.AppendLine("=== Smartcard Reader ===");
                sb.Append(DumpRegistryKey(smartcardReaderKeyPath));
                sb.AppendLine("=== Smartcards ===");
                sb.Append(DumpRegistryKey(smartcardKeyPath));
                sb.AppendLine("=== CSP ===");
                sb.Append(DumpRegistryKey(cspKeyPath));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }

            return sb.ToString();
        }
    }
}
