using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    [Collection("WinForms")]
    public class SwitchTests
    {
        /// <summary>A fresh folder with one solid picture per colour, 800x600 unless given.</summary>
        internal static string PictureFolder(Size size, params Color[] colours)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pictures-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int i = 0; i < colours.Length; i++)
            {
                using (Bitmap picture = new Bitmap(size.Width, size.Height))
                {
                    using (Graphics g = Graphics.FromImage(picture))
                        g.Clear(colours[i]);
                    picture.Save(Path.Combine(folder, "picture" + i + ".png"), ImageFormat.Png);
                }
            }
            return folder;
        }

        /// <summary>One switch as Switcher.SetupWorker and its BackgroundWorker run it.</summary>
        internal static void Switch(SwitchAction action, params SwitcherBase[] sources)
        {
            List<SwitcherBase> switchers = new List<SwitcherBase>();
            foreach (SwitcherBase source in sources)
                if (source.CanSwitch)
                    switchers.Add(source);
            new SwitchEngine(switchers).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(action));
        }

        internal static string RecordedWallpaper()
        {
            return File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".winshell", "wallpaper.txt"));
        }

        [Fact]
        public void SwitchFromWatchFolderBecomesTheWallpaper()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            settings.watch_folders.Add(new WatchFolder(PictureFolder(new Size(800, 600), Color.Red), true));
            Switch(SwitchAction.Next, new FolderSwitcher());

            Assert.Equal(Globals.ActiveBackground, RecordedWallpaper().Trim());
            using (Bitmap wallpaper = new Bitmap(Globals.ActiveBackground))
            {
                Assert.Equal(new Size(1280, 1024), wallpaper.Size);
                Color centre = wallpaper.GetPixel(640, 512);
                Assert.True(centre.R > 200 && centre.G < 50 && centre.B < 50, centre.ToString());
            }
        }
    }
}
