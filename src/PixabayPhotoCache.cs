/*
 * Sets up the shared photo cache core for Pixabay results: it uses the Pixabay cache folder, XML
 * nodes named PixabayPhoto, and a timeout of 24 * 60 = 1440 minutes.
 */
namespace BackgroundSwitcher
{
    public class PixabayPhotoCache : PhotoCacheCore<PixabayPhoto>
    {
        protected override string CacheFolder
        {
            get
            {
                return (Globals.PixabayCacheFolder); 
            }
        }

        protected override string PhotoXmlNodeName
        {
            get { return ("PixabayPhoto"); }
        }

        protected override int CacheTimeoutInMinutes
        {
            get
            {
                return (24 * 60);	// One Day
            }
        }

    }
}
