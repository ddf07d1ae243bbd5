namespace BackgroundSwitcher
{
#region FlickrDay
    /// <summary>Flickr photos for Today, Yesterday, A custom date, or the most recent photos in the last 7 days who have not been downloaded in the last 6 months</summary>
    public enum FlickrDay
    {
        #region FlickrDay constants
        /// <summary>Look for photos uploaded today</summary>
        Today,
        /// <summary>Look for photos uploaded yesterday</summary>
        Yesterday,
        /// <summary>Look for a custom day as defined by FlickrCustomDay</summary>
        Custom,
        /// <summary>Look for photos uploaded in the last 7 days, less any photos that have been downloaded in the last 6 months</summary>
        LastSevenDays
        #endregion
    };
#endregion
}
