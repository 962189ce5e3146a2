namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers.SettingsHelper
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Configuration;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Helps managing the persistence of the View Settings displayed on the <see cref="ViewData.MainViewData"/>.
    /// </summary>
    public class AppSettingsManager
    {
        private readonly string baseAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private readonly string AppDataBlxFolderName = "BigLinX";
        private readonly string? ProjectNameSpace = Assembly.GetEntryAssembly()?.GetName().Name;
        private readonly string ResourucesFolderName = "Resources";
        private readonly string SettingsSubfolderName = "Settings";
        private readonly string SettingsFileName = "applicationSettings.json";
        public object _JsonContent = string.Empty;

        /// <summary>
        /// Always rewrites the AppData copy from the embedded resource; nothing is checked first.
        /// </summary>
        public void CheckIfSettignsExist()
        {
            var appDataSettingsFilePath = $"{baseAppDataPath}\\{AppDataBlxFolderName}\\{SettingsFileName}";
            // We Must overwrite the external settings file due to later changes in complete file content. Every User Local change is alway recieved from Resource into AppData
            CreateOrOverWriteJsonFile();
        }

        // Read a file from a path here
        private object LoadJsonFile(string path)
        {
            using var reader = new StreamReader(path);
            return reader.ReadToEnd();
        }


        /// <summary>
        /// Read data from the Json file here
        /// </summary>
        /// <param name="passedValue"></param>
        /// <returns></returns>
        public string GetJsonValueContent(string passedValue)
        {
            var retVal = string.Empty;
            var appDataSettingsFilePath = $"{baseAppDataPath}\\{AppDataBlxFolderName}\\{SettingsFileName}";

            // The copy is refreshed before every read, so each call returns the embedded value,
            // never an edit made to the AppData file, and costs a resource read plus a file write.
            CheckIfSettignsExist();
            var jsonContent = this.LoadJsonFile(appDataSettingsFilePath);
            // The file must be a JSON array whose first element is an object. An empty array
            // throws, and a missing key returns null.
            var jArrayContent = JArray.Parse((string)jsonContent);
            retVal = (string)((JObject)jArrayContent[0])[passedValue];

            return retVal;
        }

        /// <summary>
        /// Create an applicationSettings.json in the local app data folder
        /// </summary>
        private void CreateOrOverWriteJsonFile()
        {
            // Manifest names join folders with dots, e.g. "<entry assembly
            // name>.Resources.Settings.applicationSettings.json", but the lookup runs in the
            // executing assembly, so its resources must carry that prefix.
            var jsonPathInResource = $"{ProjectNameSpace}.{ResourucesFolderName}.{SettingsSubfolderName}.{SettingsFileName}";
            var AppDataIOFullName = $"{baseAppDataPath}\\{AppDataBlxFolderName}";

            string contents = string.Empty;
            // If no resource has this name, the stream is null and the StreamReader constructor
            // throws.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(jsonPathInResource))
                using (StreamReader reader = new StreamReader(stream))
                {
                    contents = reader.ReadToEnd();
                }

            if (contents != null)
            {
                var appdataFolderPath = $"{baseAppDataPath}\\{AppDataBlxFolderName}";

                if (!this.DirectoryExists(appdataFolderPath))
                {
                    this.CreateDirectory(appdataFolderPath);
                }

                // clean up the string to convert to json object
                var cleanJson = JsonConvert.DeserializeObject(contents); // Clean doubled quote from string

                string settingsFileName = Path.Combine(AppDataIOFullName, SettingsFileName);
                // Update the local applicationSettings.json file
                if (this.FileExists(settingsFileName))
                {
                    File.Delete(settingsFileName);
                }

                // Parsing ran before the delete, so malformed resource JSON throws and leaves the
                // old file in place. The written file is compact, unindented JSON.
                File.WriteAllText(settingsFileName, JsonConvert.SerializeObject(cleanJson));
            }
        }

        private void CreateDirectory(string pathToCreate)
        {
            System.IO.Directory.CreateDirectory(pathToCreate);
        }

        private bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        private bool DirectoryExists(string dirPath)
        {
            TestConfigManager();
            return Directory.Exists(dirPath);
        }

        private void TestConfigManager()
        {
            // HACK: Load ConfigurationManager here to prevent Unhandeled Exceptions in the WWH.dll client!!!
            var test = ConfigurationManager.AppSettings["LanguageCode"];
        }
    }
}
