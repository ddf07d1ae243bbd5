/*
 * Seven Flickr user search scopes: All, tags, sets, favourites, text, collections, galleries.
 */
namespace BackgroundSwitcher
{
    public enum FlickrUserSearchMode
    {
        All,
        Tag,
        Set,
        Favourites,
        Text,
        Collection,
        Gallery
    }
}
