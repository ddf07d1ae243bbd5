/*
 * Photo size choice, listed as Large, Medium and Thumbnail.
 */
namespace BackgroundSwitcher {
	public enum PicasaPhotoSize {
		Large,
		Medium,
		Thumbnail
	}
}
