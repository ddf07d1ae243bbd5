/*
 * Nine Flickr search scopes for the "Me" mode, from All to Gallery.
 */
namespace BackgroundSwitcher
{
    public enum FlickrMeSearchMode
    {
        All,
        Tag,
        Set,
        Favourites,
        Text,
        Contacts,
        ContactsPublicPhotos,
        Collection,
        Gallery
    
    }
}
