/*
 * Three Pexels search types; Curated, valued zero, is the default.
 */
namespace BackgroundSwitcher
{
	public enum PexelsSearchType
	{
		Curated,
		SearchTerms,
		FeaturedCollection
	}
}
