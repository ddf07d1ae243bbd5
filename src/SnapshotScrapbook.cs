using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The polaroidpile and postcardpile montages: photos dropped in a pile over the whole screen,
    /// each turned a little (snapshot_rotate), on the background that
    /// snapshot_scrapbook_background_mode chooses. A polaroid is a square crop of the photo in a
    /// white frame, wider at the bottom, where the title is written in polaroid_font (unless
    /// snapshot_scrapbook_supress_captions). A postcard keeps the photo's shape in an even white
    /// border, with the title printed on the photo in postcard_font when
    /// snapshot_postcard_captions is set.
    /// </summary>
    public class SnapshotScrapbook : IMontageGenerator
    {
        private const int MaximumTurnInDegrees = 10;

        private readonly Random _random = new Random();
        private Font _caption_font;

        public static bool IsSnapshotScrapbook(Position position)
        {
            return position == Position.polaroidpile || position == Position.postcardpile;
        }

        /// <summary>
        /// One photo for each cell of a grid spaced snapshot_photo_size plus
        /// snapshot_pixels_to_add_to_min_distance_apart; 250-pixel photos on 1920x1080 give 8 x 5.
        /// A screen smaller than one photo cannot take a pile.
        /// </summary>
        public int CalculatePhotosNeeded(IScreen screen)
        {
            Size grid = GetGrid(screen.Bounds.Size);
            return grid.Width * grid.Height;
        }

        public Image CreateMontage(List<DownloadedPhoto> photos, IScreen screen)
        {
            Size size = screen.Bounds.Size;
            Size grid = GetGrid(size);
            bool polaroid = Globals.DisplayMode != Position.postcardpile;

            // Each photo is centred in its own grid cell, shifted by up to a fifth of the cell, and
            // the photos are dropped in random order so any may lie on top.
            List<Point> centres = new List<Point>();
            double cell_width = (double)size.Width / grid.Width;
            double cell_height = (double)size.Height / grid.Height;
            for (int column = 0; column < grid.Width; column++)
            {
                for (int row = 0; row < grid.Height; row++)
                {
                    centres.Insert(_random.Next(centres.Count + 1), new Point(
                        (int)(((column + 0.5) * cell_width) + ((_random.NextDouble() - 0.5) * 0.4 * cell_width)),
                        (int)(((row + 0.5) * cell_height) + ((_random.NextDouble() - 0.5) * 0.4 * cell_height))));
                }
            }

            Bitmap montage = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(montage))
            {
                ImageUtilities.SetDrawingQuality(g);
                DrawBackground(g, photos, size);
                for (int i = 0; i < centres.Count; i++)
                {
                    DownloadedPhoto photo = photos[i % photos.Count];
                    using (Image picture = ImageUtilities.GetImageFromFile(photo.FileName))
                    {
                        using (Image snapshot = polaroid ? MakePolaroid(picture, photo.Title) : MakePostcard(picture, photo.Title))
                        {
                            DrawTurned(g, snapshot, centres[i]);
                        }
                    }
                }
            }

            return montage;
        }

        public void Dispose()
        {
            if (_caption_font != null)
            {
                _caption_font.Dispose();
                _caption_font = null;
            }
        }

        private static Size GetGrid(Size screen)
        {
            int photo_size = Globals.Settings.snapshot_photo_size;
            if (photo_size <= 0 || photo_size > Math.Min(screen.Width, screen.Height))
            {
                throw new SwitcherException(Resources.SnapshotScrapbookScreenBoundsFailure);
            }

            int spacing = Math.Max(1, photo_size + Globals.Settings.snapshot_pixels_to_add_to_min_distance_apart);
            return new Size((int)Math.Ceiling((double)screen.Width / spacing), (int)Math.Ceiling((double)screen.Height / spacing));
        }

        /// <summary>
        /// Blank is the desktop colour; Specific is snapshot_specific_background; OneOfTheOthers is
        /// one of the pile's photos; Wood and Cork are drawn. Random picks one of the pictures and
        /// textures (Specific only when its file exists); Specific without its file is Blank. A picture background is laid out as
        /// snapshot_background_mode says and processed by snapshot_background_effect, so the pile
        /// stands out from it.
        /// </summary>
        private void DrawBackground(Graphics g, List<DownloadedPhoto> photos, Size size)
        {
            SnapshotScrapbookBackgroundMode mode = Globals.Settings.snapshot_scrapbook_background_mode;
            bool specific_exists = !String.IsNullOrEmpty(Globals.Settings.snapshot_specific_background) && File.Exists(Globals.Settings.snapshot_specific_background);
            if (mode == SnapshotScrapbookBackgroundMode.Random)
            {
                List<SnapshotScrapbookBackgroundMode> modes = new List<SnapshotScrapbookBackgroundMode> { SnapshotScrapbookBackgroundMode.OneOfTheOthers, SnapshotScrapbookBackgroundMode.Wood, SnapshotScrapbookBackgroundMode.Cork };
                if (specific_exists)
                {
                    modes.Add(SnapshotScrapbookBackgroundMode.Specific);
                }
                mode = modes[_random.Next(modes.Count)];
            }
            else if (mode == SnapshotScrapbookBackgroundMode.Specific && !specific_exists)
            {
                mode = SnapshotScrapbookBackgroundMode.Blank;
            }

            switch (mode)
            {
                case SnapshotScrapbookBackgroundMode.Specific:
                    DrawPictureBackground(g, Globals.Settings.snapshot_specific_background, size);
                    break;
                case SnapshotScrapbookBackgroundMode.OneOfTheOthers:
                    DrawPictureBackground(g, photos[_random.Next(photos.Count)].FileName, size);
                    break;
                case SnapshotScrapbookBackgroundMode.Wood:
                    DrawWood(g, size);
                    break;
                case SnapshotScrapbookBackgroundMode.Cork:
                    DrawCork(g, size);
                    break;
                default:
                    g.Clear(ImageUtilities.GetDesktopColour());
                    break;
            }
        }

        private static void DrawPictureBackground(Graphics g, string file, Size size)
        {
            Rectangle all = new Rectangle(Point.Empty, size);
            using (Bitmap background = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics background_graphics = Graphics.FromImage(background))
                {
                    ImageUtilities.SetDrawingQuality(background_graphics);
                    using (Image picture = ImageUtilities.GetImageFromFile(file))
                    {
                        ImageUtilities.AutoBackground(picture, all, background_graphics, null);
                        using (Image resized = ImageUtilities.ResizeImage(picture, size.Width, size.Height, Globals.Settings.snapshot_background_mode))
                        {
                            background_graphics.DrawImage(resized, all);
                        }
                    }
                }

                using (Image processed = ImageUtilities.ProcessImage(background, ImageUtilities.CleanseFilter(Globals.Settings.snapshot_background_effect)))
                {
                    g.DrawImage(processed, all);
                }
            }
        }

        /// <summary>
        /// Horizontal planks of slightly different browns, with wavy darker grain and dark seams.
        /// </summary>
        private void DrawWood(Graphics g, Size size)
        {
            int plank = Math.Max(40, size.Height / 7);
            for (int top = 0; top < size.Height; top += plank)
            {
                int shade = _random.Next(-20, 21);
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(150 + shade, 95 + shade, 50 + (shade / 2))))
                {
                    g.FillRectangle(brush, 0, top, size.Width, plank);
                }

                using (Pen grain = new Pen(Color.FromArgb(45, 60, 30, 10), 2))
                {
                    for (int line = 0; line < plank / 6; line++)
                    {
                        float y = top + _random.Next(plank);
                        float wave = _random.Next(2, 7);
                        double phase = _random.NextDouble() * Math.PI;
                        PointF[] points = new PointF[(size.Width / 60) + 3];
                        for (int i = 0; i < points.Length; i++)
                        {
                            points[i] = new PointF(i * 60, y + ((float)Math.Sin((i * 0.6) + phase) * wave));
                        }
                        g.DrawCurve(grain, points);
                    }
                }

                using (Pen seam = new Pen(Color.FromArgb(150, 45, 22, 5), 3))
                {
                    g.DrawLine(seam, 0, top, size.Width, top);
                }
            }
        }

        /// <summary>
        /// A tan board sprinkled with small darker and lighter granules.
        /// </summary>
        private void DrawCork(Graphics g, Size size)
        {
            g.Clear(Color.FromArgb(190, 145, 95));
            Color[] granules = { Color.FromArgb(150, 105, 60), Color.FromArgb(120, 80, 45), Color.FromArgb(215, 175, 125), Color.FromArgb(170, 120, 70) };
            SolidBrush[] brushes = Array.ConvertAll(granules, colour => new SolidBrush(colour));
            try
            {
                for (int i = (size.Width * size.Height) / 120; i > 0; i--)
                {
                    int granule = _random.Next(1, 5);
                    g.FillEllipse(brushes[_random.Next(brushes.Length)], _random.Next(size.Width), _random.Next(size.Height), granule, granule);
                }
            }
            finally
            {
                foreach (SolidBrush brush in brushes)
                {
                    brush.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the snapshot centred on the point, turned by up to MaximumTurnInDegrees either way
        /// when snapshot_rotate is set, over a soft shadow.
        /// </summary>
        private void DrawTurned(Graphics g, Image snapshot, Point centre)
        {
            GraphicsState state = g.Save();
            try
            {
                g.TranslateTransform(centre.X, centre.Y);
                if (Globals.Settings.snapshot_rotate)
                {
                    g.RotateTransform(_random.Next(-MaximumTurnInDegrees, MaximumTurnInDegrees + 1));
                }

                Rectangle place = new Rectangle(-snapshot.Width / 2, -snapshot.Height / 2, snapshot.Width, snapshot.Height);
                using (SolidBrush shadow = new SolidBrush(Color.FromArgb(70, Color.Black)))
                {
                    g.FillRectangle(shadow, place.X + 3, place.Y + 4, place.Width, place.Height);
                }
                g.DrawImage(snapshot, place);
            }
            finally
            {
                g.Restore(state);
            }
        }

        private Image MakePolaroid(Image picture, string title)
        {
            int size = Globals.Settings.snapshot_photo_size;
            int border = Math.Max(4, size / 16);
            int strip = Math.Max(border, size / 4);
            Bitmap polaroid = new Bitmap(size + (2 * border), size + border + strip, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(polaroid))
            {
                ImageUtilities.SetDrawingQuality(g);
                g.Clear(FrameColour(picture));
                using (Image square = ImageUtilities.ResizeImage(picture, size, size, Position.overscale))
                {
                    g.DrawImage(square, border, border, size, size);
                }

                if (!Globals.Settings.snapshot_scrapbook_supress_captions && !String.IsNullOrEmpty(title))
                {
                    using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
                    {
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        format.Trimming = StringTrimming.EllipsisCharacter;
                        using (SolidBrush ink = new SolidBrush(Color.FromArgb(60, 60, 70)))
                        {
                            g.DrawString(title, CaptionFont(Globals.Settings.polaroid_font, strip * 0.45f), ink, new RectangleF(border, size + border, size, strip), format);
                        }
                    }
                }

                g.DrawRectangle(Pens.Silver, 0, 0, polaroid.Width - 1, polaroid.Height - 1);
            }

            return polaroid;
        }

        /// <summary>
        /// The photo's shorter side is snapshot_photo_size; its longer side keeps the photo's shape
        /// up to snapshot_postcard_max_overage times that (a longer photo is cropped).
        /// </summary>
        private Image MakePostcard(Image picture, string title)
        {
            int size = Globals.Settings.snapshot_photo_size;
            double longest = size * Math.Max(1.0, Globals.Settings.snapshot_postcard_max_overage);
            int width = size;
            int height = size;
            if (picture.Width >= picture.Height)
            {
                width = (int)Math.Round(Math.Min(longest, (double)size * picture.Width / picture.Height));
            }
            else
            {
                height = (int)Math.Round(Math.Min(longest, (double)size * picture.Height / picture.Width));
            }

            int border = Math.Max(3, size / 25);
            Bitmap postcard = new Bitmap(width + (2 * border), height + (2 * border), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(postcard))
            {
                ImageUtilities.SetDrawingQuality(g);
                g.Clear(FrameColour(picture));
                using (Image photo = ImageUtilities.ResizeImage(picture, width, height, Position.overscale))
                {
                    g.DrawImage(photo, border, border, width, height);
                }

                if (Globals.Settings.snapshot_postcard_captions && !String.IsNullOrEmpty(title))
                {
                    Font font = CaptionFont(Globals.Settings.postcard_font, size / 7f);
                    using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
                    {
                        g.SetClip(new Rectangle(border, border, width, height));
                        ImageUtilities.WriteAllWeatherText(g, title, font, new Point(border + (border * 2), border + height - border - (int)Math.Ceiling(font.GetHeight(g))), format);
                        g.ResetClip();
                    }
                }

                g.DrawRectangle(Pens.Silver, 0, 0, postcard.Width - 1, postcard.Height - 1);
            }

            return postcard;
        }

        /// <summary>
        /// White, or with auto_choose_snapshot_border_colour a pale tint of the photo's edge colour.
        /// </summary>
        private static Color FrameColour(Image picture)
        {
            if (!Globals.Settings.auto_choose_snapshot_border_colour)
            {
                return Color.White;
            }

            Color edge = ImageUtilities.GetBaseColour(picture as Bitmap);
            return Color.FromArgb((edge.R + (3 * 255)) / 4, (edge.G + (3 * 255)) / 4, (edge.B + (3 * 255)) / 4);
        }

        /// <summary>
        /// The caption font in pixels, no taller than the room given; made once per generator
        /// (every snapshot of a pile has the same room).
        /// </summary>
        private Font CaptionFont(Font settings_font, float room)
        {
            if (_caption_font == null)
            {
                float pixels = settings_font.Unit == GraphicsUnit.Pixel ? settings_font.Size : settings_font.SizeInPoints * 96f / 72f;
                _caption_font = new Font(settings_font.FontFamily, Math.Max(1f, Math.Min(pixels, room)), settings_font.Style, GraphicsUnit.Pixel);
            }

            return _caption_font;
        }
    }
}
