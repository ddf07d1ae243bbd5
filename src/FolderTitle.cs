/*
 * Four choices for titling folder photos, including None to show nothing.
 */
namespace BackgroundSwitcher
{
    public enum FolderTitle
    {
        FileName,
        FolderName,
        FullPath,
        None
    }
}
