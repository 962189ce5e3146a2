/*
 * Holds an AppContext and a Serilog logger tagged with ServiceHelper, and logs local system
 * details: version resources of files, and registry subtrees walked recursively with each key's
 * values. DumpSystemToLog has an empty body and logs nothing.
 */
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Http;
using Serilog;
using Microsoft.Win32;

namespace JALVIVIK.VPN.Client.UserInterface
{
    public class ServiceHelper
    {
        private AppContext _appContext;

        private ILogger log = Log.ForContext<ServiceHelper>();

        public ServiceHelper(AppContext appContext)
        {
            _appContext = appContext;
        }

        public void DumpSystemToLog()

        {
        }

        /// <summary>
        /// Missing files and read errors are logged as warnings instead of being thrown, so the
        /// caller can log a list of files one after another.
        /// </summary>
        private void printVersionInfo(string file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    log.Warning("No file {0}", file);
                    return;
                }
                var v = FileVersionInfo.GetVersionInfo(file);
                if (v != null)
                {
                    log.Information(v.ToString());
                }
                else
                {
                    log.Warning("No file version for {0}", file);
                }
            }
            catch (Exception e)
            {
                log.Warning("Can't print file info for " + file + ". Error: " + e.Message);
            }
        }

        /// <summary>
        /// Walks the registry depth-first, logging each key name at Debug level. A leaf key has its
        /// values printed directly.
        /// </summary>
        private void Traverse(RegistryKey key, int indent)
        {
            log.Debug(key.Name);
            String[] names = key.GetSubKeyNames();
            if (names.Length == 0)
            {
                printValues(key);
            }
            else
            {
                foreach (string subkey in names)
                {
                    // If a subkey can't be opened or read, the empty catch skips it and the loop
                    // moves on to the next sibling. This includes OpenSubKey returning null, which
                    // makes the recursive call throw.
                    try
                    {
                        printValues(key);
                        // The using statement disposes the subkey handle once its whole subtree
                        // has been walked.
                        using var subKeyHandle = key.OpenSubKey(subkey);
                        Traverse(subKeyHandle, indent++);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void printValues(RegistryKey key)
        {
            String[] valueNames = key.GetValueNames();
            foreach (String valueName in valueNames)
            {
                object value = key.GetValue(valueName);
                String toPrint = "";
                // Only strings and byte arrays get text. Any other type, such as a DWORD, is
                // logged with an empty value.
                switch (value.GetType().Name)
                {
                    case "String":
                        toPrint = key.GetValue(valueName).ToString();
                        break;

                    case "Byte[]":
                        toPrint = "";
                        foreach (byte curr in (byte[])key.GetValue(valueName))
                        {
                            // Writes each byte as unpadded hex followed by a space, so bytes 0x0A
                            // and 0xFF become "A FF ".
                            toPrint += String.Format("{0:X} ", curr);
                        }
                        break;
                    default:
                        break;
                }
                log.Debug(valueName + ":" + toPrint);
            }
        }

        [DllImport("msi.dll", EntryPoint = "MsiQueryProductState", SetLastError = true)]
        static extern InstallState MsiQueryProductState(string product);
    }
}
