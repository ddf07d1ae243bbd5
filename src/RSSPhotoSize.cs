/*
 * Three RSS photo sizes, largest first, so Large equals 0.
 */
namespace BackgroundSwitcher
{
    public enum RSSPhotoSize
    {
        Large, 
        Medium, 
        Thumbnail
    }
}
