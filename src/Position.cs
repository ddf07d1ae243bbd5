/*
 * Wallpaper layouts, named in lowercase, plus a separate enum of five screen anchor points.
 */
namespace BackgroundSwitcher
{
        /// <summary>
        /// Eleven layouts; stretch is 0 and the default, random is 10.
        /// </summary>
        public enum Position
		{
		    stretch,
            center,
		    tile,
            scale,
            overscale,
            thumbnailmosaic,
            fourpicmontage,
            polaroidpile,
            postcardpile,
            collage,
            random
		}
		
		/// <summary>
		/// Anchor points for placing content: four corners and Center.
		/// </summary>
		public enum ScreenPosition
		{
			TopLeft,
			TopRight,
			BottomLeft,
			BottomRight,
			Center
		}
}
