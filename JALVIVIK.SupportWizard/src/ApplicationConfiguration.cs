namespace JALVIVIK.SupportWizard
{
    static class ApplicationConfiguration
    {
        /*
    To customize application configuration such as set high DPI settings or default font,
    see https://aka.ms/applicationconfiguration.
    */
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            // Must run before the first window is created; Windows Forms throws otherwise.
            Application.SetCompatibleTextRenderingDefault(false);
#if NETCOREAPP
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        }
    }
}
