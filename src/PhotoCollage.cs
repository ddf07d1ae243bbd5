using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The collage montage: the screen is cut into columns about collage_tile_width wide, each
    /// filled from the top with photos at the column's width in their own shape until the next
    /// photo would end mostly below the screen. Each column's photos are then made taller or
    /// shorter together (cropped, never squashed) so the column ends at the screen's bottom edge.
    /// collage_border pixels of the desktop colour lie between and around the photos.
    /// </summary>
    public class PhotoCollage : IMontageGenerator
    {
        /// <summary>
        /// Each photo is loaded once per generator, for its shape and then for drawing, and kept
        /// until the generator is disposed (a photo may come again on another screen).
        /// </summary>
        private readonly Dictionary<string, Image> _pictures = new Dictionary<string, Image>();

        /// <summary>
        /// Counts the photos as 4:3 landscapes: on 1920x1080 with 600-pixel tiles, 3 columns of 640
        /// pixels and 3 photos each, 9 in all. Too few photos are used again.
        /// </summary>
        public int CalculatePhotosNeeded(IScreen screen)
        {
            int columns = GetColumnCount(screen.Bounds.Width);
            return columns * (int)Math.Ceiling(screen.Bounds.Height / (screen.Bounds.Width / (double)columns * 0.75));
        }

        public Image CreateMontage(List<DownloadedPhoto> photos, IScreen screen)
        {
            Size size = screen.Bounds.Size;
            int border = Math.Max(0, Globals.Settings.collage_border);
            int columns = GetColumnCount(size.Width);

            // Photos go to the shortest column still open, in turn (starting again at the first
            // when they run out). A column closes when the next photo's middle would fall below
            // the screen.
            List<int>[] column_photos = new List<int>[columns];
            List<double>[] column_heights = new List<double>[columns];
            double[] heights = new double[columns];
            bool[] closed = new bool[columns];
            for (int column = 0; column < columns; column++)
            {
                column_photos[column] = new List<int>();
                column_heights[column] = new List<double>();
            }

            int next = 0;
            while (true)
            {
                int shortest = -1;
                for (int column = 0; column < columns; column++)
                {
                    if (!closed[column] && (shortest < 0 || heights[column] < heights[shortest]))
                    {
                        shortest = column;
                    }
                }
                if (shortest < 0)
                {
                    break;
                }

                Image picture = GetPicture(photos[next % photos.Count].FileName);
                double height = ColumnWidth(size.Width, border, columns, shortest) * (double)picture.Height / picture.Width;
                if (column_photos[shortest].Count > 0 && heights[shortest] + border + (height / 2) > size.Height - border)
                {
                    closed[shortest] = true;
                    continue;
                }

                column_photos[shortest].Add(next % photos.Count);
                column_heights[shortest].Add(height);
                heights[shortest] += height + border;
                next++;
            }

            Bitmap collage = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(collage))
            {
                ImageUtilities.SetDrawingQuality(g);
                g.Clear(ImageUtilities.GetDesktopColour());
                for (int column = 0; column < columns; column++)
                {
                    int count = column_photos[column].Count;
                    double total = 0;
                    foreach (double height in column_heights[column])
                    {
                        total += height;
                    }

                    double scale = (size.Height - (border * (count + 1))) / total;
                    int width = ColumnWidth(size.Width, border, columns, column);
                    int left = ColumnLeft(size.Width, border, columns, column);
                    double top = border;
                    for (int i = 0; i < count; i++)
                    {
                        int y = (int)Math.Round(top);
                        int bottom = i == count - 1 ? size.Height - border : (int)Math.Round(top + (column_heights[column][i] * scale));
                        using (Image resized = ImageUtilities.ResizeImage(GetPicture(photos[column_photos[column][i]].FileName), width, Math.Max(1, bottom - y), Position.overscale))
                        {
                            g.DrawImage(resized, left, y, resized.Width, resized.Height);
                        }
                        top += (column_heights[column][i] * scale) + border;
                    }
                }
            }

            return collage;
        }

        public void Dispose()
        {
            foreach (Image picture in _pictures.Values)
            {
                picture.Dispose();
            }
            _pictures.Clear();
        }

        private Image GetPicture(string file)
        {
            Image picture;
            if (!_pictures.TryGetValue(file, out picture))
            {
                picture = ImageUtilities.GetImageFromFile(file);
                _pictures.Add(file, picture);
            }

            return picture;
        }

        private static int GetColumnCount(int screen_width)
        {
            return Math.Max(1, (int)Math.Round((double)screen_width / Math.Max(1, Globals.Settings.collage_tile_width)));
        }

        /// <summary>
        /// Columns share the width left by the borders, each ending one border before the next
        /// column's left edge; the last one ends one border from the screen's right edge.
        /// </summary>
        private static int ColumnLeft(int screen_width, int border, int columns, int column)
        {
            return border + (int)Math.Round(column * (double)(screen_width - border) / columns);
        }

        private static int ColumnWidth(int screen_width, int border, int columns, int column)
        {
            return Math.Max(1, ColumnLeft(screen_width, border, columns, column + 1) - border - ColumnLeft(screen_width, border, columns, column));
        }
    }
}
