namespace BackgroundSwitcher
{
#region FlickrAuthPerms
    /// <summary>BackgroundSwitcher Flickr Authentication Permissions</summary>
    public enum FlickrAuthPerms
    {
        /// <summary>do not check permissions</summary>
        None,
        /// <summary>Can read. May access all of your private photos</summary>
        Read,
        /// <summary>Can write. May access all of your private photos. May upload photos on your behalf and edit their metadata (e.g. titles, tags, descriptions and views).</summary>
        Write,
        /// <summary>Can delete. May access your private photos. May upload/replace photos on your behalf and edit their metadata (e.g. titles, tags, descriptions and views). May delete photos on your behalf.</summary>
        Delete
    };
#endregion
}
