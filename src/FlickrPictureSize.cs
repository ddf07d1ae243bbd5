/*
 * Flickr picture sizes in ascending order, Square equals 0 and Original equals 5.
 */
namespace BackgroundSwitcher
{
    public enum FlickrPictureSize
    {
        Square,
        Thumbnail,
        Small,
        Medium,
        Large,
        Original
    }    
}
