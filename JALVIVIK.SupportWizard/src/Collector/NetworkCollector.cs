/*
 * Builds the network part of a support report as one text block. It lists TAP-Win adapters found
 * through WMI, with each adapter's driver version read from the registry, then adds the raw output
 * of ipconfig /all and route print captured from child processes. GetAll joins the three sections
 * in that fixed order. Each section method catches its own failures and returns an empty string,
 * so a failing part drops out of the report instead of stopping it.
 */
using System;
using System.Diagnostics;
using System.Management; // Add this namespace for WMI

namespace JALVIVIK.SupportWizard.Collector
{
    public class NetworkCollector
    {
        public string GetAll()
        {
            return "== Network Related Information ==\r\n" + GetNetworkAdapter() + GetIpConfig() + GetRoutes();
        }

        // using wmi
        public string GetNetworkAdapter()
        {
            string result = "=== Network Adapter ===\r\n";

            try
            {
                // The scope names the local machine's root\cimv2 namespace, where
                // Win32_NetworkAdapter lives.
                ManagementScope scope = new ManagementScope(@"\\.\ROOT\cimv2");
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapter");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection collection = searcher.Get();

                // We are only interested in the ones used by our OpenVPN software
                foreach (ManagementObject mgmtObject in collection)
                {
                    // If WMI returns null for an indexed property, calling ToString on it throws.
                    // That lands in the outer catch and discards the whole section, including
                    // adapters already added.
                    if (!mgmtObject["Description"].ToString().Contains("TAP-Win"))
                        continue;


                    string name = "";
                    string hardwareId = mgmtObject["PNPDeviceID"].ToString();
                    string driverVersion = "";

                    name = mgmtObject["Name"].ToString();

                    // Get driver version using the hardware id index
                    try
                    {
                        // The Enum entry for the device's PNP id holds a Driver value naming a
                        // subkey under the Class key, and that subkey holds DriverVersion. A
                        // missing value gives the empty default, and any lookup exception leaves
                        // the version blank without affecting the other fields.
                        string driver = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\" + hardwareId, "Driver", "");
                        driverVersion = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Class\\" + driver, "DriverVersion", "");
                    }
                    catch (Exception)
                    {

                    }

                    result += $"Name: {name}\r\n";
                    result += $"Connection Id: {mgmtObject["NetConnectionID"].ToString()}\r\n";
                    result += $"Version: {driverVersion}\r\n";
                    result += $"Description: {mgmtObject["Description"].ToString()}\r\n";
                    result += $"HardwareID: {hardwareId}\r\n";
                    result += "\r\n";
                }
            }
            catch (Exception)
            {
                // Any failure above yields an empty section, not a partial one.
                return "";
            }

            return result;
        }

        public string GetIpConfig()
        {

            try
            {
                // Runs ipconfig through a hidden cmd.exe with its output redirected so it can be
                // captured; redirection requires UseShellExecute to be false.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c ipconfig /all",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                    // Standard output is read to its end before WaitForExit, so the child is not
                    // left blocked writing into a full pipe.
                    string result = "=== IP Configuration ===\r\n" + process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    return result;
                }
            }
            catch (Exception)
            {

            }
            // Reached only when starting or reading the process throws.
            return "";
        }

        /// <summary>
        /// Same capture as GetIpConfig, but for the routing table.
        /// </summary>
        public string GetRoutes()
        {

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c route print",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                    string result = "=== Routes ===\r\n" + process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    return result;
                }
            }
            catch (Exception)
            {

            }
            return "";
        }
    }
}
