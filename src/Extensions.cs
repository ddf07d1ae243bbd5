using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace BackgroundSwitcher
{
    public static class Extensions
    {
        private static float _dpi;

        /// <summary>
        /// The screen's horizontal DPI, read once; 96 when it cannot be read.
        /// </summary>
        private static float ScreenDpi
        {
            get
            {
                if (_dpi <= 0)
                {
                    try
                    {
                        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                        {
                            _dpi = g.DpiX;
                        }
                    }
                    catch
                    {
                        _dpi = 96.0f;
                    }
                    if (_dpi <= 0)
                    {
                        _dpi = 96.0f;
                    }
                }
                return _dpi;
            }
        }

        /// <summary>
        /// string.Format in the current culture.
        /// </summary>
        public static string FormatQuick(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Converts a size in pixels at 96 DPI into pixels at the screen's DPI.
        /// </summary>
        public static int ScaleForDPI(this int value)
        {
            return (int)Math.Round(value * ScreenDpi / 96.0f);
        }

        /// <summary>
        /// The inverse of ScaleForDPI: a size at the screen's DPI back at 96 DPI.
        /// </summary>
        public static float DescaleForDPI(this float value)
        {
            return value * 96.0f / ScreenDpi;
        }

        public static int EnsureInRange(this int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// Combines the hash codes of the given fields (null counts as 0) for GetHashCode overrides.
        /// </summary>
        public static int GetHashCodeFromFields(this object obj, params object[] fields)
        {
            unchecked
            {
                int hash = 17;
                foreach (object field in fields)
                {
                    hash = (hash * 31) + (field == null ? 0 : field.GetHashCode());
                }
                return hash;
            }
        }

        /// <summary>
        /// The image redrawn at the screen's DPI; the image itself at 96 DPI.
        /// </summary>
        public static Image GetScaledImage(this Image image)
        {
            if (image == null || ScreenDpi == 96.0f)
            {
                return image;
            }

            Bitmap scaled = new Bitmap(image.Width.ScaleForDPI(), image.Height.ScaleForDPI());
            using (Graphics g = Graphics.FromImage(scaled))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, scaled.Width, scaled.Height);
            }
            return scaled;
        }

        /// <summary>
        /// A new list in the same order with only the first of equal items (by Equals).
        /// </summary>
        public static List<T> GetWithoutDuplicates<T>(this List<T> list)
        {
            List<T> result = new List<T>();
            foreach (T item in list)
            {
                if (!result.Contains(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                set.Add(item);
            }
        }

        /// <summary>
        /// True when the key is present with a value whose text is not empty.
        /// </summary>
        public static bool HasStringValue(this Hashtable table, string key)
        {
            return table.ContainsKey(key) && table[key] != null && !string.IsNullOrEmpty(table[key].ToString());
        }
    }
}
