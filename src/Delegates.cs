/*
 * Delegate signatures for downloading, preparing or skipping a SwitchPhoto, and for altering an
 * HttpWebRequest.
 */
using System.IO;
using System.Net;

namespace BackgroundSwitcher
{
    public delegate Stream DownloadPhotoDelegate(SwitchPhoto photo);

    public delegate void PreparePhotoDelgate(SwitchPhoto photo);

    public delegate void RequestModificationDelegate(HttpWebRequest req);

    public delegate bool ShouldSkipPhotoDelegate(SwitchPhoto photo);
}
