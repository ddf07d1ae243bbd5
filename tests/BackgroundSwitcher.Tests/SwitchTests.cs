/*
 * Runs single wallpaper switches synchronously through SwitchEngine and checks the picture file
 * the program hands to the shell. PictureFolder builds temporary folders of solid-colour PNGs,
 * Switch feeds them to the engine, and RecordedWallpaper and WallpaperCentre read back what the
 * shell was given. Every test first calls TestEnvironment.FreshSettings, which replaces the global
 * Globals.Settings. That shared state is why the class sits in the "WinForms" collection, which
 * runs without parallelism. Colours are compared per channel with a tolerance, because resampling
 * and blending shift them slightly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// A switch from a watch folder or a picture list through SwitchEngine to the wallpaper
    /// that the shell stand-in records; Previous, Refresh and Clear; resizing, calendar, picture
    /// info and the skip rules.
    /// </summary>
    [Collection("WinForms")]
    public class SwitchTests
    {
        /// <summary>A fresh folder with one solid picture of the size per colour.</summary>
        internal static string PictureFolder(Size size, params Color[] colours)
        {
            // The "N" format gives the Guid's 32 hex digits without hyphens, so each call gets a
            // folder of its own and no test sees another's pictures.
            string folder = Path.Combine(Path.GetTempPath(), "pictures-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // With no colours the folder stays empty, which the no-pictures test relies on.
            for (int i = 0; i < colours.Length; i++)
            {
                using (Bitmap picture = new Bitmap(size.Width, size.Height))
                {
                    using (Graphics g = Graphics.FromImage(picture))
                        g.Clear(colours[i]);
                    // Files are named picture0.png, picture1.png and so on in colour order.
                    // Directory.GetFiles promises no order, so callers must not assume which file
                    // comes first.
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
            // The action travels as the DoWorkEventArgs argument, and PerformAction runs on the
            // calling thread. The switch has therefore finished when Switch returns, and an error
            // such as SwitcherException reaches the caller directly.
            new SwitchEngine(switchers).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(action));
        }

        internal static string RecordedWallpaper()
        {
            // Trim removes surrounding whitespace such as a trailing newline, so the text compares
            // equal to the path in Globals.ActiveBackground.
            return File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".winshell", "wallpaper.txt")).Trim();
        }

        internal static bool Near(Color colour, Color expected, int tolerance)
        {
            // Alpha is ignored. For example, (250, 5, 0) is near red with tolerance 30, because
            // its channel differences are 5, 5 and 0.
            return Math.Abs(colour.R - expected.R) <= tolerance && Math.Abs(colour.G - expected.G) <= tolerance && Math.Abs(colour.B - expected.B) <= tolerance;
        }

        /// <summary>The recorded wallpaper's size and the colour at its centre.</summary>
        static Color WallpaperCentre(Size expected_size)
        {
            // First proves that the file the program wrote is the one the shell received.
            Assert.Equal(Globals.ActiveBackground, RecordedWallpaper());
            // The Bitmap is disposed inside the using so that GDI+ releases the file before the
            // next switch rewrites it.
            using (Bitmap wallpaper = new Bitmap(Globals.ActiveBackground))
            {
                Assert.Equal(expected_size, wallpaper.Size);
                // The centre pixel is read. On a 1280x1024 wallpaper that is (640, 512).
                return wallpaper.GetPixel(wallpaper.Width / 2, wallpaper.Height / 2);
            }
        }

        [Fact]
        public void SwitchFromWatchFolderBecomesTheWallpaper()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            settings.watch_folders.Add(new WatchFolder(PictureFolder(new Size(800, 600), Color.Red), true));
            Switch(SwitchAction.Next, new FolderSwitcher());

            // The 800x600 picture is rendered onto a 1280x1024 wallpaper, the screen size these
            // tests expect.
            Assert.True(Near(WallpaperCentre(new Size(1280, 1024)), Color.Red, 30));
        }

        [Fact]
        public void PictureListSwitchesThenPreviousRefreshAndClear()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            string folder = PictureFolder(new Size(800, 600), Color.Red, Color.Blue);
            PicturesList list = new PicturesList("colours");
            list.pictures = new List<BackgroundSwitcherSettingsPicture>();
            foreach (string file in Directory.GetFiles(folder))
                list.pictures.Add(new BackgroundSwitcherSettingsPicture { Location = file });
            settings.picture_lists.Add(list);
            Size screen = new Size(1280, 1024);

            Switch(SwitchAction.Next, new PictureListSwitcher());
            Color first = WallpaperCentre(screen);
            // The picture on screen is not picked again, so the second switch shows the other one.
            Switch(SwitchAction.Next, new PictureListSwitcher());
            Color second = WallpaperCentre(screen);
            // The XORs require exactly one of the two switches to show red and exactly one to show
            // blue, so both pictures appeared in either order.
            Assert.True(Near(first, Color.Red, 30) ^ Near(second, Color.Red, 30), first + " then " + second);
            Assert.True(Near(first, Color.Blue, 30) ^ Near(second, Color.Blue, 30), first + " then " + second);

            Switch(SwitchAction.Previous, new PictureListSwitcher());
            // Previous must bring back the first picture.
            Assert.True(Near(WallpaperCentre(screen), first, 30));
            // Redrawing the current picture must leave the same one on screen.
            SwitcherBase.RefreshImage(true);
            Assert.True(Near(WallpaperCentre(screen), first, 30));
            ChangeBackground.ClearBackground();
            // A cleared desktop is a 100x100 wallpaper filled with the desktop colour, with a
            // tighter tolerance of 10 because nothing is resampled.
            Assert.True(Near(WallpaperCentre(new Size(100, 100)), ImageUtilities.GetDesktopColour(), 10));
        }

        /// <summary>The colour the user chose fills the letterbox bars and a cleared desktop.</summary>
        [Fact]
        public void ChosenDesktopColourFillsLetterboxAndClear()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            // Scaling a 1280x512 picture onto 1280x1024 keeps its size, so it sits at y 256 to 768
            // with 256-pixel bars above and below. The probe at (640, 10) falls in a bar and the
            // one at (640, 512) falls in the picture.
            settings.display_mode = Position.scale;
            // With the automatic colour off, desktop_colour is the colour expected in the bars.
            settings.auto_background_colour = false;
            settings.desktop_colour = Color.Red.ToArgb();
            settings.watch_folders.Add(new WatchFolder(PictureFolder(new Size(1280, 512), Color.Blue), true));
            Switch(SwitchAction.Next, new FolderSwitcher());

            using (Bitmap wallpaper = new Bitmap(Globals.ActiveBackground))
                Assert.True(Near(wallpaper.GetPixel(640, 10), Color.Red, 30) && Near(wallpaper.GetPixel(640, 512), Color.Blue, 30));
            ChangeBackground.ClearBackground();
            Assert.True(Near(WallpaperCentre(new Size(100, 100)), Color.Red, 10));
        }

        [Fact]
        public void FolderWithoutPicturesEndsInTheProgramsMessage()
        {
            // No colours means an empty folder, so the 1x1 size is never used.
            TestEnvironment.FreshSettings().watch_folders.Add(new WatchFolder(PictureFolder(new Size(1, 1)), true));
            SwitcherException error = Assert.Throws<SwitcherException>(() => Switch(SwitchAction.Next, new FolderSwitcher()));
            // DisplayMessage must carry the program's resource text for this failure.
            Assert.Equal(Resources.FailedToGetPhotos, error.DisplayMessage);
        }

        /// <summary>
        /// A 400x200 picture, red in its left quarter and blue elsewhere, laid out on a 1000x1000
        /// screen: the part the picture covers (what is not transparent) and the colour at x=50.
        /// </summary>
        [Fact]
        public void ResizingFollowsTheDisplayMode()
        {
            // Only the settings are reset, and ResizeImage is then called directly without any
            // switch.
            TestEnvironment.FreshSettings();
            using (Bitmap picture = new Bitmap(400, 200))
            {
                using (Graphics g = Graphics.FromImage(picture))
                {
                    g.Clear(Color.Blue);
                    // The red strip covers x 0 to 99 of the 400-pixel width, its left quarter.
                    g.FillRectangle(Brushes.Red, 0, 0, 100, 200);
                }
                // Worked numbers for a few modes. For center, the picture sits at ((1000-400)/2,
                // (1000-200)/2) = (300, 400), so x=50 is transparent, which Color.Empty marks. For
                // scale and fit the factor is min(2.5, 5) = 2.5, giving 1000x500 at y=250, and
                // x=50 maps to picture x=20, which is red. For overscale the factor is 5, giving
                // 2000x1000 cropped by 500 on each side, and x=50 maps to picture x=110, which is
                // blue.
                var expected = new Dictionary<Position, Tuple<Rectangle, Color>>
                {
                    { Position.stretch, Tuple.Create(new Rectangle(0, 0, 1000, 1000), Color.Red) },
                    { Position.center, Tuple.Create(new Rectangle(300, 400, 400, 200), Color.Empty) },
                    { Position.tile, Tuple.Create(new Rectangle(0, 0, 1000, 1000), Color.Red) },
                    { Position.scale, Tuple.Create(new Rectangle(0, 250, 1000, 500), Color.Red) },
                    { Position.fit, Tuple.Create(new Rectangle(0, 250, 1000, 500), Color.Red) },
                    { Position.overscale, Tuple.Create(new Rectangle(0, 0, 1000, 1000), Color.Blue) },
                    { Position.span, Tuple.Create(new Rectangle(0, 0, 1000, 1000), Color.Blue) },
                };
                foreach (var mode in expected)
                {
                    // ResizeImage returns an Image, which is cast so its pixels can be read.
                    using (Bitmap result = (Bitmap)ImageUtilities.ResizeImage(picture, 1000, 1000, mode.Key))
                    {
                        Assert.Equal(new Size(1000, 1000), result.Size);
                        Assert.Equal(mode.Value.Item1, Covered(result));
                        Color probe = result.GetPixel(50, 500);
                        Assert.True(mode.Value.Item2 == Color.Empty ? probe.A == 0 : Near(probe, mode.Value.Item2, 5), mode.Key + ": " + probe);
                    }
                }
            }
        }

        /// <summary>
        /// Samples every second pixel and counts one as covered when its alpha exceeds 128. Each
        /// hit extends right and bottom by 2 to span its sampled cell. For the centred 400x200
        /// picture, hits run from x 300 to 698 and y 400 to 598, giving (300, 400, 400, 200).
        /// </summary>
        static Rectangle Covered(Bitmap bitmap)
        {
            int left = bitmap.Width, top = bitmap.Height, right = 0, bottom = 0;
            for (int x = 0; x < bitmap.Width; x += 2)
                for (int y = 0; y < bitmap.Height; y += 2)
                    if (bitmap.GetPixel(x, y).A > 128)
                    {
                        left = Math.Min(left, x);
                        top = Math.Min(top, y);
                        right = Math.Max(right, x + 2);
                        bottom = Math.Max(bottom, y + 2);
                    }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// On a grey picture the picture info (its file name) shows top left and the calendar bottom
        /// right, as the settings place them, and nothing changes in the other two corners.
        /// </summary>
        [Fact]
        public void CalendarAndPictureInfoAreDrawnWhereTheSettingsPlaceThem()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            settings.show_picture_info = true;
            settings.picture_info_position = ScreenPosition.TopLeft;
            settings.draw_calendar = true;
            settings.calendar_position = ScreenPosition.BottomRight;
            // The picture matches the 1280x1024 screen, so grey fills the whole wallpaper and any
            // other colour comes from drawing.
            Color grey = Color.FromArgb(128, 128, 128);
            settings.watch_folders.Add(new WatchFolder(PictureFolder(new Size(1280, 1024), grey), true));
            Switch(SwitchAction.Next, new FolderSwitcher());

            using (Bitmap wallpaper = new Bitmap(Globals.ActiveBackground))
            {
                // A 300x60 region gives 150x30 = 4500 samples, and more than 50 changed samples
                // shows that text was drawn.
                Assert.True(Changed(wallpaper, grey, new Rectangle(0, 0, 300, 60)) > 50);
                // This 400x200 region ends exactly at the wallpaper's 1280x1024 corner.
                Assert.True(Changed(wallpaper, grey, new Rectangle(880, 824, 400, 200)) > 200);
                // The two corners left empty by the settings must have no changed samples at all.
                Assert.Equal(0, Changed(wallpaper, grey, new Rectangle(880, 0, 400, 200)));
                Assert.Equal(0, Changed(wallpaper, grey, new Rectangle(0, 824, 400, 200)));
            }
        }

        /// <summary>
        /// Checks one pixel in four, every second one on each axis, with tolerance 40. The result
        /// counts samples, not pixels.
        /// </summary>
        static int Changed(Bitmap bitmap, Color colour, Rectangle region)
        {
            int changed = 0;
            for (int x = region.Left; x < region.Right; x += 2)
                for (int y = region.Top; y < region.Bottom; y += 2)
                    if (!Near(bitmap.GetPixel(x, y), colour, 40))
                        changed++;
            return changed;
        }

        [Fact]
        public void PicturesTooSmallNeverShownOrMissingAreSkipped()
        {
            // The limit applies to a picture's smaller side. A 600x300 picture (300) is skipped,
            // while a 600x400 picture (400, equal to the limit) must not be, as the asserts below
            // require.
            TestEnvironment.FreshSettings().smallest_dimension_must_be_wider_than = 400;
            // Each picture gets a folder of its own, so index 0 is its only file.
            string small = Directory.GetFiles(PictureFolder(new Size(600, 300), Color.Red))[0];
            string fine = Directory.GetFiles(PictureFolder(new Size(600, 400), Color.Red))[0];
            string banned = Directory.GetFiles(PictureFolder(new Size(600, 400), Color.Red))[0];
            // The ban goes into the shared NeverShowAgain list before the switcher checks the
            // picture.
            NeverShowAgain.Add(banned);
            FolderSwitcher switcher = new FolderSwitcher();

            Assert.True(switcher.ShouldThisPictureBeSkipped(new FolderPhoto(small)));
            Assert.False(switcher.ShouldThisPictureBeSkipped(new FolderPhoto(fine)));
            Assert.True(switcher.ShouldThisPictureBeSkipped(new FolderPhoto(banned)));
            // A path with no file behind it is skipped as well.
            Assert.True(switcher.ShouldThisPictureBeSkipped(new FolderPhoto(fine + ".gone")));
        }
    }
}
