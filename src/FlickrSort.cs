/*
 * Three Flickr result orders; Recent, valued zero, is the default.
 */
namespace BackgroundSwitcher
{
    public enum FlickrSort
    {
        Recent,
        Interestingness,
        Relevance
    }
}
