/*
 * Three OneDrive photo sizes, largest first, so Large equals 0.
 */
namespace BackgroundSwitcher
{
	public enum OneDrivePhotoSize
	{
		Large,
		Medium,
		Thumbnail
	}
	
}
