/*
 * Plugs the Phanfare cache folder, per-photo XML node name and cache XML into the generic
 * PhotoCacheCore<PhanfareImage> base.
 */
using System.Windows.Forms;

namespace BackgroundSwitcher
{
	public class PhanfarePhotoCache : PhotoCacheCore<PhanfareImage>
	{
		protected override string CacheFolder
		{
			get
			{
				return Globals.PhanfareCacheFolder;
			}
		}

		protected override string PhotoXmlNodeName
		{
			get
			{
				return "PhanfareImage";
			}
		}

		protected override string CacheXml
		{
			get
			{
				return URLsAndKeys.PhanfarePhotoCacheXML;
			}
		}
	}
}
