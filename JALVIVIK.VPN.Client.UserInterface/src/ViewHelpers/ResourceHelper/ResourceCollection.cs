namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers.ResourceHelper
{
    using System;
    using System.Collections.Concurrent;
    using System.Drawing;
    using System.IO;
    using Serilog;

    /// <summary>
    /// Collection for resources.
    /// </summary>
    public class ResourceCollection
    {
        // Image and icon resources live as separate files below the application
        // directory. Every asset is loaded with the same call:
        //
        //   - paths are resolved against <see cref="AppContext.BaseDirectory"/>;
        //   - each asset is cached after its first use;
        //   - a missing or corrupted asset is logged once and then substituted
        //     with null.
        private static readonly ConcurrentDictionary<string, Bitmap?> _bitmapCache = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Both caches compare paths ignoring case, as Windows does, so "Resources\Icons\BLX.ico"
        /// and "resources\icons\blx.ico" share one entry. A null result is stored like any other,
        /// so a missing or broken file is not retried until the process restarts.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Icon?> _iconCache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The images and icons are.
        /// </summary>
        public static class Images
        {
            /// <summary>
            /// Gets the green progress circle.
            /// </summary>
            public static Bitmap? ProgressCircle_Green => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/ProgressCircle/progresscircle_green.png");

            /// <summary>
            /// Gets the red progress circle.
            /// </summary>
            public static Bitmap? ProgressCircle_Red => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/ProgressCircle/progresscircle_red.png");

            /// <summary>
            /// Gets the grey progress circle.
            /// </summary>
            public static Bitmap? ProgressCircle_Grey => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/ProgressCircle/progresscircle_grey.png");

            /// <summary>
            /// Gets the progress sector error.
            /// </summary>
            public static Bitmap? ProgressCircleLogo_Error => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/ProgressCircle/progresscircle_logo_err.png");

            /// <summary>
            /// Gets the progress sector on.
            /// </summary>
            public static Bitmap? ProgressCircleLogo_On => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/ProgressCircle/progresscircle_logo_on.png");

            /// <summary>
            /// Gets the progress sector off.
            /// </summary>
            public static Bitmap? ProgressCircleLogo_Off => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/ProgressCircle/progresscircle_logo_off.png");

            /// <summary>
            /// Gets the loading progress circle.
            /// </summary>
            public static Bitmap? ProgressCircle_Loading => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/ProgressCircle/progresscircle_green_loading.png");

            /// <summary>
            /// Gets the wwh status connected.
            /// </summary>
            public static Bitmap? WWH_Status_Connected => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/status_connected.png");

            /// <summary>
            /// Gets the wwh status disconnected.
            /// </summary>
            public static Bitmap? WWH_Status_Disconnected => LoadBitmap(@"Resources/Views/MenuPages/MenuDialogs/ConnectView/status.png");

            /// <summary>
            /// Gets the main window header image.
            /// </summary>
            public static Bitmap? Header_WM => LoadBitmap(@"Resources/Views/MainWindow/Header/MainHeaderWM_RemoteAccess.png");

            /// <summary>
            /// Gets the main window header image.
            /// </summary>
            public static Bitmap? Header_BLX => LoadBitmap(@"Resources/Views/MainWindow/Header/MainHeaderArrow.png");

            /// <summary>
            /// Gets the main window header image.
            /// </summary>
            public static Bitmap? Header_BLXE => LoadBitmap(@"Resources/Views/MainWindow/Header/MainHeaderEnergy.png");

            /// <summary>
            /// Gets the main window header image.
            /// </summary>
            public static Bitmap? BLX => LoadBitmap(@"Resources/Views/MainWindow/Header/Header_White_BLX_Border.png");

            /// <summary>
            /// Gets the main window header image.
            /// </summary>
            public static Bitmap? BLXE => LoadBitmap(@"Resources/Views/MainWindow/Header/Header_White_BLX_Border.png");

            /// <summary>
            /// Gets the first profile image.
            /// </summary>
            public static Bitmap? FirstProfile_BLX => LoadBitmap(@"Resources/Views/adsscep.png");

            /// <summary>
            /// Gets the base icon.
            /// </summary>
            public static Icon? Icon_Blx => LoadIcon(@"Resources/Icons/BLX.ico");

            /// <summary>
            /// Gets the ulink icon.
            /// </summary>
            public static Icon? Icon_Ulink => LoadIcon(@"Resources/Icons/ULINK.ico");

            /// <summary>
            /// Gets the ulink wm disconnect icon.
            /// </summary>
            public static Icon? Icon_Ulink_Disconnect => LoadIcon(@"Resources/Icons/wmdisconnect.ico");

            /// <summary>
            /// Gets the ulink wm connect icon.
            /// </summary>
            public static Icon? Icon_Ulink_Connect => LoadIcon(@"Resources/Icons/wmconnect.ico");

            /// <summary>
            /// Gets the connect icon.
            /// </summary>
            public static Icon? Icon_Blx_Connect => LoadIcon(@"Resources/Icons/Connect.ico");

            /// <summary>
            /// Gets the disconnect icon.
            /// </summary>
            public static Icon? Icon_Blx_Disconnect => LoadIcon(@"Resources/Icons/Disconnect.ico");

            /// <summary>
            /// Gets the default icon.
            /// </summary>
            public static Icon? Icon_Default => LoadIcon(@"Resources/Icons/iconDefault.ico");
        }

        /// <summary>
        /// The fonts are.
        /// </summary>
        public static class Fonts
        {
            /// <summary>
            /// The font for the status text.
            /// </summary>
            public static readonly Font FontConnectStatusBold = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
        }

        /// <summary>
        /// The colors are.
        /// </summary>
        public static class Colors
        {
            /// <summary>
            /// Color blue.
            /// </summary>
            public static readonly Color Blue = Color.FromArgb(236, 241, 247);

            /// <summary>
            /// Color green.
            /// </summary>
            public static readonly Color Green = Color.FromArgb(0, 128, 0);

            /// <summary>
            /// Color red.
            /// </summary>
            public static readonly Color Red = Color.FromArgb(132, 0, 0);

            /// <summary>
            /// Color green light.
            /// </summary>
            public static readonly Color LightGreen = Color.FromArgb(214, 255, 214);

            /// <summary>
            /// Color red light.
            /// </summary>
            public static readonly Color LightRed = Color.FromArgb(255, 201, 201);

            /// <summary>
            /// Color black.
            /// </summary>
            public static readonly Color Black = Color.Black;

            /// <summary>
            /// Color.
            /// </summary>
            public static readonly Color WindowFrame = SystemColors.WindowFrame;

            /// <summary>
            /// WM Orange.
            /// </summary>
            public static readonly Color OrangeWM = Color.FromArgb(253, 149, 50);

            /// <summary>
            /// Dark Orange.
            /// </summary>
            public static readonly Color OrangeDarkWM = Color.FromArgb(220, 125, 0);

            /// <summary>
            /// Color ADS BLX Blue.
            /// </summary>
            public static readonly Color AdsBlue = Color.FromArgb(19, 113, 195);

            /// <summary>
            /// Color ADS BLXE Green.
            /// </summary>
            public static readonly Color EnergyGreen = Color.FromArgb(50, 177, 118);

            /// <summary>
            /// Color ADS BLX Sand.
            /// </summary>
            public static readonly Color Sand = Color.FromArgb(238, 226, 216);

            /// <summary>
            /// Color ADS BLX Black.
            /// </summary>
            public static readonly Color Schwarz = Color.FromArgb(0, 0, 0);

            /// <summary>
            /// Color.
            /// </summary>
            public static readonly Color PrimaryForeColor = SystemColors.Window;

            /// <summary>
            /// Color.
            /// </summary>
            public static readonly Color DisabledBackColor = SystemColors.Control;

            /// <summary>
            /// Color.
            /// </summary>
            public static readonly Color DisabledForeColor = SystemColors.ControlDarkDark;
        }

        /// <summary>
        /// Strings are.
        /// </summary>
        public static class Strings
        {
            /// <summary>
            /// Base time format.
            /// </summary>
            public static readonly string BaseTimer = "00:00:00";
        }

        /// <summary>
        /// Selector for language resources.
        /// </summary>
        public static class LanguageResources
        {
            /// <summary>
            /// Generic resource to be used.
            /// </summary>
            public static readonly string GenericResource = "GenericContentsRsrc";

            /// <summary>
            /// Main Window resource to be used.
            /// </summary>
            public static readonly string MainWindowResource = "MainWindowLanguageRsrc";

            /// <summary>
            /// Connect View resource resource to be used.
            /// </summary>
            public static readonly string ConnectViewResource = "ConnectViewLanguageRsrc";

            /// <summary>
            /// Config resource resource to be used.
            /// </summary>
            public static readonly string ConfigViewResource = "ConfigViewLanguageRsrc";

            /// <summary>
            /// Support resource resource to be used.
            /// </summary>
            public static readonly string SupportViewResource = "SupportViewLanguageRsrc";

            /// <summary>
            /// Proxy resource resource to be used.
            /// </summary>
            public static readonly string ProxyServerResource = "ProxyServerViewLanguageRsrc";

            /// <summary>
            /// ProfileWizard resource to be used,
            /// </summary>
            public static readonly string ProfileWizardResource = "ProfileWizardViewLanguageRsrc";

            /// <summary>
            /// SupportWizard resource to be used,
            /// </summary>
            public static readonly string SupportWizardResource = "SupportWizardLanguageRsrc";
        }

        /// <summary>
        /// Using AppContext.BaseDirectory rather than the current directory keeps lookups
        /// independent of where the process was started. Path.Combine returns a rooted second
        /// argument unchanged, so an absolute path skips the application directory.
        /// </summary>
        private static string ResolveResourcePath(string relativePath)
        {
            return Path.Combine(System.AppContext.BaseDirectory, relativePath);
        }

        /// <summary>
        /// Only builds text for error logs. Any failure, such as the file becoming inaccessible
        /// after the existence check, yields "size unknown", so writing the log entry cannot throw.
        /// </summary>
        private static string DescribeSize(string fullPath)
        {
            try
            {
                return $"{new FileInfo(fullPath).Length} bytes";
            }
            catch
            {
                return "size unknown";
            }
        }

        /// <summary>
        /// Every caller gets the same cached Bitmap instance, so disposing or changing it affects
        /// all other users of that property.
        /// </summary>
        private static Bitmap? LoadBitmap(string relativePath)
        {
            // On concurrent first access GetOrAdd may run the loader more than once. Only one
            // result is stored and returned to everyone, but a failure may be logged more than
            // once.
            return _bitmapCache.GetOrAdd(relativePath, LoadBitmapUncached);
        }

        /// <summary>
        /// Never throws. A missing file and an undecodable file both end in null after a log entry.
        /// </summary>
        private static Bitmap? LoadBitmapUncached(string relativePath)
        {
            var fullPath = ResolveResourcePath(relativePath);
            // Checked outside the try so a missing file gets its own message, distinct from one
            // that exists but cannot be decoded. A file removed after this check lands in the
            // catch below.
            if (!File.Exists(fullPath))
            {
                Log.Error("Image resource is missing, continuing without it: " + fullPath);
                return null;
            }

            try
            {
                // The bitmap needs its stream for its whole lifetime, so the
                // stream is left open; the file itself is not kept locked.
                var stream = new MemoryStream(File.ReadAllBytes(fullPath));
                return new Bitmap(stream);
            }
            catch (Exception exception)
            {
                // The byte size helps tell a truncated or empty file, e.g. "0 bytes", apart from
                // one in an unsupported format.
                Log.Error($"Image resource could not be loaded, continuing without it: {fullPath} " +
                          $"({DescribeSize(fullPath)}) - {exception.Message}");
                return null;
            }
        }

        /// <summary>
        /// As with LoadBitmap, one Icon instance per path is shared by all callers.
        /// </summary>
        private static Icon? LoadIcon(string relativePath)
        {
            return _iconCache.GetOrAdd(relativePath, LoadIconUncached);
        }

        /// <summary>
        /// Follows LoadBitmapUncached: null on a missing or undecodable file, with a log entry.
        /// </summary>
        private static Icon? LoadIconUncached(string relativePath)
        {
            var fullPath = ResolveResourcePath(relativePath);
            if (!File.Exists(fullPath))
            {
                Log.Error("Icon resource is missing, continuing without it: " + fullPath);
                return null;
            }

            try
            {
                // Icon copies the stream's data in its constructor, so unlike the Bitmap case the
                // stream can be disposed once the Icon is built.
                using var stream = new MemoryStream(File.ReadAllBytes(fullPath));
                return new Icon(stream);
            }
            catch (Exception exception)
            {
                Log.Error($"Icon resource could not be loaded, continuing without it: {fullPath} " +
                          $"({DescribeSize(fullPath)}) - {exception.Message}");
                return null;
            }
        }
    }
}
