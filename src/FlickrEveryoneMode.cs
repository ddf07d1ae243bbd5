namespace BackgroundSwitcher
{
#region FlickrEveryoneMode
    /// <summary>BackgroundSwitcher's Flickr Everyone Mode</summary>
    public enum FlickrEveryoneMode
    {
        /// <summary>Select all photos uploaded today/yesterday/custom day (less downloaded photos)</summary>
        All,
        /// <summary>Select all photos uploaded today/yesterday/custom day (less downloaded photos) that match the tags in FlickrEveryoneTags</summary>
        Tag,
        /// <summary>Select all photos uploaded today/yesterday/custom day (less downloaded photos) that match the text in FlickrEveryoneText</summary>
        Text
    };
#endregion
}
