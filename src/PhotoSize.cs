/*
 * Three generic photo sizes ascending from Thumbnail 0 to Full 2.
 */
namespace BackgroundSwitcher
{
    public enum PhotoSize
    {
        Thumbnail,
        Medium,
        Full
    }     
}
