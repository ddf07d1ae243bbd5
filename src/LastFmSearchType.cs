/*
 * Two Last.fm search types, TopAlbums being the zero default.
 */
namespace BackgroundSwitcher
{
	public enum LastFmSearchType
	{
		TopAlbums,
		RecentTracks
	}
}
