/*
 * Two Pixabay adult content settings, Off being the zero default.
 */
namespace BackgroundSwitcher
{
	public enum PixabayAdultMode
	{
		Off,
		Strict
	}
}
