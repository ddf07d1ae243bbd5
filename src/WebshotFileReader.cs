using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Reads a Webshots picture file: a .wb1, .wbp or .wbz holds one JPEG after a header, a .wbc a
    /// collection of them. The JPEG streams are found by their markers (SOI to EOI, walking the
    /// segments so embedded thumbnails are skipped); the text before each one is its header,
    /// where the title and credit are looked up.
    /// </summary>
    public class WebshotFileReader : IDisposable
    {
        private readonly string _file;
        private byte[] _data;
        private readonly List<int[]> _pictures = new List<int[]>();

        public WebshotFileReader(string file)
        {
            _file = FileWithContents.TrueFileName(file);
            _data = File.ReadAllBytes(_file);

            int from = 0;
            int start;
            while ((start = FindStartOfImage(from)) >= 0)
            {
                int end = FindEndOfImage(start);
                if (end < 0)
                {
                    break;
                }
                // header start, picture start, picture end
                _pictures.Add(new int[] { from, start, end });
                from = end;
            }
        }

        /// <summary>
        /// True for a Webshots file or a picture inside one (see FileWithContents).
        /// </summary>
        public static bool IsWebshotsFile(string file)
        {
            string extension = Path.GetExtension(FileWithContents.TrueFileName(file) ?? string.Empty).ToLowerInvariant();
            return extension == ".wb1" || extension == ".wbc" || extension == ".wbp" || extension == ".wbz";
        }

        /// <summary>
        /// The names of the pictures inside, as FileWithContents paths.
        /// </summary>
        public List<string> Contents()
        {
            List<string> contents = new List<string>();
            for (int i = 0; i < _pictures.Count; i++)
            {
                contents.Add(FileWithContents.Make(_file, i));
            }
            return contents;
        }

        public int GetImageCount()
        {
            return _pictures.Count;
        }

        public WBImage GetImageAt(int index)
        {
            int[] picture = _pictures[index];
            List<string> header = TextRuns(picture[0], picture[1]);
            byte[] jpeg = new byte[picture[2] - picture[1]];
            Buffer.BlockCopy(_data, picture[1], jpeg, 0, jpeg.Length);
            return new WBImage(HeaderValue(header, "title"), HeaderValue(header, "credit"), jpeg);
        }

        public void Dispose()
        {
            _data = null;
        }

        private int FindStartOfImage(int from)
        {
            for (int i = from; i + 2 < _data.Length; i++)
            {
                if (_data[i] == 0xFF && _data[i + 1] == 0xD8 && _data[i + 2] == 0xFF)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The offset just after the EOI marker, or -1 for a broken stream.
        /// </summary>
        private int FindEndOfImage(int start)
        {
            int p = start + 2;
            while (p + 1 < _data.Length)
            {
                if (_data[p] != 0xFF)
                {
                    return -1;
                }
                byte marker = _data[p + 1];
                if (marker == 0xFF)
                {
                    p++;
                    continue;
                }
                if (marker == 0xD9)
                {
                    return p + 2;
                }
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    p += 2;
                    continue;
                }
                if (p + 3 >= _data.Length)
                {
                    return -1;
                }
                p += 2 + ((_data[p + 2] << 8) | _data[p + 3]);
                if (marker == 0xDA)
                {
                    // entropy-coded data runs to the next marker that is neither a stuffed 0 nor a restart
                    while (p + 1 < _data.Length && !(_data[p] == 0xFF && _data[p + 1] != 0 && (_data[p + 1] < 0xD0 || _data[p + 1] > 0xD7)))
                    {
                        p++;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Runs of at least three printable characters between the offsets.
        /// </summary>
        private List<string> TextRuns(int from, int to)
        {
            List<string> runs = new List<string>();
            StringBuilder run = new StringBuilder();
            for (int i = from; i <= to; i++)
            {
                byte b = i < to ? _data[i] : (byte)0;
                if (b >= 0x20 && b != 0x7F && (b < 0x80 || b >= 0xA0))
                {
                    run.Append((char)b);
                    continue;
                }
                if (run.ToString().Trim().Length >= 3)
                {
                    runs.Add(run.ToString().Trim());
                }
                run.Length = 0;
            }
            return runs;
        }

        /// <summary>
        /// The value of "key=value" or "key: value", or the run after a run that is just the key.
        /// </summary>
        private static string HeaderValue(List<string> runs, string key)
        {
            for (int i = 0; i < runs.Count; i++)
            {
                string run = runs[i];
                if (!run.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string rest = run.Substring(key.Length).TrimStart();
                if (rest.Length == 0)
                {
                    return i + 1 < runs.Count ? runs[i + 1] : null;
                }
                if (rest[0] == '=' || rest[0] == ':')
                {
                    return rest.Substring(1).Trim();
                }
            }
            return null;
        }
    }
}
