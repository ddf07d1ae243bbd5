/*
 * Flickr tag matching, Any being the default, versus requiring All tags.
 */
namespace BackgroundSwitcher
{
    public enum FlickrTagMode
    {
        Any,
        All
    }
}
