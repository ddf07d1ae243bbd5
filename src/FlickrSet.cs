namespace BackgroundSwitcher
{
    /// <summary>
    /// A user's photo set (album). Count is known only from flickr.photosets.getList; the sets of a
    /// collection tree carry id and title only. XmlBase because collections are cached with their
    /// sets.
    /// </summary>
    public class FlickrSet : XmlBase
    {
        public string Id;
        public string Title;
        public int Count;
    }
}
