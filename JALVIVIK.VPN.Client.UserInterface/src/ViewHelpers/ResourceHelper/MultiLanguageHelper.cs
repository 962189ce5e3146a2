using System.Resources;

namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;

/// <summary>
/// Looks texts up by key in one of the language resources (ResourceCollection.LanguageResources
/// names them) in the current UI culture.
/// </summary>
public class MultiLanguageHelper
{
    private const string LanguagesNamespace = "JALVIVIK.VPN.Client.UserInterface.Resources.Languages";

    private readonly ResourceManager _resourceManager;

    private MultiLanguageHelper(ResourceManager resourceManager)
    {
        _resourceManager = resourceManager;
    }

    /// <summary>
    /// Takes a short resource name ("ProfileWizardViewLanguageRsrc") or the full type name.
    /// </summary>
    public static MultiLanguageHelper BuildLanguageHelperFor(string resourceName)
    {
        var baseName = resourceName.Contains('.') ? resourceName : LanguagesNamespace + "." + resourceName;
        return new MultiLanguageHelper(new ResourceManager(baseName, typeof(MultiLanguageHelper).Assembly));
    }

    public string GetTranslation(string key)
    {
        return _resourceManager.GetString(key);
    }
}
