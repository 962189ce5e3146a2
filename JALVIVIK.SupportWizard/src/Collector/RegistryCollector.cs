/*
 * Renders a registry key and every subkey beneath it as indented text. DumpRegistryKey uses
 * ParseKeyPath to split a full path such as HKEY_CURRENT_USER\Software\X into a hive and a
 * relative path. DumpKeyRecursively then opens each key, writes its name and values, and descends
 * into its subkeys, appending everything to one shared StringBuilder.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;

namespace JALVIVIK.SupportWizard.Collector
{
    public class RegistryCollector
    {
        public string DumpRegistryKey(string keyPath)
        {
            // Parse the root key (e.g., "HKEY_LOCAL_MACHINE")
            var (rootKey, subKeyPath) = ParseKeyPath(keyPath);

            if (rootKey == null)
            {
                // Raised when the text before the first backslash is not one of the five full hive
                // names.
                throw new ArgumentException("Invalid registry key path.");
            }

            // Start dumping from the root key
            StringBuilder result = new StringBuilder();
            DumpKeyRecursively(rootKey, subKeyPath, result, 0);

            return result.ToString();
        }

        public void DumpKeyRecursively(RegistryKey rootKey, string subKeyPath, StringBuilder result, int indentLevel)
        {
            // The key is opened read-only. Nothing here catches exceptions, so an unreadable
            // subkey aborts the whole dump, and the caller gets none of the text built so far.
            using (RegistryKey? key = rootKey.OpenSubKey(subKeyPath))
            {
                if (key == null)
                {
                    result.AppendLine(new string(' ', indentLevel * 2) + "<Key Not Found>");
                    return;
                }

                // Display the key path
                result.AppendLine(new string(' ', indentLevel * 2) + $"[{key.Name}]");

                // Display values in this key
                foreach (var valueName in key.GetValueNames())
                {
                    var value = key.GetValue(valueName);
                    var valueKind = key.GetValueKind(valueName).ToString();

                    if (valueKind == "MultiString")
                    {
                        result.AppendLine(new string(' ', (indentLevel + 1) * 2) + $"{valueName} ({valueKind}): {string.Join(",", (string[])value)}");
                    }
                    else if (valueKind == "Binary")
                    {
                        // Binary data is shown as uppercase hex pairs with no separator, e.g.
                        // bytes 0x0A, 0xFF give 0AFF.
                        result.AppendLine(new string(' ', (indentLevel + 1) * 2) + $"{valueName} ({valueKind}): {string.Join(string.Empty, ((byte[])value).Select(x => x.ToString("X2")))}");
                    }
                    else
                    {
                        result.AppendLine(new string(' ', (indentLevel + 1) * 2) + $"{valueName} ({valueKind}): {value}");
                    }
                }

                // Recursively dump all subkeys
                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    DumpKeyRecursively(key, subKeyName, result, indentLevel + 1);
                }
            }
        }

        public (RegistryKey? rootKey, string subKeyPath) ParseKeyPath(string keyPath)
        {
            // Split the root and subkey path
            int separatorIndex = keyPath.IndexOf('\\');
            // With no backslash, the whole string is taken as the hive name and the subpath is
            // empty. A leading backslash is handled the same way, so no hive matches.
            string rootKeyName = separatorIndex > 0 ? keyPath.Substring(0, separatorIndex) : keyPath;
            string subKeyPath = separatorIndex > 0 ? keyPath.Substring(separatorIndex + 1) : string.Empty;

            // Map the root key name to the corresponding RegistryKey instance
            RegistryKey? rootKey = rootKeyName switch
            {
                "HKEY_CLASSES_ROOT" => Registry.ClassesRoot,
                "HKEY_CURRENT_USER" => Registry.CurrentUser,
                "HKEY_LOCAL_MACHINE" => Registry.LocalMachine,
                "HKEY_USERS" => Registry.Users,
                "HKEY_CURRENT_CONFIG" => Registry.CurrentConfig,
                _ => null
            };

            // Matching is exact and case-sensitive, so HKLM or lowercase names give a null root.
            return (rootKey, subKeyPath);
        }

    }
}
