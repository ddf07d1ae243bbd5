namespace BackgroundSwitcher
{
    /// <summary>
    /// The single picture source of old versions, read by name from their files (Upgrade).
    /// </summary>
    public enum BackgroundSwitcherMode
    {
        None,
        MyPictures,
        WatchAFolder,
        UseFlickr,
        SmugMug,
        RSSFeeds
    }
}
