namespace JALVIVIK.VPN.Client.UserInterface;

/// <summary>
/// The application-wide WinForms settings that newer SDKs generate; net48 has no generator.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
