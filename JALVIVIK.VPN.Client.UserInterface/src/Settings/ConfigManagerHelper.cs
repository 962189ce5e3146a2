/*
 * Reads and rewrites the application's JSON settings file kept in the testBLX subfolder of the
 * roaming application-data folder. The two update methods parse that roaming file into an
 * ExpandoObject tree, change one value under its Settings object and write the whole tree back
 * indented. They only touch an existing file; a missing one yields a console message and no write.
 * The private helpers treat each level of the tree as a string-keyed dictionary, so lookups are
 * case-sensitive and return null for absent names.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Dynamic;

namespace JALVIVIK.VPN.Client.UserInterface.Settings;

public static class ConfigManagerHelper
{
    public static IConfiguration _Configuration { get; set; }

    /// <summary>
    /// Reads the working folder's file with the roaming copy that the update methods rewrite, where
    /// there is one, over it; a root built earlier does not reflect later writes.
    /// </summary>
    public static IConfigurationRoot GetConfigurationRoot()
    {
        return new ConfigurationBuilder()
          .SetBasePath(Directory.GetCurrentDirectory())
          .AddJsonFile("appsettings_IDA.json")
          .AddJsonFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "testBLX", "appsettings_IDA.json"), optional: true)
          .Build();
    }

    /// <summary>
    /// Changes only the roaming copy; the working folder's file stays as it is.
    /// </summary>
    public static void UpdateLanguageSettings(string value)
    {
        

        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string testFolderPath = Path.Combine(appDataPath, "testBLX");
        string jsonFileName = "appsettings_IDA.json";
        string filePath = Path.Combine(testFolderPath, jsonFileName);

        
        if (File.Exists(filePath))
        {
            
            dynamic jsonObj = JsonConvert.DeserializeObject<ExpandoObject>(File.ReadAllText(filePath));

            
            // Throws at runtime if Settings or Client is missing from the file, and in that case
            // nothing is written.
            jsonObj.Settings.Client.language = value;

            var output = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
            
            // The file is rebuilt entirely from the parsed tree rather than edited in place.
            File.WriteAllText(filePath, output);
            Console.WriteLine("File updated successfully.");
        }
        else
        {
            Console.WriteLine("File not found in the 'test' subfolder of AppData.");
        }
    }

    public static void AddOrUpdateAppSettings(string subSection, string key, string value)
    {
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string testFolderPath = Path.Combine(appDataPath, "testBLX");
        string jsonFileName = "appsettings_IDA.json";
        string filePath = Path.Combine(testFolderPath, jsonFileName);

        if (File.Exists(filePath))
        {
            var json = File.ReadAllText(filePath);
            dynamic dynamicSettings = JsonConvert.DeserializeObject<ExpandoObject>(json, new JsonSerializerSettings
            {
                Converters = { new ExpandoObjectConverter(), new StringEnumConverter() }
            });

            // Pridobite trenutno vrednost iz konfiguracije
            
            var currentValue = GetValueFromConfig(subSection, key, dynamicSettings);

            // A key that is missing or holds null reads back as null here and is added; a key
            // holding another value is replaced.
            if (!Equals(currentValue, value))
            {
                // The check uses object.Equals, so types matter: with "port": 5 in the file the
                // parsed value is a long, so ("Client", "port", "5") counts as different and
                // stores the string "5".
                SetValueInConfig(subSection, key, dynamicSettings, value);
            }

            var jsonOut = JsonConvert.SerializeObject(dynamicSettings, Formatting.Indented, new JsonSerializerSettings
            {
                Converters = { new ExpandoObjectConverter(), new StringEnumConverter() }
            });

            // Written even when nothing changed, including when the subsection was absent and
            // nothing was added.
            File.WriteAllText(filePath, jsonOut);

            Console.WriteLine("File updated successfully.");
        }
        else
        {
            Console.WriteLine("File not found in the 'testBLX' subfolder of AppData.");
        }
    }

    /// <summary>
    /// Adds or overwrites the key only inside an existing Settings.subSection; a missing subsection
    /// is not created, so the call has no effect.
    /// </summary>
    private static void SetValueInConfig(string subSection, string key, dynamic config, dynamic value)
    {
        var propertyValue = GetPropertyValue(config.Settings, subSection);

        if (propertyValue != null)
        {
            IDictionary<string, object> propertyDict = propertyValue;

            propertyDict[key] = value;
        }
    }

    /// <summary>
    /// Returns null for a missing subsection, a missing key and a key holding JSON null alike.
    /// </summary>
    private static object GetValueFromConfig(string subSection, string key, dynamic config)
    {
        var propertyValue = GetPropertyValue(config.Settings, subSection);

        if (propertyValue != null)
        {
            return GetPropertyValue(propertyValue, key);
        }

        return null;
    }

    /// <summary>
    /// The conversion succeeds for a parsed JSON object but throws for a string, number or array,
    /// such as a subSection that names a scalar setting.
    /// </summary>
    private static object GetPropertyValue(dynamic obj, string propertyName)
    {
        IDictionary<string, object> propertyDict = obj;

        if (propertyDict.ContainsKey(propertyName))
        {
            return propertyDict[propertyName];
        }

        return null;
    }
}
