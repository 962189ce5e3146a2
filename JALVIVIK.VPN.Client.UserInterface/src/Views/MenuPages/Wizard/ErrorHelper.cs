/*
 * Shows the profile wizard's localized error message as a warning dialog with Retry and Cancel
 * buttons, and returns whichever button the user pressed. Each call looks up the header, text and
 * examples through a language helper built for the wizard resource.
 */
using JALVIVIK.VPN.Client.UserInterface.Resources.Languages;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.Wizard;

public class ErrorHelper
{
    private MultiLanguageHelper _LangRsrcWizardHelper;
    private string _ProfileWizardResource = string.Empty;
    private JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper.ResourceCollection ResourceCollection = new();

    public ErrorHelper()
    {
    }

    public System.Windows.Forms.DialogResult BuildErrorBox()
    {
        var header = string.Empty;

        MultiLanguageHelper.BuildLanguageHelperFor(new ProfileWizardViewLanguageRsrc().ToString());

        _ProfileWizardResource = JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper.ResourceCollection.LanguageResources.ProfileWizardResource;
        // The helper field is rebuilt on every call, so the translations follow the resource name
        // current at that moment.
        _LangRsrcWizardHelper = MultiLanguageHelper.BuildLanguageHelperFor(_ProfileWizardResource);

        header = _LangRsrcWizardHelper.GetTranslation("lblErrorHeader");

        var lblErrorText = _LangRsrcWizardHelper.GetTranslation("lblErrorText");
        var lblErrorExamples = _LangRsrcWizardHelper.GetTranslation("lblErrorExamples");
		
        // A blank line separates the error text from the examples.
        var message = lblErrorText + "\n\n" + lblErrorExamples; 
		
        // The chosen button is returned to the caller.
        return System.Windows.Forms.MessageBox.Show(message, header, System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Exclamation);
    }
} // end class ErrorHelper
