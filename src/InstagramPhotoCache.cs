/*
 * Stores InstagramPhoto lists in the Instagram cache folder under InstagramPhoto XML nodes.
 */
namespace BackgroundSwitcher
{
    public class InstagramPhotoCache : PhotoCacheCore<InstagramPhoto>
    {
        protected override string CacheFolder => Globals.InstagramCacheFolder;

        protected override string PhotoXmlNodeName => "InstagramPhoto";
    }
}
