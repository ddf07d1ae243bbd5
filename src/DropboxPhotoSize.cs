namespace BackgroundSwitcher
{
#region DropboxPhotoSize
    /// <summary>Dropbox photo sizes</summary>
    public enum DropboxPhotoSize
    {
        /// <summary>(640 x 480)</summary>
        Large,
        /// <summary>(480 x 320)</summary>
        Medium,
        /// <summary>64 x 64</summary>
        Thumbnail
    };
#endregion
}
