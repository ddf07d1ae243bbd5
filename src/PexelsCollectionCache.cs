/*
 * Points the shared PhotoCacheCore at collection lists, giving them their own folder, XML node
 * name and a 720-minute timeout.
 */
namespace BackgroundSwitcher
{
    public class PexelsCollectionCache : PhotoCacheCore<PexelsCollection>
    {
        protected override string CacheFolder
        {
            get
            {
                return Globals.PexelsCollectionCacheFolder;
            }
        }

        protected override string PhotoXmlNodeName
        {
            get
            {
                return "PexelsCollection";
            }
        }

        /// <summary>
        /// Half the 24 hours used for photo lists.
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
