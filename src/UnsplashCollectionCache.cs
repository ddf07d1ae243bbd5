/*
 * Supplies the three settings PhotoCacheCore asks for when caching collection lists: the shared
 * Unsplash cache folder, the XML element name for each entry, and a timeout in minutes.
 */
namespace BackgroundSwitcher
{
    /// <summary>
    /// Caches the collection lists on disk under the request parameters.
    /// </summary>
    public class UnsplashCollectionCache : PhotoCacheCore<UnsplashCollection>
    {
        protected override string CacheFolder
        {
            get
            {
                return Globals.UnsplashCacheFolder;
            }
        }

        protected override string PhotoXmlNodeName
        {
            get
            {
                return "UnsplashCollection";
            }
        }

        /// <summary>
        /// 60 * 12 = 720 minutes, half the 1440 that UnsplashPhotoCache returns for photo lists.
        /// </summary>
        protected override int CacheTimeoutInMinutes
        {
            get
            {
                // 12 hours
                return 60 * 12;
            }
        }
    }
}
