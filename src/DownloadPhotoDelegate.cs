namespace BackgroundSwitcher
{
    #region Additional Namespaces

    using System.IO;

    #endregion

#region DownloadPhotoDelegate
    /// <summary>Delegate used to download a photo</summary>
    /// <param name="photo">The <see cref="BackgroundSwitcher.SwitchPhoto"/> to download</param>
    /// <returns>A <see cref="Stream"/> of the file/page contents</returns>
    public delegate Stream DownloadPhotoDelegate(SwitchPhoto photo);
#endregion
}
