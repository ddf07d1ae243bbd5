/*
 * Supplies PhotoCacheCore's settings for photo lists: the same Unsplash cache folder the
 * collection cache uses, the element name UnsplashPhoto, and a timeout of 1440 minutes.
 */
namespace BackgroundSwitcher
{
    public class UnsplashPhotoCache : PhotoCacheCore<UnsplashPhoto>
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
                return "UnsplashPhoto";
            }
        }

        protected override int CacheTimeoutInMinutes
        {
            get
            {
                // 24 hours
                return 60 * 24;
            }
        }
    }
}
