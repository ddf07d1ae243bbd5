using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;

namespace BackgroundSwitcher.ImageProcessing
{
    /// <summary>
    /// Unlike IFilter, these overloads change the passed image and return nothing.
    /// </summary>
    public interface IInPlaceFilter
    {
        /// <param name="image">The image to be filtered</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void ApplyInPlace(Bitmap image);

        /// <param name="imageData">The image to be filtered</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void ApplyInPlace(BitmapData imageData);
    }
}
