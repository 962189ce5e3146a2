using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.Settings;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages;
using JALVIVIK.VPN.Client.UserInterface.WWH;
using JALVIVIK.VPN.Client.UserInterface.Wwh;
using JALVIVIK.WWH3.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Polly;
using Serilog;
using Serilog.Settings.Configuration;
using Microsoft.Extensions.Configuration.Json;

namespace JALVIVIK.VPN.Client.UserInterface;

/// <summary>
/// Entry point and composition root: single-instance check, logging, culture and language, the
/// service container, certificate registration, then the main window.
/// </summary>
static class Program
{
    private static IConfigurationRoot? _configuration;
    private static Serilog.ILogger? _logger;

    /// <summary>
    /// Null until ConfigureServices runs; Main dereferences it right after that call, so code run
    /// earlier must not read it.
    /// </summary>
    public static ServiceProvider? ServiceCollectionProvider { get; private set; }

    [STAThread]
    private static void Main()
    {
        var startMinimized = false;
        // Exact, case-sensitive match on any argument; "--Start-Minimized" or
        // "--start-minimized=true" leaves the window normal.
        if (Environment.GetCommandLineArgs().Contains("--start-minimized"))
        {
            startMinimized = true;
        }

        // Ensure the current directory is set to the exe path
        // This ensures relative paths are working in WiX with a CustomAction
        Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(Application.ExecutablePath)!);

        // Logging comes first so the instance check can be logged, and after the directory change
        // because its settings file path is relative.
        ConfigureLogging();
        _logger!.Information("Checking for other instances");

        // Matches by process (or, under Mono, exe) name only, so another exe with the same name also
        // counts; the current process is always in the list, hence "> 1".
        if (GetInstanceProcesses().Length > 1)
        {
            _logger.Information("Found another instance");
            // The second copy exits without touching services or certificates, whether or not a
            // window was found to focus.
            SwitchToCurrentInstance();
            return;
        }

        // Add handler to handle the exception raised by main thread
        Application.ThreadException += Application_ThreadException;

        // Add handler to handle the exception raised by additional threads
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // Sets only the formatting culture for new threads to German; the UI language is chosen
        // separately in ConfigureServices.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("de");

        ConfigureServices();

        Log.Information("Started UI, version " + Application.ProductVersion);

        // Runs without waiting for it to finish and ignores its exit code, so the window may open
        // before certificates are added.
        StartProcess("Externals/addcerts.exe", "");

        ApplicationConfiguration.Initialize();

        try
        {
            var mainWindow = ServiceCollectionProvider!.GetRequiredService<MainWindow>();

            // Runs before Application.Run, while no connection from this instance can exist yet.
            mainWindow.CleanupOpenVpnProcess();

            mainWindow.SetMinimized(startMinimized);

            var wwhClient = ServiceCollectionProvider.GetRequiredService<WwhClientFactory>().Create();

            Application.Run(mainWindow);

            wwhClient.Stop();
        }
        catch (Exception ex)
        {
            Log.Error("Fatal error " + ex.Message + ex.StackTrace);
        }

        // Builds a fallback policy that is never assigned or executed, so it has no effect.
        Policy<IEnumerable<string>>.Handle<System.Net.WebException>().Or<Exception>().FallbackAsync(action =>
        {
            return null;
        });

    }

    /// <summary>
    /// Only logs; WinForms keeps running after this handler returns. e is nullable, so the message
    /// parts may log as empty.
    /// </summary>
    private static void Application_ThreadException(object sender, ThreadExceptionEventArgs? e)
    {
        Log.Error("An error occurred:\n\n" + e?.Exception.Message + "\n\nStack Trace:\n" + e?.Exception.StackTrace);
    }

    /// <summary>
    /// ExceptionObject need not be an Exception, in which case the message and stack trace log as
    /// empty.
    /// </summary>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var ex = e.ExceptionObject as Exception;
        Log.Error("An error occurred:\n\n" + ex?.Message + "\n\nStack Trace:\n" + ex?.StackTrace);
    }

    /// <summary>
    /// Copies only when the target is missing, so an existing user file is never overwritten
    /// despite overwrite being true; failures are logged and swallowed.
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
            Log.Information("File copied to the '" + folderPath + "' subfolder in the AppData folder.");
        }
        catch (Exception)
        {
            Log.Information("Could not Copy appsettings_IDA to AppData dir");
        }
    }

    /// <summary>
    /// Resolves the exe next to the assembly, not the current directory; start failures are logged
    /// and not thrown.
    /// </summary>
    private static void StartProcess(string processFileName, string arg)
    {
        var officialDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
        var filePath = Path.Combine(officialDirectoryPath, processFileName);
        var process = new Process();
        process.StartInfo.FileName = filePath;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.WorkingDirectory = officialDirectoryPath;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardOutput = false;
        process.StartInfo.Arguments = arg;
        Log.Information($"{filePath} args: {process.StartInfo.Arguments}");

        try
        {
            process.Start();
        }
        catch (Exception e)
        {
            Log.Error("Start Process " + e.Message);
        }
    }

    private static void ConfigureServices()
    {
        var appsettingsFilePath = "./appsettings.json";

        // Build configuration
        _configuration = new ConfigurationBuilder()
            .AddJsonFile(appsettingsFilePath, false, true)
            .Build();

        // Get the language from the user settings file and, if it is empty
        // persist the language based on the current culture
        UserDataStore settings = new UserDataStore();
        string language = settings.GetLanguage(); // should be "de" or "en"

        // if the language value is not specified in the settings fle, save the language based on the current culture
        if (string.IsNullOrEmpty(language))
        {
            // Maps the Windows UI language id to a culture name such as "de-DE", which the next
            // step reduces to "de".
            language = new System.Globalization.CultureInfo(GetUserDefaultUILanguage()).Name;
        }

        // ensure we only have language as "de" or "en"
        language = (language == "de" || language.StartsWith("de-")) ? "de" : "en";

        // update and persist the language setting
        settings.UpdateLanguage(language);

        // For all deserializations we want to use the same naming strategy
        JsonConvert.DefaultSettings = () => new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter() },
        };

        ServiceCollectionProvider = AddServices(_configuration).BuildServiceProvider();
    }

    /// <summary>
    /// The services the client is built of, over the given configuration.
    /// </summary>
    internal static ServiceCollection AddServices(IConfiguration configuration)
    {
        var services = new ServiceCollection();

        // dispose: false leaves disposal of the static Serilog logger to the application rather
        // than the container.
        services.AddLogging(builder => { builder.AddSerilog(dispose: false); }); // you build up a serilog configuration and then added it to the extensions logger.

        // Configure services
        services.AddSingleton<IConfiguration>(configuration)
                .AddSingleton<MainWindow>()
                .AddSingleton<ConfigView>()
                .AddSingleton<ConnectView>()
                .AddSingleton<SupportView>()
                .AddSingleton<AppContext>()
                .AddSingleton<ClientErrorHandler>()
                // Don't mess with the changing the UserDataStore singleton its used from the client profile and will not sync up as a scoped data store
                .AddSingleton<UserDataStore>();

        // Setup the Wwh client
        services.AddSingleton<ITokenApi, TokenApi>();
        services.AddSingleton<IWwhApi, WwhApi>();
        services.AddSingleton<WwhClient>();
        services.AddSingleton<WWH3Client>();
        services.AddTransient<TokenRefreshHandler>();
        services.AddSingleton<WwhClientFactory>();

        // Checked once at startup so a missing server fails early instead of on first request.
        var wwhServer = configuration["Settings:WwhServer"] ?? throw new Exception("No wwhServer in config file");
        services.AddHttpClient("wwh", x =>
        {
            x.BaseAddress = new Uri(wwhServer);
        })
        .ConfigurePrimaryHttpMessageHandler(sp =>
        {
            return new CertBasedHttpClientHandler(
                sp.GetRequiredService<UserDataStore>(),
                sp.GetRequiredService<IConfiguration>(),
                sp.GetRequiredService<ILogger<CertBasedHttpClientHandler>>());
        })
        .SetHandlerLifetime(System.Threading.Timeout.InfiniteTimeSpan);
        services.AddHttpClient("wwh-jwt", x =>
        {
            x.BaseAddress = new Uri(wwhServer);
        })
        .AddHttpMessageHandler<TokenRefreshHandler>()
        .ConfigurePrimaryHttpMessageHandler(sp =>
        {
            return new CertBasedHttpClientHandler(
                sp.GetRequiredService<UserDataStore>(),
                sp.GetRequiredService<IConfiguration>(),
                sp.GetRequiredService<ILogger<CertBasedHttpClientHandler>>());
        })
        .SetHandlerLifetime(System.Threading.Timeout.InfiniteTimeSpan);
        // No base address, so callers must use absolute URIs; the handler keeps the default
        // rotation lifetime.
        services.AddHttpClient("default-client", _ => { })
                .ConfigurePrimaryHttpMessageHandler(sp =>
                {
                    return new CertBasedHttpClientHandler(
                        sp.GetRequiredService<UserDataStore>(),
                        sp.GetRequiredService<IConfiguration>(),
                        sp.GetRequiredService<ILogger<CertBasedHttpClientHandler>>());
                });

        // use custom handler for authentication requests to avoid dead locking issue since it retries indefinetly
        services.AddHttpClient("no-auth-client", x =>
        {
            x.BaseAddress = new Uri(wwhServer);
        })
        .ConfigurePrimaryHttpMessageHandler(sp =>
        {
            // The logger type stays CertBasedHttpClientHandler, so this handler's entries appear
            // under that category.
            return new ProxyHttpClientHandler(
                sp.GetRequiredService<UserDataStore>(),
                sp.GetRequiredService<IConfiguration>(),
                sp.GetRequiredService<ILogger<CertBasedHttpClientHandler>>());
        })
        .SetHandlerLifetime(System.Threading.Timeout.InfiniteTimeSpan);

        return services;
    }

    private static void ConfigureLogging()
    {
        var appLoggingSettingsFilePath = "./appsettings_Logging.json";
        var appLoggingSettings = new ConfigurationBuilder().AddJsonFile(appLoggingSettingsFilePath, false).Build();
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(appLoggingSettings).Enrich.FromLogContext().CreateLogger();
        _logger = Log.ForContext(typeof(Program));
        _logger.Information($"Retrieving setting in {appLoggingSettingsFilePath}");
    }

    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern int SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "IsIconic")]
    private static extern int IsIconic(IntPtr hWnd);

    private const int SW_RESTORE = 9;

    /// <summary>
    /// WM_USER (0x0400) plus 1000, i.e. 0x07E8, kept clear of lower WM_USER values.
    /// </summary>
    public const int WM_USER_SHOWICON = 0x0400 + 1000;

    [DllImport("kernel32.dll", EntryPoint = "GetUserDefaultUILanguage")]
    private static extern ushort GetUserDefaultUILanguage();


    private static void SwitchToCurrentInstance()
    {
        var target = GetCurrentInstanceWindowHandle();

        if (target != IntPtr.Zero)
        {
            // Only a minimized window is restored, so a maximized window keeps its size when
            // focused.
            if (IsIconic(target) != 0)
            {
                _logger!.Information("Restoring window");
                ShowWindow(target, SW_RESTORE);
            }

            _logger!.Information("Focusing on window");
            SetForegroundWindow(target);
        }
    }

    /// <summary>
    /// The processes running this client, this one included. Under Mono every other managed
    /// program's process is named after the runtime ("mono-sgen"), so there a mono process counts
    /// when its command line runs this exe.
    /// </summary>
    private static Process[] GetInstanceProcesses()
    {
        var currentProcess = Process.GetCurrentProcess();
        if (Type.GetType("Mono.Runtime") == null)
        {
            return Process.GetProcessesByName(currentProcess.ProcessName);
        }

        var exeName = Path.GetFileName(Application.ExecutablePath);
        return Process.GetProcesses().Where(process =>
        {
            try
            {
                return process.Id == currentProcess.Id || (process.ProcessName.StartsWith("mono") &&
                    File.ReadAllText($"/proc/{process.Id}/cmdline").Split('\0').Any(arg => Path.GetFileName(arg) == exeName));
            }
            catch (Exception)
            {
                return false;
            }
        }).ToArray();
    }

    private static nint GetCurrentInstanceWindowHandle()
    {
        IntPtr target = IntPtr.Zero;
        var currentProcess = Process.GetCurrentProcess();
        foreach (var process in GetInstanceProcesses())
        {
            // Reading MainModule of a process of another user or bitness can throw; such a
            // process is skipped.
            try
            {
                if (process.Id != currentProcess.Id && process.MainModule!.FileName.Equals(currentProcess.MainModule!.FileName, StringComparison.OrdinalIgnoreCase))
                {
                    _logger!.Information($"Found another instance process! {process.MainWindowHandle} {process.MainModule!.FileName}");
                    // If several matches exist, the last one wins; the handle is zero when that
                    // process has no visible main window.
                    target = process.MainWindowHandle;
                }
            }
            catch (Exception)
            {
            }
        }

        return target;
    }
}
