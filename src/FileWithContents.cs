using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A picture inside a container file (a Webshots collection) is named by the container's path,
    /// a '?' and the picture's index, e.g. "C:\Pictures\Alps.wbc?2". '?' never occurs in a
    /// Windows file name. A plain path is its own true file name, with index 0.
    /// </summary>
    public static class FileWithContents
    {
        public const char Separator = '?';

        public static string Make(string file, int index)
        {
            return file + Separator + index.ToString(CultureInfo.InvariantCulture);
        }

        public static string TrueFileName(string file)
        {
            int separator = file == null ? -1 : file.LastIndexOf(Separator);
            return separator < 0 ? file : file.Substring(0, separator);
        }

        public static int Index(string file)
        {
            int separator = file == null ? -1 : file.LastIndexOf(Separator);
            int index;
            if (separator < 0 || !int.TryParse(file.Substring(separator + 1), NumberStyles.None, CultureInfo.InvariantCulture, out index))
            {
                return 0;
            }
            return index;
        }
    }
}
