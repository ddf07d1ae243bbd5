/*
 * Gives PhotoCacheCore the folder and XML node name it needs to store Wallhaven photo lists; all
 * caching behaviour comes from the base class.
 */
using System.Drawing.Imaging;

namespace BackgroundSwitcher
{
    public class WallhavenPhotoCache : PhotoCacheCore<WallhavenPhoto>
    {
        protected override string CacheFolder
        {
            get
            {
                return Globals.WallhavenCacheFolder;
            }
        }
        protected override string PhotoXmlNodeName
        {
            get
            {
                return "WallhavenPhoto";
            }
        }
    }
}
