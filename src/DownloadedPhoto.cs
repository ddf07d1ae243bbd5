namespace BackgroundSwitcher
{
    /// <summary>
    /// A photo already downloaded into a cache folder, with where it came from, for the montages
    /// and the cache index (FileListCache).
    /// </summary>
    public class DownloadedPhoto
    {
        private string _file_name;
        private string _original_location;
        private string _title;
        private string _unique_identifier;

        public DownloadedPhoto(string file_name, string original_location, string title, string unique_identifier)
        {
            _file_name = file_name;
            _original_location = original_location;
            _title = title;
            _unique_identifier = unique_identifier;
        }

        /// <summary>
        /// The full path of the cached picture.
        /// </summary>
        public string FileName
        {
            get { return _file_name; }
        }

        public string OriginalLocation
        {
            get { return _original_location; }
        }

        public string Title
        {
            get { return _title; }
        }

        public string UniqueIdentifier
        {
            get { return _unique_identifier; }
        }
    }
}
