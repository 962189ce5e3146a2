using System;
using System.Collections.Generic;
using System.IO;
using System.Dynamic;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography;


namespace JALVIVIK.VPN.Client.UserInterface.Settings
{
    public static class ConfigManager
    {
        public static IConfiguration _Configuration { get; set; }

        public static IConfigurationRoot GetConfigurationRoot()
        {
            // Reads the copy next to the working directory with the roaming AppData copy the
            // update methods edit, where there is one, over it.
            return new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings_ZENTARIX.json")
                .AddJsonFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "testBLX", "appsettings_ZENTARIX.json"), optional: true)
                .Build();



        }

        /// <summary>
        /// Writes settings.client.proxy, leaving the language as it is.
        /// </summary>
        public static void UpdateProxySettings(string value)
        {
        // Get the ApplicationData folder path
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string testSubFolder = "testBLX";
        string testFolderPath = Path.Combine(appDataPath, testSubFolder);
        string jsonFile = "appsettings_ZENTARIX.json";
        string jsonFilePath = Path.Combine(testFolderPath, jsonFile);

        // When the file is missing nothing is created; the caller only gets a console message.
        if (File.Exists(jsonFilePath))
            {
                // Lade die JSON-Datei
                var json = File.ReadAllText(jsonFilePath);
                // Deserialising into ExpandoObject keeps unknown properties, so the whole file
                // survives the round trip and only the assigned value changes.
                dynamic config = JsonConvert.DeserializeObject<ExpandoObject>(json);

                // Ändere den Wert von "proxy"
                config.settings.client.proxy = value;

                // Serialisiere die aktualisierte Konfiguration zurück in JSON
                string updatedJson = JsonConvert.SerializeObject(config, Formatting.Indented);

                // Schreibe die aktualisierte JSON-Datei
                File.WriteAllText(jsonFilePath, updatedJson);

                Console.WriteLine("File updated successfully.");
            }
            else
            {
                Console.WriteLine("File not found in the 'test' subfolder of AppData.");
            }
        }
        public static void UpdateLanguageSettings(string value)
        {

        // Get the ApplicationData folder path
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string testSubFolder = "testBLX";
        string testFolderPath = Path.Combine(appDataPath, testSubFolder);
        string jsonFile = "appsettings_ZENTARIX.json";
        string jsonFilePath = Path.Combine(testFolderPath, jsonFile);


            if (File.Exists(jsonFilePath))
            {
                // Lade die JSON-Datei
                var json = File.ReadAllText(jsonFilePath);
                dynamic config = JsonConvert.DeserializeObject<ExpandoObject>(json);

                // Ändere den Wert von "language"
                config.settings.client.language = value;

                // Serialisiere die aktualisierte Konfiguration zurück in JSON
                string updatedJson = JsonConvert.SerializeObject(config, Formatting.Indented);

                // Schreibe die aktualisierte JSON-Datei
                File.WriteAllText(jsonFilePath, updatedJson);

                Console.WriteLine("File updated successfully.");
            }
            else
            {
                Console.WriteLine("File not found in the 'test' subfolder of AppData.");
            }
        }

        /// <summary>
        /// Updates a key under settings.&lt;subSection&gt;, or adds it there when it is missing.
        /// </summary>
        public static void AddOrUpdateAppSettings(string subSection, string key, string value)
        {

        // Get the ApplicationData folder path
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string testSubFolder = "testBLX";
        string testFolderPath = Path.Combine(appDataPath, testSubFolder);
        string jsonFile = "appsettings_ZENTARIX.json";
        string jsonFilePath = Path.Combine(testFolderPath, jsonFile);

            if (File.Exists(jsonFilePath))
            {
                var json = File.ReadAllText(jsonFilePath);
                var jsonSettings = new JsonSerializerSettings();
                jsonSettings.Converters.Add(new ExpandoObjectConverter());
                jsonSettings.Converters.Add(new StringEnumConverter());

                dynamic config = JsonConvert.DeserializeObject<ExpandoObject>(json, jsonSettings);

                // A null here means the subsection or key is absent or the stored value is JSON
                // null; a missing key is added, while a missing subsection leaves the file
                // unchanged apart from formatting.
                var propertyValue = GetValueFromConfig(subSection, key, config);

                // Ändern des Wertes
                if (!Equals(propertyValue, value))
                    SetValueInConfig(subSection, key, config, value);

                // Wieder in JSON umwandeln
                string output = JsonConvert.SerializeObject(config, Formatting.Indented, jsonSettings);

                // WriteAllText replaces the whole file; an exception while reading or serialising
                // leaves the old file untouched.
                File.WriteAllText(jsonFilePath, output);

                Console.WriteLine("File updated successfully.");
            }
            else
            {

                Console.WriteLine("File not found in the 'testBLX' subfolder of AppData.");
            }
        }

        private static void SetValueInConfig(string subSection, string key, dynamic config, object value)
        {
            // Throws a binder exception if the root object has no "settings" property, before any
            // subsection lookup.
            var settings = config.settings;
            // Dynamischer Zugriff auf die Unterebene von "settings"
            dynamic obj = GetPropertyValue(settings, subSection);
            if (obj != null)
            {

                // The cast works because ExpandoObject implements IDictionary<string, object>, so
                // an existing key is overwritten in place and an unknown key is added.
                var dictionary = (IDictionary<string, dynamic>)obj;
                dictionary[key] = value;
            }
        }


        // Hilfsmethode um durch die Konfiguration zu navigieren
        private static dynamic GetValueFromConfig(string subSection, string key, dynamic config)
        {
            var settings = config.settings;

            // Dynamischer Zugriff auf die Unterebene von "settings"
            dynamic obj = GetPropertyValue(settings, subSection);

            if (obj != null)
            {
                // Zugriff auf die Property "key"
                return GetPropertyValue(obj, key);
            }

            // Callers treat null as "nothing to change", so a missing subsection never raises.
            return null;
        }
        private static dynamic GetPropertyValue(dynamic obj, string propertyName)
        {
            // Throws InvalidCastException if the value is not a JSON object, for example when the
            // subsection holds a string or array.
            var dictionary = (IDictionary<string, dynamic>)obj;
            if (dictionary.ContainsKey(propertyName))
            {
                return dictionary[propertyName];
            }
            return null;
        }


    }






}
