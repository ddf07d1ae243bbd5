/*
 * Configures the generic PhotoCacheCore for GooglePhoto items: where cached files go, the XML
 * element name they are stored under, and how long they stay valid. The lifetime is re-read from
 * Globals.DisplayMode on every access.
 */
namespace BackgroundSwitcher
{
    public class GooglePhotoCache : PhotoCacheCore<GooglePhoto>
    {
        #region Properties

        protected override string CacheFolder => Globals.GoogleCacheFolder;
        protected override string PhotoXmlNodeName => "GooglePhoto";
        protected override int CacheTimeoutInMinutes
        {
            get
            {
                // keep cache for 3 hours for single background mode, 55 minutes for slideshow mode
                if (Utilities.IsSingleBackgroundMode(Globals.DisplayMode))
                {
                    return 180;
                }
                else
                {
                    return 55;
                }
            }
        }

        #endregion
    }
}
