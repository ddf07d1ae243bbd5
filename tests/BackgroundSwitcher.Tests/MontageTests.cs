/*
 * Switches from a folder of one-colour pictures in each montage display mode and checks the
 * composed wallpaper by sampling its pixels, then renders a single picture with each image filter
 * and compares its centre pixel with an expected colour within a tolerance. SwitchTests provides
 * the picture folders, the switch, the recorded wallpaper and the colour comparison; the wallpaper
 * is read from Globals.ActiveBackground.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// The montage display modes composed by a switch from a folder, and the filters
    /// applied to the composed wallpaper.
    /// </summary>
    [Collection("WinForms")]
    public class MontageTests
    {
        /// <summary>
        /// Six distinct colours, so a sampled pixel shows which picture it came from.
        /// </summary>
        static readonly Color[] Colours = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Magenta, Color.Cyan };

        /// <summary>
        /// Six pictures of distinct colours: the wallpaper is the screen's size and shows at least
        /// four of them. Each mode runs with another multi-monitor mode, for SwitchEngine's
        /// per-mode choice of the screen (one monitor here).
        /// </summary>
        [Theory]
        [InlineData(Position.fourpicmontage, MultiMonitorMode.SpecificMonitorOnly)]
        [InlineData(Position.thumbnailmosaic, MultiMonitorMode.DifferentPictureForEachScreen)]
        [InlineData(Position.polaroidpile, MultiMonitorMode.OnePictureAcrossAll)]
        [InlineData(Position.postcardpile, MultiMonitorMode.SameImageForAll)]
        [InlineData(Position.collage, MultiMonitorMode.SpectrumAcrossAll)]
        public void SwitchComposesSeveralPicturesAsTheModeSays(Position mode, MultiMonitorMode monitors)
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            settings.display_mode = mode;
            settings.multi_monitor_mode = monitors;
            // PictureFolder writes one 800x600 picture for each colour.
            settings.watch_folders.Add(new WatchFolder(SwitchTests.PictureFolder(new Size(800, 600), Colours), true));
            SwitchTests.Switch(SwitchAction.Next, new FolderSwitcher());

            // The file the switch set as wallpaper must be the active background.
            Assert.Equal(Globals.ActiveBackground, SwitchTests.RecordedWallpaper());
            HashSet<Color> found = new HashSet<Color>();
            using (Bitmap wallpaper = new Bitmap(Globals.ActiveBackground))
            {
                Assert.Equal(new Size(1280, 1024), wallpaper.Size);
                // Every eighth pixel in both directions: 160 by 128, 20480 samples, each tried
                // against the six colours with a tolerance of 30.
                for (int x = 0; x < wallpaper.Width; x += 8)
                    for (int y = 0; y < wallpaper.Height; y += 8)
                        foreach (Color colour in Colours)
                            if (SwitchTests.Near(wallpaper.GetPixel(x, y), colour, 30))
                                found.Add(colour);
            }
            // Four of the six are required, not all; the message names the mode and the colours
            // found.
            Assert.True(found.Count >= 4, mode + ": " + string.Join(", ", found));
        }

        /// <summary>
        /// Each filter, as Switcher sets it from post_process_effect, applied by ChangeBackground to
        /// a picture of (200, 100, 50).
        /// </summary>
        [Fact]
        public void EachFilterChangesTheWallpaperAsNamed()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            settings.show_picture_info = false;
            // The folder holds a single picture, taken as the first file.
            string picture = Directory.GetFiles(SwitchTests.PictureFolder(new Size(640, 512), Color.FromArgb(200, 100, 50)))[0];
            // Invert is 255 minus each channel: (200, 100, 50) gives (55, 155, 205).
            var expected = new Dictionary<ImageFilter, Color>
            {
                { ImageFilter.None, Color.FromArgb(200, 100, 50) },
                { ImageFilter.Grayscale, Color.FromArgb(118, 118, 118) },
                { ImageFilter.Sepia, Color.FromArgb(165, 147, 114) },
                { ImageFilter.Desaturate, Color.FromArgb(151, 111, 91) },
                { ImageFilter.SoftenColours, Color.FromArgb(178, 122, 94) },
                { ImageFilter.Invert, Color.FromArgb(55, 155, 205) },
            };
            try
            {
                foreach (var filter in expected)
                {
                    // CleanseFilter turns the filter into the effect Switcher would set.
                    Globals.CurrentPostProcessEffect = ImageUtilities.CleanseFilter(filter.Key);
                    // Stretching 640x512 to 1280x1024 doubles it, so pixel (640, 512) is the
                    // picture's centre.
                    ChangeBackground.NewBackgroundFromMain(picture, Position.stretch, null);
                    using (Bitmap wallpaper = new Bitmap(Globals.ActiveBackground))
                    {
                        Color centre = wallpaper.GetPixel(640, 512);
                        Assert.True(SwitchTests.Near(centre, filter.Value, 8), filter.Key + ": " + centre);
                    }
                }
            }
            finally
            {
                // Reset in finally so later wallpapers aren't filtered.
                Globals.CurrentPostProcessEffect = PostProcessEffect.None;
            }

            // With Invert excluded, thirty draws of the random filter must never give None or
            // Invert.
            settings.exclude_invert_from_random_effects = true;
            for (int i = 0; i < 30; i++)
            {
                PostProcessEffect effect = ImageUtilities.CleanseFilter(ImageFilter.Random);
                Assert.True(effect != PostProcessEffect.None && effect != PostProcessEffect.Invert, effect.ToString());
            }
        }
    }
}
