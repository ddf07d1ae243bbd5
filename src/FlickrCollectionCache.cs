namespace BackgroundSwitcher
{
    /// <summary>
    /// Caches a user's collection tree on disk under the request parameters, beside the photo
    /// lists.
    /// </summary>
    public class FlickrCollectionCache : PhotoCacheCore<FlickrCollection>
    {
        protected override string CacheFolder
        {
            get { return Globals.FlickrCacheFolder; }
        }

        protected override string PhotoXmlNodeName
        {
            get { return "FlickrCollection"; }
        }
    }
}
