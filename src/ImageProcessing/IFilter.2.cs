using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;

namespace BackgroundSwitcher.ImageProcessing
{
    /// <summary>
    /// Both overloads return a new bitmap and leave the input unchanged.
    /// </summary>
    public interface IFilter
    {
        /// <param name="image">The image to be filtered</param>
        /// <returns>Returns a filtered copy of the input image</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        Bitmap Apply(Bitmap image);

        /// <param name="imageData">The image to be filtered</param>
        /// <returns>Returns a filtered copy of the input image</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        Bitmap Apply(BitmapData imageData);
    }
}
