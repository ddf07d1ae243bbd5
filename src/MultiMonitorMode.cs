/*
 * Four ways pictures are laid out across several monitors.
 */
namespace BackgroundSwitcher
{
		public enum MultiMonitorMode
		{
			SameImageForAll,
			OnePictureAcrossAll,
			DifferentPictureForEachScreen,
			SpecificMonitorOnly,
		}
}
