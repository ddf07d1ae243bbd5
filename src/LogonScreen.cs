using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The Windows 7 log-on screen background (set_logon_background): Windows shows
    /// oobe\info\backgrounds\backgroundDefault.jpg when the OEMBackground value is 1. Both need
    /// administrator rights; without them, or on another system, nothing happens.
    /// </summary>
    public static class LogonScreen
    {
        private const string _key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background";
        // Windows 7 ignores a log-on picture larger than this
        private const long _max_size = 256 * 1024;

        private static string BackgroundsFolder
        {
            get
            {
                // a 32-bit program on 64-bit Windows reaches the real System32 through Sysnative
                string system = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ? "Sysnative" : "System32";
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), system, "oobe", "info", "backgrounds");
            }
        }

        private static bool Supported
        {
            get { return Globals.Windows7OrAbove && !Globals.Windows8OrAbove; }
        }

        /// <summary>
        /// Uses the first picture of the current background, sized to the primary screen in
        /// logon_background_display_mode, as JPEG at logon_background_jpg_compression quality
        /// (lowered until it fits Windows' size limit).
        /// </summary>
        public static void Set(BackgroundPicturesFolder pictures)
        {
            if (!Supported || pictures.Pictures.Count == 0)
            {
                return;
            }

            try
            {
                string folder = Utilities.CreateDirectory(BackgroundsFolder);
                string file = Path.Combine(folder, "backgroundDefault.jpg");
                Rectangle screen = Screen.PrimaryScreen.Bounds;

                using (Image picture = ImageUtilities.GetImageFromFile(pictures.Pictures[0]))
                using (Image sized = ImageUtilities.ResizeImage(picture, screen.Width, screen.Height, Globals.Settings.logon_background_display_mode))
                {
                    int quality = Globals.Settings.logon_background_jpg_compression;
                    do
                    {
                        ImageUtilities.SaveImage(sized, file, ImageFormat.Jpeg, quality);
                        quality -= 10;
                    }
                    while (new FileInfo(file).Length > _max_size && quality > 0);
                }

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_key))
                {
                    key.SetValue("OEMBackground", 1, RegistryValueKind.DWord);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (IOException)
            {
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                // GDI+ refusing to write the file
            }
        }

        /// <summary>
        /// Gives the log-on screen back its standard background.
        /// </summary>
        public static void Disable()
        {
            if (!Supported)
            {
                return;
            }

            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_key))
                {
                    key.SetValue("OEMBackground", 0, RegistryValueKind.DWord);
                }
                Utilities.TryDeleteFile(Path.Combine(BackgroundsFolder, "backgroundDefault.jpg"));
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
        }
    }
}
