namespace BackgroundSwitcher
{
    /// <summary>
    /// Wallpaper-list cache of the Vladstudio client, keyed by keycode and keyword.
    /// </summary>
    public class VladPhotoCache : PhotoCacheCore<VladPhoto>
    {
        protected override string CacheFolder
        {
            get { return Globals.VladstudioCacheFolder; }
        }

        protected override string PhotoXmlNodeName
        {
            get { return "VladPhoto"; }
        }
    }
}
