using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BackgroundSwitcher.ImageProcessing
{
    /// <summary>
    /// Turns a picture grey: each pixel's red, green and blue become the weighted sum of the three,
    /// with the weights given to the constructor. It works on 24 and 32 bpp RGB data (alpha is left
    /// alone); Apply(Bitmap) first copies any other format to 32 bpp ARGB. The result keeps its RGB
    /// format, grey in all three channels, so it can still be drawn on.
    /// </summary>
    internal class Grayscale : IFilter, IInPlaceFilter, IInPlacePartialFilter
    {
        private readonly double _red;
        private readonly double _green;
        private readonly double _blue;

        public Grayscale(double cr, double cg, double cb)
        {
            _red = cr;
            _green = cg;
            _blue = cb;
        }

        public Bitmap Apply(Bitmap image)
        {
            Bitmap copy = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(copy))
            {
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            }

            ApplyInPlace(copy);
            return copy;
        }

        public Bitmap Apply(BitmapData imageData)
        {
            BytesPerPixel(imageData.PixelFormat);
            Bitmap copy = new Bitmap(imageData.Width, imageData.Height, imageData.PixelFormat);
            BitmapData copy_data = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), ImageLockMode.WriteOnly, copy.PixelFormat);
            try
            {
                byte[] row = new byte[Math.Min(Math.Abs(imageData.Stride), Math.Abs(copy_data.Stride))];
                for (int y = 0; y < imageData.Height; y++)
                {
                    Marshal.Copy(imageData.Scan0 + (y * imageData.Stride), row, 0, row.Length);
                    Marshal.Copy(row, 0, copy_data.Scan0 + (y * copy_data.Stride), row.Length);
                }
                ApplyInPlace(copy_data);
            }
            finally
            {
                copy.UnlockBits(copy_data);
            }

            return copy;
        }

        public void ApplyInPlace(Bitmap image)
        {
            ApplyInPlace(image, new Rectangle(0, 0, image.Width, image.Height));
        }

        public void ApplyInPlace(BitmapData imageData)
        {
            ApplyInPlace(imageData, new Rectangle(0, 0, imageData.Width, imageData.Height));
        }

        public void ApplyInPlace(Bitmap image, Rectangle rect)
        {
            BytesPerPixel(image.PixelFormat);
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, image.PixelFormat);
            try
            {
                ApplyInPlace(data, rect);
            }
            finally
            {
                image.UnlockBits(data);
            }
        }

        /// <summary>
        /// The part of rect outside the picture is ignored. GDI+ keeps each pixel's bytes in blue,
        /// green, red (, alpha) order.
        /// </summary>
        public void ApplyInPlace(BitmapData imageData, Rectangle rect)
        {
            int bytes_per_pixel = BytesPerPixel(imageData.PixelFormat);
            rect.Intersect(new Rectangle(0, 0, imageData.Width, imageData.Height));
            byte[] row = new byte[rect.Width * bytes_per_pixel];
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                IntPtr start = imageData.Scan0 + (y * imageData.Stride) + (rect.Left * bytes_per_pixel);
                Marshal.Copy(start, row, 0, row.Length);
                for (int x = 0; x < row.Length; x += bytes_per_pixel)
                {
                    byte grey = (byte)Math.Min(255, Math.Round((_red * row[x + 2]) + (_green * row[x + 1]) + (_blue * row[x])));
                    row[x] = grey;
                    row[x + 1] = grey;
                    row[x + 2] = grey;
                }
                Marshal.Copy(row, 0, start, row.Length);
            }
        }

        private static int BytesPerPixel(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Format24bppRgb:
                    return 3;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                    return 4;
                default:
                    throw new ArgumentException("Grayscale needs 24 or 32 bpp RGB data, not " + format + ".");
            }
        }
    }
}
