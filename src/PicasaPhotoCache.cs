/*
 * Caches photos of this kind in their own folder and XML node.
 */
namespace BackgroundSwitcher {
	public class PicasaPhotoCache : PhotoCacheCore<PicasaPhoto>{

		protected override string CacheFolder {
			get { return Globals.PicasaCacheFolder; }
		}

		protected override string PhotoXmlNodeName {
			get { return "PicasaPhoto"; }
		}
	}
}
