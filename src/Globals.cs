/*
 * Keeps the program's shared state in one static class. The settings, connection settings and run
 * state are read lazily from XML files into static fields and written back through Save, which
 * writes a temporary file and then moves it over the target. Reads of these cached fields take
 * _lock, and the private Status getter relies on its callers already holding that lock. The class
 * also holds the folder paths (cache folders are created when read), Windows version tests, the
 * checks OkayToSwitchBackground makes before a switch, and handlers for display and session
 * events. It also holds requests that queue work on the tray's hidden window on that window's own
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The program's state, folders and rules. Settings, connection settings and the run state
    /// (BackgroundSwitcherStatus) are read from their files on first use and written back whenever
    /// they are set. The timer runs on a pool thread, so every read and write of them takes _lock.
    /// </summary>
    public static class Globals
    {
        #region Fields

        /// <summary>
        /// This name is used under both the local and the roaming application-data folders.
        /// </summary>
        private const string _folder_name = "BackgroundSwitcher";
        /// <summary>
        /// Root element of both the settings file and the status file; the external connection file
        /// uses its own root.
        /// </summary>
        private const string _root_name = "backgroundswitchersettings";
        private const string _connection_root_name = "backgroundswitcherconnectionsettings";
        /// <summary>
        /// Per-user Run key; RunALLARIAOnStartup keeps a single value here named
        /// URLsAndKeys.AutoRunTitle.
        /// </summary>
        private const string _run_key = @"Software\Microsoft\Windows\CurrentVersion\Run";

        private static readonly object _lock = new object();
        /// <summary>
        /// Set once in the static constructor and compared by IsMainThread.
        /// </summary>
        private static readonly int _main_thread_id;
        private static BackgroundSwitcherSettings _settings;
        /// <summary>
        /// Used only while use_external_web_connection_file is set; the first read in that mode
        /// loads it.
        /// </summary>
        private static BackgroundSwitcherConnectionSettings _connection_settings;
        private static BackgroundSwitcherStatus _status;
        /// <summary>
        /// Set by the Settings getter only in the run where it had to create the settings file.
        /// </summary>
        private static bool _first_time_ever;
        /// <summary>
        /// Null until a random-mode read of DisplayMode or a call to RefreshDisplayMode. After that
        /// it keeps its choice until RefreshDisplayMode runs again.
        /// </summary>
        private static Position? _random_display_mode;
        /// <summary>
        /// Written by SessionSwitchHandler and read by OkayToSwitchBackground without _lock.
        /// Marking it volatile makes the switch check see the latest value.
        /// </summary>
        private static volatile bool _session_locked;

        #endregion

        static Globals()
        {
            // Globals is first touched by Program.Main, on the thread that runs the message loop.
            _main_thread_id = Thread.CurrentThread.ManagedThreadId;
            CurrentPostProcessEffect = PostProcessEffect.None;
        }

        #region Settings and status

        public static BackgroundSwitcherSettings Settings
        {
            get
            {
                lock (_lock)
                {
                    if (_settings == null)
                    {
                        // No settings file means a first run. Defaults are written at once so the
                        // next start loads them, and a fresh status file is written as well unless
                        // one already exists.
                        if (File.Exists(SettingsFile))
                        {
                            // An unreadable file makes Load throw SwitcherException, which passes
                            // through here. _settings then stays null, so the next read tries the
                            // file again.
                            _settings = Load<BackgroundSwitcherSettings>(SettingsFile);
                        }
                        else
                        {
                            _first_time_ever = true;
                            BackgroundSwitcherSettings defaults = new BackgroundSwitcherSettings();
                            Save(defaults, SettingsFile, _root_name);
                            _settings = defaults;
                            if (!File.Exists(StatusFile))
                            {
                                Save(Status, StatusFile, _root_name);
                            }
                        }
                    }
                    return _settings;
                }
            }
            set
            {
                lock (_lock)
                {
                    // The file is saved before the field is replaced, so if writing throws, the
                    // previous settings stay in force in memory.
                    Save(value, SettingsFile, _root_name);
                    _settings = value;
                }
            }
        }

        /// <summary>
        /// Kept inside the settings (web_connection), or in ConnectionSettingsFile when
        /// use_external_web_connection_file is set.
        /// </summary>
        public static BackgroundSwitcherConnectionSettings ConnectionSettings
        {
            get
            {
                lock (_lock)
                {
                    // Reading Settings here while holding _lock is allowed, because the lock is
                    // re-entrant on the same thread.
                    if (!Settings.use_external_web_connection_file)
                    {
                        // A missing web_connection is created and stored in the in-memory
                        // settings. It reaches disk only when the settings are next saved.
                        return Settings.web_connection ?? (Settings.web_connection = new BackgroundSwitcherConnectionSettings());
                    }
                    if (_connection_settings == null)
                    {
                        // A missing file yields default connection settings. An unreadable file
                        // throws SwitcherException and leaves the field null, so the next read
                        // tries again.
                        _connection_settings = Load<BackgroundSwitcherConnectionSettings>(ConnectionSettingsFile);
                    }
                    return _connection_settings;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (Settings.use_external_web_connection_file)
                    {
                        Save(value, ConnectionSettingsFile, _connection_root_name);
                        _connection_settings = value;
                    }
                    else
                    {
                        // The connection settings live inside the settings in this mode, so the
                        // whole settings file is rewritten.
                        Settings.web_connection = value;
                        Save(Settings, SettingsFile, _root_name);
                    }
                }
            }
        }

        /// <summary>
        /// True for the whole run in which the settings file had to be created.
        /// </summary>
        public static bool FirstTimeItsEverBeenRun
        {
            get
            {
                lock (_lock)
                {
                    // Read only for its side effect: the first read of Settings is what can set
                    // _first_time_ever.
                    BackgroundSwitcherSettings loaded = Settings;
                    return _first_time_ever;
                }
            }
        }

        /// <summary>
        /// Takes no lock itself. Its callers in this class (GetStatus, SetStatus and the first-run
        /// branch of Settings) all hold _lock when they reach it.
        /// </summary>
        private static BackgroundSwitcherStatus Status
        {
            get
            {
                if (_status == null)
                {
                    // the run state is the program's own: an unreadable file starts afresh
                    try
                    {
                        // A missing file returns fresh defaults from Load without throwing; only
                        // an unreadable file reaches the catch.
                        _status = Load<BackgroundSwitcherStatus>(StatusFile);
                    }
                    catch (SwitcherException)
                    {
                        _status = new BackgroundSwitcherStatus();
                    }
                }
                return _status;
            }
        }

        /// <summary>
        /// Creates T with its defaults, then lets it read itself from the document's root element.
        /// Any failure while loading or parsing is rethrown as SwitcherException, with the file
        /// path in front of the original message and the original as inner exception.
        /// </summary>
        private static T Load<T>(string file) where T : XmlBase, new()
        {
            T value = new T();
            if (File.Exists(file))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    value.LoadFromXml(doc.DocumentElement);
                }
                catch (Exception e)
                {
                    throw new SwitcherException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}: {1}", file, e.Message), e);
                }
            }
            return value;
        }

        private static void Save(XmlBase value, string file, string root_name)
        {
            BackgroundSwitcherSettings settings = value as BackgroundSwitcherSettings;
            if (settings != null)
            {
                // Any settings object passed in is stamped with the current schema version before
                // writing, so the saved file records the layout it was written with.
                settings.schema = BackgroundSwitcherSettings.CurrentSchemaVersion;
            }

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement(root_name));
            // The value writes its own fields under the root element created just above.
            value.SaveToXml(doc, doc.DocumentElement);

            // written beside the file first, so a failed save leaves the old file whole
            string temp = file + ".tmp";
            doc.Save(temp);
            Utilities.MoveFile(temp, file);
        }

        /// <summary>
        /// Reads or changes one value of the run state; a change is saved at once.
        /// </summary>
        private static T GetStatus<T>(Func<BackgroundSwitcherStatus, T> get)
        {
            lock (_lock)
            {
                // Returns whatever the lambda reads. For the picture arrays that is the array held
                // in the run state itself, not a copy.
                return get(Status);
            }
        }

        private static void SetStatus(Action<BackgroundSwitcherStatus> set)
        {
            lock (_lock)
            {
                set(Status);
                // Every change rewrites the whole status file, even when the new value equals the
                // old one.
                Save(Status, StatusFile, _root_name);
            }
        }

        public static bool Paused
        {
            get { return GetStatus(s => s.paused); }
            set { SetStatus(s => s.paused = value); }
        }

        public static DateTime LastSwitch
        {
            get { return GetStatus(s => s.last_switch); }
            set { SetStatus(s => s.last_switch = value); }
        }

        public static DateTime LastCheckedForUpdate
        {
            get { return GetStatus(s => s.last_checked_for_update); }
            set { SetStatus(s => s.last_checked_for_update = value); }
        }

        public static bool NewVersionAvailable
        {
            get { return GetStatus(s => s.new_version_available); }
            set { SetStatus(s => s.new_version_available = value); }
        }

        public static DateTime CalendarLastDrawn
        {
            get { return GetStatus(s => s.calendar_last_drawn); }
            set { SetStatus(s => s.calendar_last_drawn = value); }
        }

        public static BackgroundSwitcherSettingsPicture[] CurrentPictures
        {
            get { return GetStatus(s => s.current_pictures); }
            // Null is stored as an empty array, so a null passed to this setter never reaches the
            // run state.
            set { SetStatus(s => s.current_pictures = value ?? new BackgroundSwitcherSettingsPicture[0]); }
        }

        public static BackgroundSwitcherSettingsPicture[] PreviousPictures
        {
            get { return GetStatus(s => s.previous_pictures); }
            set { SetStatus(s => s.previous_pictures = value ?? new BackgroundSwitcherSettingsPicture[0]); }
        }

        public static Size BackgroundSelectorDialogSize
        {
            // The run state keeps width and height as two separate numbers; they are rebuilt into
            // a Size on each read.
            get { return GetStatus(s => new Size(s.BackgroundSelectorDialog_W, s.BackgroundSelectorDialog_H)); }
            set { SetStatus(s => { s.BackgroundSelectorDialog_W = value.Width; s.BackgroundSelectorDialog_H = value.Height; }); }
        }

        public static Size ThumbnailSelectorDialogSize
        {
            get { return GetStatus(s => new Size(s.ThumbnailSelectorDialog_W, s.ThumbnailSelectorDialog_H)); }
            set { SetStatus(s => { s.ThumbnailSelectorDialog_W = value.Width; s.ThumbnailSelectorDialog_H = value.Height; }); }
        }

        public static Size PictureBrowserDialogSize
        {
            get { return GetStatus(s => new Size(s.PictureBrowserDialog_W, s.PictureBrowserDialog_H)); }
            set { SetStatus(s => { s.PictureBrowserDialog_W = value.Width; s.PictureBrowserDialog_H = value.Height; }); }
        }

        public static Size SettingsDialogSize
        {
            get { return GetStatus(s => s.SettingsDialogSize); }
            set { SetStatus(s => s.SettingsDialogSize = value); }
        }

        #endregion

        #region Run state kept in memory

        public static bool Crashed { get; set; }
        public static bool BackgroundRedrawRequired { get; set; }
        public static bool ViewingCurrent { get; set; }
        public static bool ViewingPrevious { get; set; }
        public static bool SettingsShowing { get; set; }
        public static PostProcessEffect CurrentPostProcessEffect { get; set; }

        public static DateTime DefaultDate
        {
            // A fixed sentinel date, built anew on each read.
            get { return new DateTime(2000, 1, 1); }
        }

        public static bool BetaVersion
        {
            // True when the product version string contains "beta" in any letter case.
            get { return Application.ProductVersion.IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0; }
        }

        public static int UpdateCheckIntervalDays
        {
            // Beta builds check for updates every day, release builds every seven days.
            get { return BetaVersion ? 1 : 7; }
        }

        /// <summary>
        /// Two-letter code of the language the program shows, e.g. "de".
        /// </summary>
        public static string UILanguage
        {
            get
            {
                string language = Settings.language_override;
                if (string.IsNullOrEmpty(language))
                {
                    return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                }
                // An override such as pt-BR is cut at the first hyphen and lowercased, giving pt.
                return language.Split('-')[0].ToLowerInvariant();
            }
        }

        #endregion

        #region Display mode

        /// <summary>
        /// The display mode of the next switch: the setting, or in random mode the one that
        /// RefreshDisplayMode chose.
        /// </summary>
        public static Position DisplayMode
        {
            get
            {
                // Read before taking _lock, so a non-random display mode returns without the
                // random-choice logic.
                Position mode = Settings.display_mode;
                if (mode != Position.random)
                {
                    return mode;
                }
                lock (_lock)
                {
                    if (_random_display_mode == null)
                    {
                        // The first random-mode read makes a choice. Later reads return that same
                        // mode until RefreshDisplayMode is called again.
                        RefreshDisplayMode();
                    }
                    return _random_display_mode.Value;
                }
            }
        }

        /// <summary>
        /// Builds the candidate list from the exclude flags in a fixed order, then picks one of
        /// them at random. For example, with every flag set except those for collage and
        /// polaroidpile, the list holds collage and polaroidpile and one of the two is chosen.
        /// </summary>
        public static void RefreshDisplayMode()
        {
            BackgroundSwitcherSettings settings = Settings;
            List<Position> modes = new List<Position>();
            if (!settings.exclude_scale_from_random_display_mode) modes.Add(Position.scale);
            if (!settings.exclude_overscale_from_random_display_mode) modes.Add(Position.overscale);
            if (!settings.exclude_fourpicmontage_from_random_display_mode) modes.Add(Position.fourpicmontage);
            if (!settings.exclude_collage_from_random_display_mode) modes.Add(Position.collage);
            if (!settings.exclude_polaroidpile_from_random_display_mode) modes.Add(Position.polaroidpile);
            if (!settings.exclude_postcardpile_from_random_display_mode) modes.Add(Position.postcardpile);
            if (!settings.exclude_thumbnail_mosaic_from_random_display_mode) modes.Add(Position.thumbnailmosaic);

            lock (_lock)
            {
                // with everything excluded the default mode is used
                _random_display_mode = modes.Count == 0 ? Position.overscale : modes[Utilities.RandomNumber(0, modes.Count)];
            }
        }

        #endregion

        #region Folders and files

        /// <summary>
        /// Local folder for the caches and working files.
        /// </summary>
        public static string ApplicationPath
        {
            // Creates the folder if needed on every read, so callers can write into the returned
            // path straight away.
            get { return Utilities.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _folder_name)); }
        }

        /// <summary>
        /// Roaming folder for the settings, the status, the connection settings and the active
        /// background.
        /// </summary>
        public static string RoamingAppPath
        {
            get { return Utilities.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _folder_name)); }
        }

        private static string Local(string name)
        {
            return Path.Combine(ApplicationPath, name);
        }

        private static string Folder(string name)
        {
            // Cache folders are created on each read; Local alone only builds a path and creates
            // nothing.
            return Utilities.CreateDirectory(Local(name));
        }

        public static string SettingsFile => Path.Combine(RoamingAppPath, URLsAndKeys.SettingsXML);
        public static string ConnectionSettingsFile => Path.Combine(RoamingAppPath, URLsAndKeys.ConnectionFileXML);
        public static string StatusFile => Path.Combine(RoamingAppPath, "Status.xml");

        /// <summary>
        /// JPEG from Vista on (and off Windows); older Windows takes only bitmaps as wallpaper.
        /// </summary>
        public static ImageFormat ActiveBackgroundFormat
        {
            // Bitmap is used only on Windows NT below 6.0; every other platform and version gets
            // JPEG.
            get { return IsWindows && !WinVistaOrAbove ? ImageFormat.Bmp : ImageFormat.Jpeg; }
        }

        public static string ActiveBackground
        {
            // The file name's extension follows ActiveBackgroundFormat, so the path itself differs
            // between old and newer Windows.
            get { return Path.Combine(RoamingAppPath, ActiveBackgroundFormat == ImageFormat.Jpeg ? "ActiveBackground.jpg" : "ActiveBackground.bmp"); }
        }

        public static string TempJpeg => Local("TempJpeg.jpg");
        public static string TempJpeg2 => Local("TempJpeg2.jpg");
        public static string TempBitmap => Local("TempBitmap.bmp");
        public static string TempPictureToEmail => Local("Picture.jpg");
        public static string PopupLogFile => Local("PopupLog.txt");
        public static string FolderShuffledPicsFile => Local("FolderShuffledPics.xml");
        public static string GoogleMediaItemsCacheFile => Local("GoogleMediaItems.xml");
        public static string VladUserTokenMapFile => Local("VladUserTokens.xml");
        public static string DropboxAuthFile => Local("DropboxAuth.xml");
        public static string UnsplashAuthFile => Local("UnsplashAuth.xml");
        public static string OneDriveAuthFile => Local("OneDriveAuth.xml");
        public static string GoogleAuthFile => Local("GoogleAuth.xml");

        public static string FullSizeCacheFolder => Folder("FullSizeCache");
        public static string QuarterScreenCacheFolder => Folder("QuarterScreenCache");
        public static string ThumbnailCacheFolder => Folder("ThumbnailCache");
        public static string CurrentThumbnailCacheFolder => Folder("CurrentThumbnailCache");
        public static string PreviousThumbnailCacheFolder => Folder("PreviousThumbnailCache");
        public static string TempThumbnailCacheFolder => Folder("TempThumbnailCache");
        public static string Temp2ThumbnailCacheFolder => Folder("Temp2ThumbnailCache");
        public static string FolderListCacheFolder => Folder("FolderListCache");
        public static string FlickrCacheFolder => Folder("FlickrCache");
        public static string FlickrExInfoCacheFolder => Folder("FlickrExInfoCache");
        public static string SmugMugCacheFolder => Folder("SmugMugCache");
        public static string RSSCacheFolder => Folder("RSSCache");
        public static string LastFmCacheFolder => Folder("LastFmCache");
        public static string PixabayCacheFolder => Folder("PixabayCache");
        public static string PexelsCacheFolder => Folder("PexelsCache");
        public static string PexelsCollectionCacheFolder => Folder("PexelsCollectionCache");
        public static string DropboxCacheFolder => Folder("DropboxCache");
        public static string UnsplashCacheFolder => Folder("UnsplashCache");
        public static string OneDriveCacheFolder => Folder("OneDriveCache");
        public static string GoogleCacheFolder => Folder("GoogleCache");
        public static string WallhavenCacheFolder => Folder("WallhavenCache");
        public static string VladstudioCacheFolder => Folder("VladstudioCache");
        public static string FacebookCacheFolder => Folder("FacebookCache");
        public static string FacebookQuarterScreenCacheFolder => Folder("FacebookQuarterScreenCache");
        public static string FacebookThumbnailCacheFolder => Folder("FacebookThumbnailCache");
        public static string FiveHundredPxCacheFolder => Folder("FiveHundredPxCache");
        public static string FiveHundredPxQuarterScreenCacheFolder => Folder("FiveHundredPxQuarterScreenCache");
        public static string FiveHundredPxThumbnailCacheFolder => Folder("FiveHundredPxThumbnailCache");
        public static string InstagramCacheFolder => Folder("InstagramCache");
        public static string PhanfareCacheFolder => Folder("PhanfareCache");
        public static string PicasaCacheFolder => Folder("PicasaCache");
        public static string PicasaQuarterScreenCacheFolder => Folder("PicasaQuarterScreenCache");
        public static string PicasaThumbnailCacheFolder => Folder("PicasaThumbnailCache");

        #endregion

        #region Operating system

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Environment.OSVersion reports 6.2 on Windows 8.1 and 10 to programs without a manifest,
        /// so the registry's own numbers are used where Windows has them.
        /// </summary>
        private static Version WindowsVersion
        {
            get
            {
                // Starts from the OSVersion number and keeps it if the key is missing, the values
                // are absent or not 32-bit integers, or reading the registry raises a security
                // error.
                Version version = Environment.OSVersion.Version;
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        object major = key == null ? null : key.GetValue("CurrentMajorVersionNumber");
                        object minor = key == null ? null : key.GetValue("CurrentMinorVersionNumber");
                        // Registry DWORD values come back as int; any other type fails this test
                        // and keeps the OSVersion number.
                        if (major is int && minor is int)
                        {
                            version = new Version((int)major, (int)minor);
                        }
                    }
                }
                catch (System.Security.SecurityException)
                {
                }
                return version;
            }
        }

        private static bool IsWindowsAtLeast(int major, int minor)
        {
            // Off the Win32NT platform every test built on this is false. Version compares major
            // numbers first, then minor. For example, a version of 10.0 makes WinVistaOrAbove,
            // Windows7OrAbove, Windows8OrAbove and Windows10OrAbove true and WinVista false.
            return IsWindows && WindowsVersion >= new Version(major, minor);
        }

        public static bool WinNTOrBelow
        {
            get
            {
                PlatformID platform = Environment.OSVersion.Platform;
                // True for the Windows 9x and Win32s platforms, and for an NT platform reporting
                // below 5.0.
                return platform == PlatformID.Win32Windows || platform == PlatformID.Win32S || (IsWindows && !IsWindowsAtLeast(5, 0));
            }
        }

        public static bool WinVista => IsWindowsAtLeast(6, 0) && !IsWindowsAtLeast(6, 1);
        public static bool WinVistaOrAbove => IsWindowsAtLeast(6, 0);
        public static bool Windows7OrAbove => IsWindowsAtLeast(6, 1);
        public static bool Windows8OrAbove => IsWindowsAtLeast(6, 2);
        public static bool Windows10OrAbove => IsWindowsAtLeast(10, 0);

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled(out bool enabled);

        /// <summary>
        /// Desktop composition is always on from Windows 8.
        /// </summary>
        public static bool AeroActive
        {
            get
            {
                if (Windows8OrAbove)
                {
                    return true;
                }
                bool enabled = false;
                // WinVistaOrAbove is tested first, so older Windows never calls into dwmapi.dll.
                // The call's return is zero on success, and only then is the out value used.
                return WinVistaOrAbove && DwmIsCompositionEnabled(out enabled) == 0 && enabled;
            }
        }

        public static bool IsRemoteDesktop()
        {
            return SystemInformation.TerminalServerSession;
        }

        #endregion

        #region Switching rules

        /// <summary>
        /// The time between switches; valid is false for a value outside the enum, which gets an
        /// hour.
        /// </summary>
        public static TimeSpan GetSwitchTimeSpan(SwitchingInterval interval, out bool valid)
        {
            valid = true;
            switch (interval)
            {
                // Each listed member maps to its own fixed span. For example, Minutes15 gives 15
                // minutes with valid true, while an integer cast to SwitchingInterval that names
                // no member gives one hour with valid false.
                case SwitchingInterval.Seconds10: return TimeSpan.FromSeconds(10);
                case SwitchingInterval.Seconds15: return TimeSpan.FromSeconds(15);
                case SwitchingInterval.Seconds30: return TimeSpan.FromSeconds(30);
                case SwitchingInterval.Minutes1: return TimeSpan.FromMinutes(1);
                case SwitchingInterval.Minutes2: return TimeSpan.FromMinutes(2);
                case SwitchingInterval.Minutes3: return TimeSpan.FromMinutes(3);
                case SwitchingInterval.Minutes5: return TimeSpan.FromMinutes(5);
                case SwitchingInterval.Minutes10: return TimeSpan.FromMinutes(10);
                case SwitchingInterval.Minutes15: return TimeSpan.FromMinutes(15);
                case SwitchingInterval.Minutes20: return TimeSpan.FromMinutes(20);
                case SwitchingInterval.Minutes30: return TimeSpan.FromMinutes(30);
                case SwitchingInterval.Hours1: return TimeSpan.FromHours(1);
                case SwitchingInterval.Hours2: return TimeSpan.FromHours(2);
                case SwitchingInterval.Hours3: return TimeSpan.FromHours(3);
                case SwitchingInterval.Hours4: return TimeSpan.FromHours(4);
                case SwitchingInterval.Hours8: return TimeSpan.FromHours(8);
                case SwitchingInterval.Hours12: return TimeSpan.FromHours(12);
                case SwitchingInterval.Days1: return TimeSpan.FromDays(1);
                case SwitchingInterval.Days2: return TimeSpan.FromDays(2);
                case SwitchingInterval.Days7: return TimeSpan.FromDays(7);
                default:
                    valid = false;
                    return TimeSpan.FromHours(1);
            }
        }

        /// <summary>
        /// False while the user is busy (only_switch_when_idle), on battery
        /// (stop_switching_when_running_on_battery), or while the screen saver runs or the session
        /// is locked (unless switch_even_if_screensaver_is_active).
        /// </summary>
        public static bool OkayToSwitchBackground()
        {
            BackgroundSwitcherSettings settings = Settings;

            // IdleTime returns TimeSpan.MaxValue when it can't tell, which always passes this
            // test. For example, with idle_time_in_seconds at 300, a last input 120 seconds ago
            // holds the switch back.
            if (settings.only_switch_when_idle && IdleTime() < TimeSpan.FromSeconds(settings.idle_time_in_seconds))
            {
                return false;
            }

            // Checked only when the stop-on-battery setting is on; IsOnBattery treats an unknown
            // power state as mains.
            if (settings.stop_switching_when_running_on_battery && IsOnBattery())
            {
                return false;
            }

            // A locked session holds the switch back even when no screen saver is running.
            if (!settings.switch_even_if_screensaver_is_active && (_session_locked || IsScreenSaverRunning()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Time since the last keyboard or mouse input; where Windows can't tell, the user counts
        /// as idle.
        /// </summary>
        private static TimeSpan IdleTime()
        {
            try
            {
                WinAPI.LASTINPUTINFO info = new WinAPI.LASTINPUTINFO();
                // cbSize must be set to the structure's size before the call, as GetLastInputInfo
                // requires.
                info.cbSize = (uint)Marshal.SizeOf(info);
                if (WinAPI.GetLastInputInfo(ref info))
                {
                    // Both tick values are unsigned 32-bit, and the unchecked subtraction wraps,
                    // so the gap stays right across a tick-count rollover. For example, an input
                    // at 4294967000 and a tick count now of 296 give 592 ms, because 2^32 is
                    // 4294967296.
                    return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.dwTime));
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            return TimeSpan.MaxValue;
        }

        private static bool IsOnBattery()
        {
            try
            {
                // Only Offline counts as battery; Online and Unknown both let switching go on.
                return SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline;
            }
            catch (NotImplementedException)
            {
                // Where the platform does not implement power status, the machine counts as on
                // mains power.
                return false;
            }
        }

        private static bool IsScreenSaverRunning()
        {
            bool running = false;
            try
            {
                // The answer comes back through the ref argument. If the call can't be made,
                // running stays false and the screen saver counts as not running.
                WinAPI.SystemParametersInfo(WinAPI.SPI.SPI_GETSCREENSAVERRUNNING, 0, ref running, WinAPI.SPIF.None);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            return running;
        }

        public static void DisplaySettingsChangedHandler(object sender, EventArgs e)
        {
            // Only raises the flag; nothing is redrawn in this handler.
            BackgroundRedrawRequired = true;
        }

        /// <summary>
        /// A locked session holds switching back like a running screen saver; on the way back the
        /// background is redrawn, as a remote or console switch can lose it.
        /// </summary>
        public static void SessionSwitchHandler(object sender, SessionSwitchEventArgs e)
        {
            // Reasons not listed, such as log-off or console disconnect, leave both the lock state
            // and the redraw flag unchanged.
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    _session_locked = true;
                    break;
                case SessionSwitchReason.SessionUnlock:
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                case SessionSwitchReason.SessionLogon:
                    _session_locked = false;
                    BackgroundRedrawRequired = true;
                    break;
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Writes or removes the HKCU Run entry that starts the program at log-on, with
        /// /switchandexit for a single switch.
        /// </summary>
        public static void RunALLARIAOnStartup(bool run_on_startup, bool auto_start_switch_and_exit)
        {
            // CreateSubKey opens the key when it exists and creates it otherwise, so both branches
            // have a key to work on.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_run_key))
            {
                if (run_on_startup)
                {
                    // The executable path is quoted so that a folder name with spaces still reads
                    // as one argument.
                    string command = "\"" + Application.ExecutablePath + "\"";
                    if (auto_start_switch_and_exit)
                    {
                        command += " /switchandexit";
                    }
                    key.SetValue(URLsAndKeys.AutoRunTitle, command);
                }
                else
                {
                    // Passing false means a missing value raises no exception, so turning
                    // autostart off twice does no harm.
                    key.DeleteValue(URLsAndKeys.AutoRunTitle, false);
                }
            }
        }

        /// <summary>
        /// Opens the help page of the topic, or the help's start page for null.
        /// </summary>
        public static void ShowHelpTopic(string topic)
        {
            try
            {
                // The topic is appended to the help address exactly as given, with no separator
                // added.
                Process.Start(URLsAndKeys.HelpFile + (topic ?? string.Empty));
            }
            catch (Exception e)
            {
                throw new SwitcherException(e.Message, Resources.HelpExceptionThrownWhenTryingToShow, e);
            }
        }

        /// <summary>
        /// Makes the desktop list view draw its icon captions without a background box.
        /// </summary>
        public static void MakeDesktopIconTextTransparent()
        {
            // Setting the list view's text background colour to CLR_NONE is what removes the box
            // behind each caption.
            const int LVM_SETTEXTBKCOLOR = 0x1026;
            const int CLR_NONE = -1;

            IntPtr view = WinAPI.FindWindowEx(WinAPI.FindWindow("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
            // with a slideshow wallpaper the icons move to a WorkerW window
            IntPtr worker = IntPtr.Zero;
            // Walks the top-level WorkerW windows one after another until one holds
            // SHELLDLL_DefView or none are left.
            while (view == IntPtr.Zero && (worker = WinAPI.FindWindowEx(IntPtr.Zero, worker, "WorkerW", null)) != IntPtr.Zero)
            {
                view = WinAPI.FindWindowEx(worker, IntPtr.Zero, "SHELLDLL_DefView", null);
            }

            IntPtr list = WinAPI.FindWindowEx(view, IntPtr.Zero, "SysListView32", null);
            if (list != IntPtr.Zero)
            {
                WinAPI.SendMessage(list, LVM_SETTEXTBKCOLOR, IntPtr.Zero, new IntPtr(CLR_NONE));
                // The view is invalidated with erase so the captions repaint straight away on the
                // new background.
                WinAPI.InvalidateRect(list, IntPtr.Zero, true);
            }
        }

        #endregion

        #region Requests to the main thread

        public static bool IsMainThread
        {
            // True only on the thread that first touched Globals.
            get { return Thread.CurrentThread.ManagedThreadId == _main_thread_id; }
        }

        /// <summary>
        /// These four methods only queue a request and return at once; the work runs later on the
        /// hidden window's thread.
        /// </summary>
        public static void InvokeNext()
        {
            SendToHiddenWindow(NotifyIconEx.WM_REQUEST_NEXT);
        }

        public static void InvokeSettingsExternally()
        {
            SendToHiddenWindow(NotifyIconEx.WM_REQUEST_SETTINGS);
        }

        public static void InvokeViewCurrentPicture()
        {
            SendToHiddenWindow(NotifyIconEx.WM_REQUEST_VIEW_CURRENT);
        }

        public static void InvokeViewPreviousPicture()
        {
            SendToHiddenWindow(NotifyIconEx.WM_REQUEST_VIEW_PREVIOUS);
        }

        /// <summary>
        /// Hands the request to the tray's hidden window (title URLsAndKeys.HiddenWindowTitle) on
        /// the thread that owns it, as if the WM_REQUEST message with LParam 1 had come. The window
        /// is reached in-process: Mono's windows are not Win32 windows FindWindow could see.
        /// </summary>
        private static void SendToHiddenWindow(int message)
        {
            Control window = FindHiddenWindow();
            // BeginInvoke needs a created handle to post to, so a request made before the tray
            // window exists is dropped.
            if (window != null && window.IsHandleCreated)
            {
                // Posting with BeginInvoke lets any thread, including the timer's, ask for work
                // without waiting on the UI thread.
                window.BeginInvoke((MethodInvoker)delegate
                {
                    Message m = Message.Create(window.Handle, message, IntPtr.Zero, new IntPtr(1));
                    window.WindowTarget.OnMessage(ref m);
                });
            }
        }

        /// <summary>
        /// NotifyIconEx's hidden window: never shown, so it is not among Application.OpenForms
        /// under Mono; it is created with the tray, before any request can come.
        /// </summary>
        private static Control FindHiddenWindow()
        {
            // Reads NotifyIconEx's private static m_messageSink by reflection. If the field is not
            // found or holds no Control, null comes back and SendToHiddenWindow does nothing.
            FieldInfo sink = typeof(NotifyIconEx).GetField("m_messageSink", BindingFlags.NonPublic | BindingFlags.Static);
            return sink == null ? null : sink.GetValue(null) as Control;
        }

        #endregion
    }
}
