/*
 * Four orientation filters; LandscapeAndPortrait, valued zero, is the default.
 */
namespace BackgroundSwitcher 
{
		public enum PictureOrientation
		{
			LandscapeAndPortrait,
			LandscapeOnly,
			PortraitOnly,
			ChoosePerMonitor 
		}
}
