/*
 * Binds the generic photo cache to Facebook photos by supplying their cache folder and XML element
 * name.
 */
namespace BackgroundSwitcher
{
  public class FacebookPhotoCache : PhotoCacheCore<FacebookPhoto>
  {
    protected override string CacheFolder
    {
      get { return Globals.FacebookCacheFolder; }
    }

    protected override string PhotoXmlNodeName
    {
      get { return "FacebookPhoto"; }
    }
  }
}
