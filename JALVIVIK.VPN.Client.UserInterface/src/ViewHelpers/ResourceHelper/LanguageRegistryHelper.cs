/*
 * Reads and writes a language code as a registry value under the current user's
 * Software\AWCP\Client key. Both methods build the key path from the same readonly fields, so
 * saving and loading address the same value. LoadLanguageCode turns the stored text into a
 * two-letter code; SetLanguageCode writes its argument unchanged.
 */
namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper
{

    /// <summary>
    /// Stores and loads the language setting in the registry.
    /// </summary>
    public class LanguageRegistryHelper
    {
        private readonly string BaseRegHKeyStr = "HKEY_CURRENT_USER";
        private readonly string RegSubStr = "Software";
        private readonly string RegAwcpStr = "AWCP";
        private readonly string RegClientStr = "Client";
        private readonly string LanguageStr = "Language";
        private readonly string LanguageCodeGerman = "de-DE";
        private readonly string LanguageCodeEnglish = "en-EN";

        /// <summary>
        /// Load the Language settings.
        /// </summary>
        /// <returns></returns>
        public string? LoadLanguageCode()
        {
            var fullKeyPath = this.GetRegistryPath();
            var langMarker = this.GetRegistryObject();

            // A missing key makes GetValue return null, and a missing value returns the
            // empty-string default, so both cases end in null.
            if (langMarker != null && langMarker.ToString() != string.Empty)
            {
                if (langMarker.ToString() == this.LanguageCodeGerman)
                {
                    return "de";
                }
                else
                {
                    // Any other non-empty value maps to English; for example, "fr-FR" returns
                    // "en".
                    return "en";
                }
            }

            return null;
        }

        /// <summary>
        /// Set the Language settings.
        /// </summary>
        /// <param name="currentLanguage"></param>
        public void SetLanguageCode(string currentLanguage)
        {
            // The next load returns "de" only if exactly "de-DE" was written here.
            Microsoft.Win32.Registry.SetValue(this.GetRegistryPath(), this.LanguageStr, currentLanguage);
        }

        private string GetRegistryPath()
        {
            return $"{this.BaseRegHKeyStr}\\{this.RegSubStr}\\{this.RegAwcpStr}\\{this.RegClientStr}";
        }

        private object GetRegistryObject()
        {
            return Microsoft.Win32.Registry.GetValue(this.GetRegistryPath(), this.LanguageStr, string.Empty);
        }
    }
}
