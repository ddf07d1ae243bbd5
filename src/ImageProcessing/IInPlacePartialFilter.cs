using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;

namespace BackgroundSwitcher.ImageProcessing
{
    /// <summary>
    /// Like IInPlaceFilter, but changes only the pixels inside the given rectangle.
    /// </summary>
    public interface IInPlacePartialFilter
    {
        /// <param name="image">The image to be filtered</param>
        /// <param name="rect">The region to apply the filter to</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void ApplyInPlace(Bitmap image, Rectangle rect);

        /// <param name="imageData">The image to be filtered</param>
        /// <param name="rect">The region to apply the filter to</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void ApplyInPlace(BitmapData imageData, Rectangle rect);
    }
}
