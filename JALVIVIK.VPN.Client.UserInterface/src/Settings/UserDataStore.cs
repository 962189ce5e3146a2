using System.Globalization;
using System.Net;
using JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard;
using Newtonsoft.Json;
using Serilog;

namespace JALVIVIK.VPN.Client.UserInterface.Settings;

/// <summary>
/// The user's settings (language, profiles, proxy, switches) kept in
/// %APPDATA%/Telsarel/userdata.json, the file the migration tool writes. Read once, written on
/// every change.
/// </summary>
public class UserDataStore
{
    private static ILogger log = Log.ForContext<UserDataStore>();

    private readonly object _lock = new();
    private readonly string _filePath;
    private readonly UserSetting _userSetting;

    public event EventHandler OnLanguageUpdated;

    public event EventHandler OnWwhLegacyUpdated;

    public UserDataStore() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telsarel", "userdata.json"))
    {
    }

    public UserDataStore(string filePath)
    {
        _filePath = filePath;
        _userSetting = Load();
    }

    /// <summary>
    /// A missing or unreadable file gives empty settings; the file is left as it is until the next
    /// change is saved.
    /// </summary>
    private UserSetting Load()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                var setting = JsonConvert.DeserializeObject<UserSetting>(File.ReadAllText(_filePath));
                if (setting != null)
                {
                    setting.UserDataList ??= new List<UserData>();
                    return setting;
                }
            }
        }
        catch (Exception e)
        {
            log.Error("Could not read " + _filePath + ": " + e.Message);
        }
        return new UserSetting();
    }

    private void Save()
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(_userSetting, Formatting.Indented));
        }
    }

    public string GetLanguage()
    {
        return _userSetting.Language;
    }

    /// <summary>
    /// Saves the language, makes it the UI culture of this and every new thread, then tells the
    /// views so they reload their texts.
    /// </summary>
    public void UpdateLanguage(string language)
    {
        _userSetting.Language = language;
        Save();
        var culture = CultureInfo.GetCultureInfo(language);
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
        OnLanguageUpdated?.Invoke(this, EventArgs.Empty);
    }

    public List<UserData> GetUserDataList()
    {
        return _userSetting.UserDataList;
    }

    public void AddUserData(UserData userData)
    {
        lock (_lock)
        {
            _userSetting.UserDataList.Add(userData);
        }
        Save();
    }

    /// <summary>
    /// Makes the given profile the selected one, and no other, and saves that choice.
    /// </summary>
    public void SelectUserData(UserData userData)
    {
        lock (_lock)
        {
            foreach (var data in _userSetting.UserDataList)
            {
                data.isSelected = data == userData;
            }
        }
        Save();
    }

    /// <summary>
    /// Never null: with nothing stored, a proxy setting that is off.
    /// </summary>
    public ProxySetting GetProxySetting()
    {
        return _userSetting.ProxySetting ?? new ProxySetting();
    }

    public void UpdateProxySettings(ProxySetting proxySetting)
    {
        _userSetting.ProxySetting = proxySetting;
        Save();
    }

    /// <summary>
    /// The stored proxy when it is switched on, with credentials when a user is set; else null.
    /// </summary>
    public IWebProxy? GetProxy()
    {
        var setting = GetProxySetting();
        if (!setting.UseProxy || string.IsNullOrEmpty(setting.IP))
        {
            return null;
        }
        var proxy = int.TryParse(setting.Port, out var port) ? new WebProxy(setting.IP, port) : new WebProxy(setting.IP);
        if (!string.IsNullOrEmpty(setting.User))
        {
            proxy.Credentials = new NetworkCredential(setting.User, setting.Password);
        }
        return proxy;
    }

    public bool GetShowTaskbarSetting()
    {
        return _userSetting.ShowInTaskbar;
    }

    public void UpdateShowInTaskbar(bool showInTaskbar)
    {
        _userSetting.ShowInTaskbar = showInTaskbar;
        Save();
    }

    public bool GetWwhIsLegacyVersion()
    {
        return _userSetting.IsWwhLegacy;
    }

    public void UpdateWwhLegacy(bool isLegacy)
    {
        _userSetting.IsWwhLegacy = isLegacy;
        Save();
        OnWwhLegacyUpdated?.Invoke(this, EventArgs.Empty);
    }

    public bool GetDisableRemoteVpn()
    {
        return _userSetting.DisableRemoteVpn;
    }

    public void UpdateDisableRemoteVpn(bool disableRemoteVpn)
    {
        _userSetting.DisableRemoteVpn = disableRemoteVpn;
        Save();
    }
}
