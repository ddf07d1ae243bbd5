/*
 * Eight Unsplash sources: general feeds, search terms, user feeds and collections.
 */
namespace BackgroundSwitcher
{
	public enum UnsplashSource
	{
		Newest,
		Popular,
        SearchTerms,
        UserNewest,
        UserPopular,
        UserLikes,
        UserCollection,
        FeaturedCollection
    }
}
