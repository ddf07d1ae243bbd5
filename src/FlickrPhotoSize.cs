namespace BackgroundSwitcher
{
    /// <summary>
    /// One of the sizes flickr.photos.getSizes lists for a photo: its label ("Large",
    /// "Original", ...), pixel size and picture URL.
    /// </summary>
    public class FlickrPhotoSize
    {
        public string Label;
        public int Width;
        public int Height;
        public string Source;
    }
}
