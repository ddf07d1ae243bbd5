/*
 * Two Pixabay search types; Editors, valued zero, is the default.
 */
namespace BackgroundSwitcher
{
	public enum PixabaySearchType
	{
		Editors,
		SearchTerms
	}
}
