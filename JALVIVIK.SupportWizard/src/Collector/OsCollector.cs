/*
 * Produces the operating system and hardware part of the report as text. It gathers basic facts
 * from Environment, the Windows product name from the registry, then BIOS, computer model, CPU and
 * memory figures from WMI. GetWmiInfo turns a WMI failure into an error line inside its own
 * output, and GetWindowsProductName falls back to "Unknown". So GetAll's own catch returns an
 * empty string only if building the text itself throws.
 */
using Microsoft.Win32;
using System;
using System.Management;
using System.Text;

namespace JALVIVIK.SupportWizard.Collector
{
    public class OsCollector
    {
        public string GetAll()
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // OS Information
                sb.AppendLine("== OS Information ==");
                sb.AppendLine("Operating System Information:");
                sb.AppendLine($"OS Version: {Environment.OSVersion}");
                sb.AppendLine($"64-bit OS: {Environment.Is64BitOperatingSystem}");
                sb.AppendLine($"Machine Name: {Environment.MachineName}");
                sb.AppendLine($"System Directory: {Environment.SystemDirectory}");
                sb.AppendLine($"Processor Count: {Environment.ProcessorCount}");

                // Windows product name from registry
                sb.AppendLine("\nWindows Product Information:");
                sb.AppendLine($"Product Name: {GetWindowsProductName()}");

                // System BIOS information
                sb.AppendLine("\nBIOS Information:");
                // Each GetWmiInfo result already ends each row with a blank line, and AppendLine
                // adds one more after it.
                sb.AppendLine(GetWmiInfo("Win32_BIOS", new[] { "Manufacturer", "Name", "Version", "ReleaseDate" }));

                // System model information
                sb.AppendLine("\nSystem Model Information:");
                sb.AppendLine(GetWmiInfo("Win32_ComputerSystem", new[] { "Manufacturer", "Model" }));

                // CPU information
                sb.AppendLine("\nCPU Information:");
                sb.AppendLine(GetWmiInfo("Win32_Processor", new[] { "Name", "NumberOfCores", "NumberOfLogicalProcessors" }));

                // Memory information
                sb.AppendLine("\nMemory Information:");
                // Both values are printed as WMI returns them, in kilobytes, with no conversion.
                sb.AppendLine(GetWmiInfo("Win32_OperatingSystem", new[] { "TotalVisibleMemorySize", "FreePhysicalMemory" }));

                return sb.ToString();
            }
            catch (Exception)
            {

            }
            return "";
        }

        private static string GetWindowsProductName()
        {
            try
            {
                using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    // Falls back to "Unknown" when the key cannot be opened or the value is
                    // absent.
                    return key?.GetValue("ProductName")?.ToString() ?? "Unknown";
                }
            }
            catch
            {
                return "Unknown";
            }
        }

        private static string GetWmiInfo(string className, string[] properties)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                // The class name goes into the query text unchanged. With no scope given, the
                // searcher queries the local root\cimv2 namespace.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher($"SELECT * FROM {className}"))
                {
                    using (ManagementObjectCollection results = searcher.Get())
                    foreach (ManagementObject obj in results)
                    using (obj)
                    {
                        foreach (var prop in properties)
                        {
                            // Missing or null properties are skipped, so a row may print fewer
                            // lines than requested, or only the separator.
                            if (obj[prop] != null)
                            {
                                sb.AppendLine($"{prop}: {obj[prop]}");
                            }
                        }
                        sb.AppendLine(); // To separate multiple entries if there are multiple rows (e.g. multiple CPUs)
                    }
                }
            }
            catch (Exception ex)
            {
                // The error goes into the report text instead of propagating, and rows printed
                // before the failure stay in the output.
                sb.AppendLine($"Error retrieving WMI information for {className}: {ex.Message}");
            }

            return sb.ToString();
        }
    }
}
