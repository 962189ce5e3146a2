/*
 * Migrates a Windows client's settings from legacy registry locations into new ones, with the path
 * chosen by command-line argument. With "-user" first, Main reads the current user's certificate
 * common name, authentication type, language and proxy values from the registry. It writes them as
 * JSON to userdata.json under the roaming application-data folder, then deletes the legacy user
 * keys. Otherwise it launches a certificate tool for four bundled certificate files and moves
 * machine-wide values from the velretro tree to the AWCP tree. Logging is configured from a JSON
 * file before either path runs, and most steps log and swallow their own exceptions.
 */
using System.Diagnostics;
using System.Dynamic;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;
using ILogger = Serilog.ILogger;

/// <summary>
/// All state and methods are static. MigrateUserSettings fills the path fields and CreateUserFile
/// reads them, so CreateUserFile depends on running after that setup.
/// </summary>
public class Programm
{
    /// <summary>
    /// Subfolder of the roaming profile that holds the user settings file; Main assigns the same
    /// value again before use.
    /// </summary>
    private static string _folderName = "Telsarel";
    /// <summary>
    /// Executable name that SetAutoStartUpKey joins to this program's directory to build the Run
    /// entry; set in Main.
    /// </summary>
    private static string _clientName;
    private static readonly string _fileName = "userdata.json";
    /// <summary>
    /// Roaming application-data folder of the account running the process, resolved once at type
    /// initialization.
    /// </summary>
    private static readonly string _dirRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    /// <summary>
    /// Both paths stay empty until MigrateUserSettings combines them, so they must be set before
    /// CreateUserFile runs.
    /// </summary>
    private static string _fullFilePath = string.Empty;
    private static string _fullDirectoryPath = string.Empty;

    private static void Main(string[] args)
    {
        _folderName = "Telsarel";
        _clientName = "u-link Client.exe";
        
        // The settings file is required (optional: false), so Build throws if it is missing from
        // the working directory, before any logger exists.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile("./migration_log_settings.json", optional: false).Build();
        // Sinks and levels come from that configuration; every Log call below goes through this
        // global logger.
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration)
            .Enrich.FromLogContext()
            .CreateLogger();
        Log.Information("Starting Registry key migrations");
        // Only an exact, case-sensitive "-user" in the first position selects the per-user path,
        // which returns without installing certificates or touching machine keys. Any other or
        // missing argument runs the machine path.
        if (args != null && args.Length != 0 && args[0] == "-user")
        {
            Log.Information("Starting user Migration");
            MigrateUserSettings();
            return;
        }
        Log.Information("Running Install certificates");
        // Certificate installation runs before the registry move and logs its own failures
        // internally, so the move still runs when it fails.
        InstallCertificates();
        // Any exception from the machine-key move is caught here without being logged, so the
        // closing message is written either way.
        try
        {
            MigrateRegistryKeys();
        }
        catch (Exception e)
        {
        }

        Log.Information("Closing Application...");
    }
    
    /// <summary>
    /// Moves the blx, openvpn and scep value sets from the legacy machine tree to the new one,
    /// deleting each source value as it goes. It then removes the legacy OpenVPNSettings subkey.
    /// All writes are under HKEY_LOCAL_MACHINE, so the process needs rights to those keys.
    /// </summary>
    private static void MigrateRegistryKeys() {
            string velretroKey = @"SOFTWARE\WOW6432Node\velretro";
            string awcpKey = @"SOFTWARE\WOW6432Node\AWCP";

            // Creates the destination parent first; CreateSubKey opens it if it already exists, so
            // repeated runs do not fail at this step.
            Registry.LocalMachine.CreateSubKey(awcpKey);

            // Each call stands alone: a missing source subkey only logs and returns, so the
            // remaining moves still run.
            MigrateRegistryValues(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\velretro\blx", @"SOFTWARE\WOW6432Node\AWCP\blx", deleteOriginal: true);
            
            MigrateRegistryValues(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\velretro\openvpn", @"SOFTWARE\WOW6432Node\AWCP\openvpn", deleteOriginal: true);
            
            MigrateRegistryValues(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\velretro\scep", @"SOFTWARE\WOW6432Node\AWCP\scep", deleteOriginal: true);
            
            // Opened writable because DeleteSubKey requires write access on the parent key.
            var velretroMachineKey = Registry.LocalMachine.OpenSubKey(velretroKey, true);

            // Unlike the value moves, this step throws if the subkey is absent or still has child
            // keys, and that exception ends in Main's catch.
            velretroMachineKey.DeleteSubKey("OpenVPNSettings");
        }
    
    /// <summary>
    /// Copies every value of one subkey to another in the same hive, keeping each value's kind, and
    /// can delete each source value right after copying it. The source is opened writable only when
    /// deleteOriginal is true, because DeleteValue needs write access. The subkeys themselves and
    /// any child keys stay in place; only values move. Example: a source with A (DWORD) and B
    /// (String) gives A and B of the same kinds under the destination, and with deleteOriginal the
    /// source ends with no values.
    /// </summary>
    public static void MigrateRegistryValues(RegistryKey baseKey, string sourceSubKeyPath, string destSubKeyPath, bool deleteOriginal = false)
    {
        // Open source key
        using (RegistryKey sourceKey = baseKey.OpenSubKey(sourceSubKeyPath, deleteOriginal))
        {
            Log.Information($"Opening {sourceSubKeyPath} in {baseKey.Name} ");
            // A missing source is not an error: the method returns before creating the
            // destination, so no empty destination key appears.
            if (sourceKey == null)
            {
                Log.Information("Source key does not exist.");
                return;
            }

            // Create destination key
            using (RegistryKey destKey = baseKey.CreateSubKey(destSubKeyPath))
            {
                if (destKey == null)
                {
                    Log.Information("Could not create destination key.");
                    return;
                }

                // Copy all values from source to destination
                foreach (string valueName in sourceKey.GetValueNames())
                {
                    // GetValue expands REG_EXPAND_SZ strings by default while GetValueKind still
                    // reports ExpandString, so an expandable value is written back in its expanded
                    // form.
                    object value = sourceKey.GetValue(valueName);
                    RegistryValueKind kind = sourceKey.GetValueKind(valueName);
                    // Passing the read kind keeps DWORD, QWORD, binary and multi-string types
                    // intact instead of letting SetValue infer a kind from the .NET type.
                    destKey.SetValue(valueName, value, kind);
                    // Deleting inside the loop works because GetValueNames returned an array
                    // beforehand; throwOnMissingValue false tolerates a value that vanished in the
                    // meantime.
                    if (deleteOriginal)
                    {
                        sourceKey.DeleteValue(valueName, false);
                    }
                }
            }
        }

        // Reached after both keys are closed, including when the source had no values.
        Log.Information("Registry values migrated successfully.");
    }

    /// <summary>
    /// Builds the per-user JSON settings file from registry values, then removes the legacy user
    /// keys. Every exception is caught and only its message is logged. A failure after
    /// CreateUserFile therefore leaves the file written but the keys in place.
    /// </summary>
    private static void MigrateUserSettings()
    {
        const string software = "Software";
        string ulinkPath = $"{software}\\velretro\\blx";
        string awcpClientPath = $"{software}\\AWCP\\Client";
        try
        {
            
            var userSettings = new UserSetting();
            // Both paths go into static fields because CreateUserFile reads _fullFilePath.
            _fullFilePath = Path.Combine(_dirRoaming, _folderName, _fileName);
            _fullDirectoryPath = Path.Combine(_dirRoaming, _folderName);
            // Ensures the parent key exists; the final DeleteSubKey on Client opens this key
            // writable.
            Registry.CurrentUser.CreateSubKey($"{software}\\AWCP");
            if (!Directory.Exists(_fullDirectoryPath))
            {
                Directory.CreateDirectory( _fullDirectoryPath);
            }
            
         
            
            // An existing file is rewritten only if the registry still yields both a common name
            // and an authentication type. Example: after an earlier run deleted blx, GetCommonName
            // returns null and the method returns here with the file untouched.
            if (File.Exists(_fullFilePath))
            { 
                Log.Information("File Exists "+ _fullFilePath);
                
                var  cn = GetCommonName(ulinkPath);
                var authType = GetAuthenticationType(awcpClientPath);

                if (string.IsNullOrEmpty(cn) || !authType.HasValue)
                {
                    return;
                }
            }
            
            var userData = new UserData(){};
            Log.Information("Creating user Settings ");
            // Read again because the check above runs only when the file already exists.
            var name = GetCommonName(ulinkPath);
            // Opened read-only; when the Client key is absent this is null and the language falls
            // back to "de".
            var awcpClient = Registry.CurrentUser.OpenSubKey(awcpClientPath);
            if (awcpClient != null)
            {
                var language = GetLanguage(awcpClient);
                if (language != null)
                {
                    // Any language text containing "de" (case-sensitive) maps to "de", and every
                    // other string maps to "en". Examples: "de-DE" gives "de", "en-US" gives "en",
                    // and "" gives "en". A missing or non-string value falls back to "de".
                    userSettings.Language = language.Contains("de") ? "de" : "en";
                }
                else
                {
                    userSettings.Language = "de";
                }
            }else{
                userSettings.Language = "de";
            }

            // Without a common name no profile entry is added and UserDataList stays empty, though
            // the file is still written.
            if (!string.IsNullOrEmpty(name))
            {
                userData.CertificateCommonName = name;
                // The profile name follows the chosen language: "Standard Profil" for de, "Default
                // Profile" otherwise.
                userData.Username = userSettings.Language.Contains("de", StringComparison.OrdinalIgnoreCase)? "Standard Profil" : "Default Profile" ;
                userData.isSelected = true;
                userSettings.UserDataList.Add(userData);
                Log.Information("Creating user Settings found comonname "+ userData.CertificateCommonName );
                // Set after Add, which still takes effect because the list holds the same object.
                // A missing or unparsable value becomes the enum default 0 (Smartcard), not
                // Unkown.
                userData.AuthenticationType = GetAuthenticationType(awcpClientPath).GetValueOrDefault();
            }
            
            
            // When no name was found, this logs the default Smartcard value of a userData object
            // that was never added.
            Log.Information("Creating user Settings found AuthenticationType "+ userData.AuthenticationType.ToString() );
            Log.Information("Creating user Settings found Language "+ userSettings.Language);
            
            // GetProxySetting also moves and deletes the legacy user OpenVPNSettings key, and it
            // returns a default ProxySetting when the key is absent or reading fails.
            userSettings.ProxySetting = GetProxySetting();
            Log.Information("Creating user Settings "+ JsonConvert.SerializeObject(userSettings));
            // The file is written before the legacy keys are deleted, so the data is kept even if
            // a deletion throws.
            CreateUserFile(userSettings);
            
            // If either parent key is missing or a subkey cannot be deleted, the exception goes to
            // the catch below and is only logged.
            Registry.CurrentUser.OpenSubKey($"{software}\\velretro", true).DeleteSubKey("blx");
            Registry.CurrentUser.OpenSubKey($"{software}\\AWCP", true).DeleteSubKey("Client");
            
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
        }

    }
    

    /// <summary>
    /// Reads AutoStartOnStartup from the given user key and, if it parses to a nonzero integer,
    /// registers the client executable in the current user's Run key with --start-minimized. The
    /// value must be integer text: "1" gives Convert.ToBoolean(1) = true and writes the entry, "0"
    /// leaves Run untouched, and "true" makes Convert.ToInt32 throw, which is logged.
    /// </summary>
    private static void SetAutoStartUpKey(string awcpClientPath)
    {
        try
        {
            Log.Information("SetAutoStartUpKey ");
            if (Convert.ToBoolean(Convert.ToInt32(Registry.CurrentUser.OpenSubKey(awcpClientPath)
                    .GetValue("AutoStartOnStartup").ToString())))
            {   
                // The client executable is expected in the same directory as this program's
                // assembly.
                string executableDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                
                string exe = executableDirectory + "\\" + _clientName;
                Log.Information("AutoStartUpRegistryKey found "+ $" setting "+ exe);
                // Registry.SetValue creates the Run key if needed and overwrites an existing entry
                // of the same name. The quotes keep a path containing spaces together as one
                // command.
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                    $"AWCP-Vpn-Client",
                    $"\"{exe}\" --start-minimized");
            }
        }
        catch (Exception e)
        {
            Log.Error("SetAutoStartUpKey "+ e.Message);
        }

    }

    /// <summary>
    /// Returns the Language value only when it is stored as a string; other kinds become null
    /// through the as cast.
    /// </summary>
    private static string GetLanguage(RegistryKey awcpClientKey)
    {
        try
        {
            return awcpClientKey.GetValue("Language") as string;

        }catch (Exception e) {
            Log.Error("GetCommonName "+ e.Message);

        }
        return null;

    }

    
    /// <summary>
    /// Parses AuthenticationType as integer text and casts it to the enum, so "1" gives
    /// SoftwareCertificate. A missing key or value, or non-numeric text, returns null. The cast
    /// does not check range, so 5 yields a value with no named member.
    /// </summary>
    private static AuthenticationType? GetAuthenticationType(string awcpClientPath)
    {
        try
        {
            return (AuthenticationType)Convert.ToInt32(Registry.CurrentUser.OpenSubKey(awcpClientPath).GetValue("AuthenticationType").ToString());

        }catch (Exception e) {
            return null;
        }
    }

    /// <summary>
    /// Reads CurrentCN from the given current-user subkey after logging all value names there. A
    /// missing subkey throws inside the try and returns null, and so does a non-string value.
    /// </summary>
    private static string GetCommonName(string blxPath)
    {
        try
        {
            
            Log.Information("Creating user Settings open subkey "+ blxPath);
            var blxKey = Registry.CurrentUser.OpenSubKey(blxPath);
            Log.Information("Creating user Settings subkey values "+ blxPath +" " +  string.Join(", ",blxKey.GetValueNames()));
            var commonName = blxKey.GetValue("CurrentCN") as string;
            Log.Information("Retrieved CN "+commonName);
            return commonName;

        }catch (Exception e) {
            Log.Error("GetCommonName "+ e.Message);

        }
        return null;

    }

    /// <summary>
    /// Builds the proxy section from the legacy user OpenVPNSettings key. Fields are filled only
    /// when ProxyAuthMethod exists and is not exactly "ntlm", and ProxyUser is read only for
    /// "basic". Example: method "basic", ProxyPort "8080", ProxyRetry "1" gives Method "basic",
    /// Port "8080", Retry true. Password and Verbose are never set here.
    /// </summary>
    private static ProxySetting GetProxySetting()
    {
        var proxySetting = new ProxySetting();
        try
        {
            const string software = "Software";
            RegistryKey openVpnKey = Registry.CurrentUser.OpenSubKey($"{software}\\velretro\\OpenVPNSettings");
            if (openVpnKey != null)
            {
                var value = openVpnKey.GetValue("ProxyAuthMethod");
                // An "ntlm" method or a missing value leaves every field at its default, but the
                // legacy key is still deleted below.
                if (value != null && !value.ToString().Equals("ntlm"))
                {
                    // These reads throw if a value is absent. The catch then returns the object
                    // with whatever fields were already set, and the legacy key is not deleted.
                    proxySetting.IP = openVpnKey.GetValue("ProxyIP").ToString();
                    proxySetting.Port = openVpnKey.GetValue("ProxyPort").ToString();
                    // Flags are stored as integer text; any nonzero number becomes true.
                    proxySetting.Retry = Convert.ToBoolean(Convert.ToInt32(openVpnKey.GetValue("ProxyRetry").ToString()));
                    proxySetting.Method = value.ToString();
                    proxySetting.UseProxy = Convert.ToBoolean(Convert.ToInt32(openVpnKey.GetValue("UseProxy").ToString()));
                    if (value.ToString().Equals("basic"))
                    {
                        proxySetting.User = openVpnKey.GetValue("ProxyUser").ToString();
                    }

                    // Values are copied into the new user tree before the legacy key is removed,
                    // so the deletion below does not lose them.
                    MigrateRegistryValues(Registry.CurrentUser, @"Software\velretro\OpenVPNSettings",
                        @"Software\AWCP\OpenVPNSettings", deleteOriginal: true);
                }
                
                // Runs in both branches once the key exists; the parent is opened writable because
                // DeleteSubKey needs it.
                Registry.CurrentUser.OpenSubKey($"{software}\\velretro", true).DeleteSubKey("OpenVPNSettings");
                
            }
            
            
        }catch (Exception e) {
            Log.Error("Migrate proxy settings "+ e.Message);

        }
        return proxySetting;
    }


    /// <summary>
    /// Serializes with default Newtonsoft options, so enums become numbers, and replaces the whole
    /// file at _fullFilePath.
    /// </summary>
    public static void CreateUserFile(UserSetting usersetting)
    {
        Log.Information("Creating user Settings in "+ _fullFilePath+JsonConvert.SerializeObject(usersetting));
        File.WriteAllText(_fullFilePath, JsonConvert.SerializeObject(usersetting));

    }

    /// <summary>
    /// Searches the 64-bit and 32-bit uninstall lists under LocalMachine for a bundle whose
    /// BundleUpgradeCode matches one of two fixed codes. It runs the first match's quiet uninstall
    /// command through cmd.exe and waits for it to finish. It returns after the first uninstall it
    /// launches. Entries without a display name, without an upgrade code, or whose cached bundle
    /// file is gone are passed over.
    /// </summary>
    private static void CleanupOldInstallation()
    {
        // Codes are normalized by stripping braces and upper-casing, so the comparison ignores
        // those differences.
        var desiredUpgradeCode = "{F0E9D7CC-EF0E-4555-9821-6291F3FD8B48}".Trim('{', '}').ToUpper();
        var ubsUpgradeCode = "{560E43DC-A030-445E-BE50-2B43034F1907}".Trim('{', '}').ToUpper();
        string[] keyPaths =
            {@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"};

        foreach (var keyPath in keyPaths)
        {
            Log.Information("opening keyPath " + keyPath);

            // Each base key is disposed at the end of its iteration, and a missing uninstall root
            // is skipped.
            using var baseKey = Registry.LocalMachine.OpenSubKey(keyPath);
            if (baseKey == null)
            {
                continue;
            }
            Log.Information("Found baseKey "+ string.Join(",", baseKey.GetSubKeyNames())  + " in "+ keyPath);
            foreach (var subKeyName in baseKey.GetSubKeyNames())
            {
                // Each entry has its own try, so an unreadable entry is logged and the scan moves
                // on.
                try
                {
                    using var subKey = baseKey.OpenSubKey(subKeyName);
                    
                    if (subKey == null)
                    {
                        continue;
                    }

                    var displayName = subKey.GetValue("DisplayName") as string;
                    if (displayName == null)
                    {
                        continue;
                    }
                    
                    Log.Information("found "+ displayName + " getting BundleUpgradeCode");

                    // The upgrade code is read as a multi-string. Any other kind makes upgradeCode
                    // null, string.Join then throws, and the catch logs that entry.
                    var upgradeCode = subKey.GetValue("BundleUpgradeCode") as string[];

                    // Several codes are joined with spaces, so only an entry holding exactly one
                    // code can equal a normalized target.
                    var bundleUpgradeCode = string.Join(" ", upgradeCode).Trim();
                    Log.Information("found "+ displayName + " upgradeCode " + bundleUpgradeCode);
                    if (string.IsNullOrEmpty(bundleUpgradeCode))
                    {
                        continue;
                    }
                    if (bundleUpgradeCode != String.Empty )
                    {
                        Log.Information("Found bundleUpgradeCode " +bundleUpgradeCode);
                        if (bundleUpgradeCode.Trim('{', '}').ToUpper() == desiredUpgradeCode || bundleUpgradeCode.Trim('{', '}').ToUpper() == ubsUpgradeCode)
                        {
                          
                            var quietUninstallString = subKey.GetValue("QuietUninstallString") as string;
                            var bundleCachePath = subKey.GetValue("BundleCachePath") as string;
                            Log.Information("Found DisplayName " +displayName + " BundleCachePath " + quietUninstallString);

                            Log.Information($"Found bundle: {displayName}");
                            // The cached bundle file must still exist; entries whose cache path is
                            // stale are not uninstalled.
                            if (!string.IsNullOrEmpty(bundleCachePath) && !string.IsNullOrEmpty(quietUninstallString) &&
                                File.Exists(bundleCachePath))
                            {
                                Log.Information($"Running: {quietUninstallString} ");
                                // The uninstall string goes to cmd /c, so the shell parses any
                                // quoted path and switches in it.
                                var process = new Process
                                {
                                    StartInfo = new ProcessStartInfo
                                    {
                                        FileName = "cmd.exe",
                                        Arguments = "/c " + quietUninstallString,
                                        UseShellExecute = false,
                                        CreateNoWindow = true,
                                        Verb = "runas"
                                    }
                                };
                            

                                process.Start();
                                // Waits so the uninstall finishes before the method returns.
                                process.WaitForExit();
                                Log.Information($"Uninstall completed.");
                            
                                return;
                            }
                            
                        }
                    }
                    
                    

                       
                }
                catch (Exception ex)
                {
                    Log.Error($"Error opening subkey {ex.Message}");
                }
            }
        }
        Log.Information("No bundle found with the specified BundleUpgradeCode.");
    }

    /// <summary>
    /// Runs the bundled certificate tool from the Externals folder next to this assembly once per
    /// certificate file. Two files are passed alone and two with TrustedPublisher appended as a
    /// second argument. The processes are started without waiting, so they may still be running
    /// when this method logs completion.
    /// </summary>
    private static void InstallCertificates()
    {
        Log.Information("Installing certificates");
        try
        {
            
            string executableDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var certAddPath = Path.Combine(executableDirectory, "Externals/certadd.exe");
            var certRootA = Path.Combine(executableDirectory, "Externals/DigiCertHighAssuranceEVRootCA.crt");
            var certRootB = Path.Combine(executableDirectory, "Externals/DigiCertAssuredIDRootCA.crt");
            var certRootC = Path.Combine(executableDirectory, "Externals/openvpn234.cer");
            var certRootD = Path.Combine(executableDirectory, "Externals/openvpn236.cer");
            StartProcess(certAddPath, certRootA);
            StartProcess(certAddPath, certRootB);
            StartProcess(certAddPath, $"{certRootC} TrustedPublisher");
            StartProcess(certAddPath, $"{certRootD} TrustedPublisher");
            
            Log.Information("Certificates installed");
        }
        catch (Exception e) {
            Log.Error("Installing certificate "+ e.Message);

        }

    }

    /// <summary>
    /// Starts the tool hidden and without a shell, then returns at once. Start failures, such as a
    /// missing executable, are logged and swallowed, and exit codes are never read.
    /// </summary>
    private static void StartProcess(string processFileName, string arg)
    {
        Process process = new Process();
        process.StartInfo.FileName = processFileName;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.Arguments = arg;
        Log.Information( processFileName + " args: " + process.StartInfo.Arguments);
            try
            {
                process.Start();
            }catch (Exception e) {
                Log.Error("Start Process "+ e.Message);

            }
           
        
        
    }
    /// <summary>
    /// Updates one existing key inside settings.subSection of appsettings_IDA.json in the roaming
    /// ulink folder, first copying the template from the working directory if no file exists there.
    /// A key changes only if it already holds a non-null value; it is never added. Example:
    /// subSection "Client", key "Language", value "en" with settings.Client.Language present sets
    /// it to "en" and rewrites the file indented.
    /// </summary>
    public static void AddOrUpdateAppSettings(string subSection, string key, string value)
    {
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var folder = "ulink";
        string ulinkFolderPath = Path.Combine(appDataPath, folder);
        string appSettingsFileName = "appsettings_IDA.json";
        string appSettingsFilePath = Path.Combine(ulinkFolderPath, appSettingsFileName);
        // The template is copied only when the target is missing, so an existing file keeps its
        // contents.
        CopyAppsettingsFile(ulinkFolderPath, appSettingsFilePath, $"./{appSettingsFileName}");
        if (File.Exists(appSettingsFilePath))
        {
            string json = File.ReadAllText(appSettingsFilePath);
            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                Converters = new List<Newtonsoft.Json.JsonConverter> { new ExpandoObjectConverter(), new StringEnumConverter() }
            };
            dynamic config = null;
          
            dynamic currentValue = null;
            try
            {
                // ExpandoObjectConverter makes nested objects ExpandoObjects too, which
                // GetPropertyValue relies on when treating them as dictionaries.
                config = JsonConvert.DeserializeObject<ExpandoObject>(json,settings);
                currentValue = GetValueFromConfig(subSection, key, config);
            }
            catch (Exception e)
            {
                Log.Error($"{json} \n  {settings} \n {e.Message}");
            }

         

            // A missing section, a missing key or an explicit JSON null all leave config unchanged
            // here.
            if (currentValue != null)
            {
                SetValueInConfig(subSection, key, config, value);
 
            }
            

            // The file is written back even when nothing changed, which reformats it as indented
            // JSON.
            string updatedJson = JsonConvert.SerializeObject(config, Formatting.Indented, settings);
            File.WriteAllText(appSettingsFilePath, updatedJson);

            Log.Information("File updated successfully.");
        }
        else
        {
            Log.Information($"File not found in the 'testBLX' subfolder of AppData.");
        }
    }
    
    /// <summary>
    /// Replaces key inside settings.subSection only if the key already exists. Accessing
    /// config.settings dynamically throws when the root has no settings member.
    /// </summary>
    static void SetValueInConfig(string subSection, string key, dynamic config, dynamic value)
    {
        dynamic settings = config.settings;
  
        dynamic parent = GetPropertyValue(settings, subSection);
        if (parent != null)
        {
            // Expando sections implement IDictionary<string, object>, which lets a key be set by
            // its string name.
            IDictionary<string, object> parentDictionary = parent;
            if (parentDictionary.ContainsKey(key))
            {
                // Set the value directly as a dynamic type
                parentDictionary[key] = value;
            }
              
                
            
        }
    }   

    /// <summary>
    /// Returns settings.subSection.key, or null when the section or key is absent.
    /// </summary>
    static dynamic GetValueFromConfig(string subSection, string key, dynamic config)
    {
        dynamic settings = config.settings;
        dynamic parent = GetPropertyValue(settings, subSection);
        if (parent != null)
        {
            return GetPropertyValue(parent, key);
        }

        return null;
    }
    
    /// <summary>
    /// Looks up a member of an ExpandoObject through its dictionary interface, with case-sensitive
    /// names. A node that is not a dictionary makes the conversion throw.
    /// </summary>
    static dynamic GetPropertyValue(dynamic node, string propertyName)
    {

        IDictionary<string, dynamic> appSettingsDictionary = node;

        if (appSettingsDictionary.ContainsKey(propertyName))
        {
           return appSettingsDictionary[propertyName];
        }
        else
        {
          return null; 
        }
    }

    /// <summary>
    /// Maps each (registry path, value name, value) tuple to an app-settings section by the ending
    /// of its path. Some values are also mirrored into the new registry tree, and then that section
    /// is updated in the JSON file. name is declared outside the loop and never reset, so a path
    /// matching no branch is stored under the previous tuple's section.
    /// </summary>
    private static void StoreIntoAppSettings(List<Tuple<string, string, string>> settings)
    {
        string name = string.Empty;
        foreach (var tuple in settings)
        {
            var path = tuple.Item1;

            if (path.EndsWith("velretro\\OpenVPNSettings", StringComparison.OrdinalIgnoreCase))
            {
                // Within OpenVPNSettings, proxy-related names plus Verbose and Version go to
                // ProxySettings and every other name goes to OpenVPNSettings. For user-hive paths,
                // the proxy values are also written as strings under the path with velretro
                // replaced by AWCP.
                if (tuple.Item2.StartsWith("Proxy") || tuple.Item2.EndsWith("Proxy") || tuple.Item2.Equals("Verbose")
                    || tuple.Item2.Equals("Version"))
                {
                    name = "ProxySettings";
                    // A path without WOW6432Node is treated as a current-user path.
                    if (!tuple.Item1.Contains("WOW6432Node", StringComparison.OrdinalIgnoreCase))
                    {
                        SetAsAWCPRegistry(Registry.CurrentUser, tuple.Item1.Replace("velretro", "AWCP"), tuple.Item2, tuple.Item3);
                    }
                }
                else
                {
                    name = "OpenVPNSettings";
                }
            }
            else if (path.EndsWith("Blx", StringComparison.OrdinalIgnoreCase))
            {
                // "Blx" is compared case-insensitively, so lowercase blx paths land here; the
                // Big-LinX check below is case-sensitive.
                name = "BigLinX";
            }
            else if (path.EndsWith("Big-LinX"))
            {
                name = "BigLinX";
            }
            else if (path.EndsWith("Client"))
            {
                name = "Client";
                // User-hive Client values are written back only for names starting with
                // AutoStartOnStartUp, while machine-hive Client values are written for every name.
                // In both cases the path is used unchanged.
                if (!tuple.Item1.Contains("WOW6432Node", StringComparison.OrdinalIgnoreCase))
                {
                    if (tuple.Item2.StartsWith("AutoStartOnStartUp"))
                    {
                        SetAsAWCPRegistry(Registry.CurrentUser, tuple.Item1, tuple.Item2, tuple.Item3);
                    }
                }
                else
                {
                    SetAsAWCPRegistry(Registry.LocalMachine, tuple.Item1, tuple.Item2, tuple.Item3);
                }
            }
            else if (path.EndsWith("X-RemoteSlave"))
            {
                name = "X-RemoteSlave";
            }
            else if (path.EndsWith("openvpn"))
            {
                name = "OpenVPNSettings";
                // openvpn and scep values are mirrored into LocalMachine with velretro replaced in
                // the path. The destination key must already exist, because SetAsAWCPRegistry
                // opens keys rather than creating them.
                SetAsAWCPRegistry(Registry.LocalMachine, tuple.Item1.Replace("velretro", "AWCP"), tuple.Item2, tuple.Item3);
            }
            else if (path.EndsWith("scep"))
            {
                name = "Scep";
                SetAsAWCPRegistry(Registry.LocalMachine, tuple.Item1.Replace("velretro", "AWCP"), tuple.Item2, tuple.Item3);
            }
            else if (path.EndsWith("adsrtsvc"))
            {
                name = "adsrtsvc";
            }

            if (name != string.Empty)
            {
                // Each tuple causes a full read, modify and write of the JSON file.
                AddOrUpdateAppSettings(name, tuple.Item2, tuple.Item3);
            }
        }
    }


    /// <summary>
    /// Creates the user Client and OpenVPNSettings keys and the machine scep and openvpn keys in
    /// the new tree, so that writes which only open keys have targets. CreateSubKey leaves existing
    /// keys as they are, and the machine part needs write access to LocalMachine.
    /// </summary>
    private static void CreateRegistryKeys()
    {
        Log.Information("Creating Registry Keys");
        
        var software = Registry.CurrentUser.OpenSubKey($"SOFTWARE", true);
        software.CreateSubKey("AWCP");
        // Reopened writable because the key returned by CreateSubKey above is discarded.
        var currentUserAWCPKey = software.OpenSubKey($"AWCP", true);
        currentUserAWCPKey.CreateSubKey("Client");
        currentUserAWCPKey.CreateSubKey("OpenVPNSettings");
        
        
        var wow6432Node = Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node", true);
        wow6432Node.CreateSubKey("AWCP");
        var machineNodeAWCPKey = wow6432Node.OpenSubKey($"AWCP", true);
        machineNodeAWCPKey.CreateSubKey("scep");
        machineNodeAWCPKey.CreateSubKey("openvpn");

        Log.Information("Finished Creating Registry Keys");
    }


    /// <summary>
    /// Writes one value as REG_SZ whatever its original kind. The key is opened, not created, so a
    /// missing key throws.
    /// </summary>
    private static void SetAsAWCPRegistry(RegistryKey registry, string subKeyPath, string valueName, string value)
    {  
        
        using (var key = registry.OpenSubKey(subKeyPath, true))
        {
            key.SetValue(valueName, value, RegistryValueKind.String);
            key.Close();
        }
       
    }

    /// <summary>
    /// Returns a fixed list of twelve subkey paths with no hive attached: six for a user hive and
    /// six under WOW6432Node for the machine hive.
    /// </summary>
    private static List<string> CreateRegistryPaths()
    {
        Log.Information("Creating Registry Paths");
        var subKeyPaths = new List<string>();
        var currentUser = "SOFTWARE";
        var machine = $"{currentUser}\\WOW6432Node";
        subKeyPaths.Add($"{currentUser}\\velretro\\Big-LinX");
        subKeyPaths.Add(currentUser + @"\velretro\blx");
        subKeyPaths.Add($"{currentUser}\\velretro\\OpenVPNSettings");
        subKeyPaths.Add($"{currentUser}\\AWCP\\Client");
        subKeyPaths.Add($"{currentUser}\\AWCP\\OpenVPNSettings");
        subKeyPaths.Add($"{currentUser}\\velretro\\X-RemoteSlave");


        subKeyPaths.Add($"{machine}\\velretro\\blx");
        subKeyPaths.Add($"{machine}\\velretro\\openvpn");
        subKeyPaths.Add($"{machine}\\velretro\\OpenVPNSettings");
        subKeyPaths.Add($"{machine}\\velretro\\OpenVPNSettings\\ServiceSettings");
        subKeyPaths.Add($"{machine}\\velretro\\scep");
        subKeyPaths.Add($"{machine}\\AWCP\\Client");
        Log.Information("Finished Creating Registry Paths");
        return subKeyPaths.ToList();
    }
    /// <summary>
    /// Creates the target folder, then copies the template only if no target file exists yet. A
    /// copy failure, such as a missing template, is logged at information level and otherwise
    /// ignored.
    /// </summary>
    private static void CopyAppsettingsFile(string folderPath, string appSettingsFilePath, string sourceFilePath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        try
        {
            if (File.Exists(appSettingsFilePath))
            {
                return;
            }
            File.Copy(sourceFilePath, appSettingsFilePath, true);

            Log.Information( $"File copied to the '{folderPath}' subfolder in the AppData folder.");

        }
        catch (Exception e)
        {
            Log.Information("Could not Copy appsettings_IDA to AppData dir");
        }
    }
    
    /// <summary>
    /// Reads all values of a subkey into a name-to-value map. It prefers the current-user hive and
    /// uses LocalMachine only when the user key is absent, returning null if neither exists. The
    /// hives are not merged: a path present in both returns only the user values.
    /// </summary>
    private static Dictionary<string, object> SearchRegistryProperties(string keyPath)
    {
        RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(keyPath);
        RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(keyPath);
        RegistryKey key = currentUserKey ?? localMachineKey;

        if (key == null)
            return null;

        Dictionary<string, object> properties = new Dictionary<string, object>();

        foreach (var valueName in key.GetValueNames())
        {
            var value = key.GetValue(valueName);
            properties.Add(valueName, value);
        }

        return properties;
    }

    /// <summary>
    /// GetAuthenticationType casts the stored integer directly, so 0 reads as Smartcard and 1 as
    /// SoftwareCertificate; an unset property defaults to Smartcard rather than Unkown.
    /// </summary>
    public enum AuthenticationType
    {
      Unkown=-1,
      Smartcard,
      SoftwareCertificate
    }
    
    /// <summary>
    /// Root object written to userdata.json. Property names become JSON keys, so renaming a
    /// property changes the file format.
    /// </summary>
    public class UserSetting
    {
        /// <summary>
        /// Initialized so Add needs no null check; MigrateUserSettings adds at most one entry.
        /// </summary>
        public List<UserData> UserDataList { get; set; } =  new List<UserData>();

        public string Language { get; set; }
        public bool IsMinimized { get; set; }

        public bool ShowInTaskbar { get; set; }

        public bool IsWwhLegacy{ get; set; }
        public ProxySetting ProxySetting { get; set; }
    }

    public class UserData
    {
        public string Username { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public string SmartCardPassword { get; set; }

        public string CertificateCommonName { get; set; }

        public bool AuthStatus { get; set; }

        /// <summary>
        /// Serialized with its lowercase name as the JSON key.
        /// </summary>
        public bool isSelected { get; set; }

        public bool DisableRemoteVpn { get; set; }
   
    }

    /// <summary>
    /// Holds proxy values as text read from the registry; GetProxySetting never fills Password or
    /// Verbose.
    /// </summary>
    public class ProxySetting
    {
        public string Method { get; set; }

        public string IP { get; set; }

        public string Port { get; set; }

        public bool Retry { get; set; }

        public bool UseProxy { get; set; }

        public string Password { get; set; }

        public string User { get; set; }

        public string Verbose { get; set; }
    }
    
}
