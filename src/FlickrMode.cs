/*
 * Five Flickr source modes; Everyone is the zero default.
 */
namespace BackgroundSwitcher
{
    public enum FlickrMode
    {
        Everyone,
        User,
        Group,
        ASpecificDay,
        Mine
    }
}
