/*
 * Caches Wallhaven photos in the Wallhaven cache folder, under "WallhavenPhoto" XML nodes.
 */
namespace BackgroundSwitcher
{
	public class WallhavenPhotoCache : PhotoCacheCore<WallhavenPhoto>
	{
		override protected string CacheFolder
		{
			get
			{
				return Globals.WallhavenCacheFolder;
			}
		}

		override protected string PhotoXmlNodeName
		{
			get
			{
				return "WallhavenPhoto";
			}
		}
	}
}
