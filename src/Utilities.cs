using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// File, string, random and process helpers.
    /// </summary>
    public static class Utilities
    {
        private static readonly Random _random = new Random();

        #region Files and folders

        /// <summary>
        /// Creates the folder if it isn't there and returns its path.
        /// </summary>
        public static string CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Deletes the file if it is there, read-only or not; a failure throws.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }

        public static void TryDeleteFile(string path)
        {
            try
            {
                DeleteFile(path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves the file, replacing any file already at the destination.
        /// </summary>
        public static void MoveFile(string from, string to)
        {
            DeleteFile(to);
            File.Move(from, to);
        }

        /// <summary>
        /// True when the folder is gone afterwards. The folder goes with its contents (the callers
        /// delete caches and picture folders that are full); recursive false takes only an empty one.
        /// </summary>
        public static bool TryDeleteDirectory(string path, bool recursive = true)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryDirectoryExists(string path)
        {
            try
            {
                return Directory.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The file exists and is not hidden; with check_if_parent_folders_are_hidden no folder
        /// above it may be hidden either.
        /// </summary>
        public static bool IsFileThereAndVisible(string path)
        {
            try
            {
                if (!File.Exists(path) || (File.GetAttributes(path) & FileAttributes.Hidden) != 0)
                {
                    return false;
                }

                if (Globals.Settings.check_if_parent_folders_are_hidden)
                {
                    for (DirectoryInfo dir = new FileInfo(path).Directory; dir != null && dir.Parent != null; dir = dir.Parent)
                    {
                        if ((dir.Attributes & FileAttributes.Hidden) != 0)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Shortens a path to at most length characters by putting "..." in place of its middle,
        /// keeping the file name, e.g. "C:\Users\...\Pictures\a.jpg".
        /// </summary>
        public static string CompactPath(string path, int length)
        {
            if (path == null || path.Length <= length)
            {
                return path;
            }

            int separator = path.LastIndexOfAny(new char[] { '\\', '/' });
            string tail = separator >= 0 ? path.Substring(separator) : path;
            int head = length - 3 - tail.Length;
            if (head <= 0)
            {
                return "..." + path.Substring(path.Length - Math.Max(0, length - 3));
            }
            return path.Substring(0, head) + "..." + tail;
        }

        /// <summary>
        /// Lets the user pick a folder, starting at folder; true when one was chosen (and, with
        /// must_exist, exists).
        /// </summary>
        public static bool BrowseForFolder(ref string folder, string description, bool show_new_folder_button, bool must_exist, IWin32Window owner)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = description;
                dlg.ShowNewFolderButton = show_new_folder_button;
                dlg.SelectedPath = folder;
                if (dlg.ShowDialog(owner) != DialogResult.OK || string.IsNullOrEmpty(dlg.SelectedPath)
                    || (must_exist && !Directory.Exists(dlg.SelectedPath)))
                {
                    return false;
                }
                folder = dlg.SelectedPath;
                return true;
            }
        }

        #endregion

        #region Strings

        public static bool IsStringEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text, used for cache file names.
        /// </summary>
        public static string Md5Hash(string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hash = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? string.Empty)))
                {
                    hash.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }
                return hash.ToString();
            }
        }

        /// <summary>
        /// Escapes every character outside ASCII as \uXXXX, for JSON sent in a header.
        /// </summary>
        public static string EncodeNonAsciiCharacters(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c > 127)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string StripHtmlTags(string html)
        {
            if (html == null)
            {
                return null;
            }
            return HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty)).Trim();
        }

        /// <summary>
        /// Splits "a=1&amp;b=2" (a leading '?' allowed) into its names and values, the values
        /// URL-decoded when decode is set.
        /// </summary>
        public static Dictionary<string, string> GetParametersFromQuery(string query, bool decode)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (string part in (query ?? string.Empty).TrimStart('?').Split('&'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int equals = part.IndexOf('=');
                string name = equals < 0 ? part : part.Substring(0, equals);
                string value = equals < 0 ? string.Empty : part.Substring(equals + 1);
                parameters[decode ? HttpUtility.UrlDecode(name) : name] = decode ? HttpUtility.UrlDecode(value) : value;
            }
            return parameters;
        }

        public static DateTime UnixTimeToDateTime(long unix_time)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unix_time).ToLocalTime();
        }

        /// <summary>
        /// The enum member named (or numbered) by value, without regard to case, or default_value.
        /// </summary>
        public static object TryParse<T>(string value, T default_value)
        {
            return TryParse(typeof(T), value, default_value);
        }

        public static object TryParse(Type enum_type, string value, object default_value)
        {
            try
            {
                object result = Enum.Parse(enum_type, value.Trim(), true);
                return Enum.IsDefined(enum_type, result) ? result : default_value;
            }
            catch (ArgumentException)
            {
                return default_value;
            }
            catch (NullReferenceException)
            {
                return default_value;
            }
            catch (OverflowException)
            {
                return default_value;
            }
        }

        /// <summary>
        /// Sets the named public property or field of target.
        /// </summary>
        public static void SetProp(object target, string property, bool value)
        {
            PropertyInfo prop = target.GetType().GetProperty(property);
            if (prop != null)
            {
                prop.SetValue(target, value, null);
                return;
            }
            FieldInfo field = target.GetType().GetField(property);
            if (field != null)
            {
                field.SetValue(target, value);
            }
        }

        #endregion

        #region Random

        /// <summary>
        /// A number from min up to but not including max.
        /// </summary>
        public static int RandomNumber(int min, int max)
        {
            lock (_random)
            {
                return max <= min ? min : _random.Next(min, max);
            }
        }

        public static ArrayList ShuffleArrayList(ArrayList list)
        {
            ArrayList shuffled = new ArrayList(list);
            for (int i = shuffled.Count - 1; i > 0; i--)
            {
                int j = RandomNumber(0, i + 1);
                object swap = shuffled[i];
                shuffled[i] = shuffled[j];
                shuffled[j] = swap;
            }
            return shuffled;
        }

        public static List<T> ShuffleList<T>(List<T> list)
        {
            return new List<T>(ShuffleArrayList(new ArrayList(list)).Cast<T>());
        }

        /// <summary>
        /// Steps value on, back to 0 at limit.
        /// </summary>
        public static void IncrementUpToLimitOrZero(ref int value, int limit)
        {
            value++;
            if (value >= limit)
            {
                value = 0;
            }
        }

        #endregion

        #region Pictures

        /// <summary>
        /// Position modes that show one picture; the montage modes and random are not.
        /// </summary>
        public static bool IsSingleBackgroundMode(Position position)
        {
            switch (position)
            {
                case Position.stretch:
                case Position.center:
                case Position.tile:
                case Position.scale:
                case Position.overscale:
                case Position.fit:
                case Position.span:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Whether a picture of this size suits the picture_orientation setting; per monitor, it
        /// has to match the primary screen's orientation.
        /// </summary>
        public static bool IsPictureOrientationOk(int width, int height)
        {
            bool landscape = width >= height;
            switch (Globals.Settings.picture_orientation)
            {
                case PictureOrientation.LandscapeOnly:
                    return landscape;
                case PictureOrientation.PortraitOnly:
                    return !landscape;
                case PictureOrientation.ChoosePerMonitor:
                    System.Drawing.Rectangle screen = Screen.PrimaryScreen.Bounds;
                    return landscape == (screen.Width >= screen.Height);
                default:
                    return true;
            }
        }

        #endregion

        #region Processes, network and language

        /// <summary>
        /// True when a program of the list (a name or path, with or without ".exe") runs now.
        /// </summary>
        public static bool IsProgramInThisListRunningJustNow(List<string> programs)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string program in programs)
            {
                string name = Path.GetFileName((program ?? string.Empty).Trim());
                if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Substring(0, name.Length - 4);
                }
                if (name.Length > 0)
                {
                    names.Add(name);
                }
            }

            foreach (Process process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        if (names.Contains(process.ProcessName))
                        {
                            return true;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // the process ended meanwhile
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the command. With a timeout it waits for it: true only if it ended in time with
        /// exit code 0 (one that overruns is stopped). Without one, true once it has started.
        /// </summary>
        public static bool RunCommand(string command, string arguments, int timeout_seconds = 0)
        {
            ProcessStartInfo info = new ProcessStartInfo(command, arguments ?? string.Empty);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                if (process == null)
                {
                    return false;
                }
                if (timeout_seconds <= 0)
                {
                    return true;
                }
                if (!process.WaitForExit(timeout_seconds * 1000))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    return false;
                }
                return process.ExitCode == 0;
            }
        }

        public static bool IsThereNetAccess()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Puts the language_override setting (e.g. "de") on the calling thread.
        /// </summary>
        public static void SetThreadUILanguage()
        {
            string language = Globals.Settings.language_override;
            if (!string.IsNullOrEmpty(language))
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(language);
                }
                catch (ArgumentException)
                {
                    // an unknown culture leaves the system's language
                }
            }
        }

        #endregion
    }
}
