namespace BackgroundSwitcher.Providers.OneDrive
{
    /// <summary>
    /// Folder-listing cache of the OneDrive client, keyed by folder path and recurse.
    /// </summary>
    public class OneDrivePhotoCache : PhotoCacheCore<OneDrivePhoto>
    {
        protected override string CacheFolder
        {
            get { return Globals.OneDriveCacheFolder; }
        }

        protected override string PhotoXmlNodeName
        {
            get { return "OneDrivePhoto"; }
        }
    }
}
