namespace BackgroundSwitcher
{
    /// <summary>
    /// A gallery of flickr.galleries.getList: its id, owner, photo count and title.
    /// </summary>
    public class FlickrGallery
    {
        public string Id;
        public string OwnerName;
        public int Count;
        public string Title;
    }
}
