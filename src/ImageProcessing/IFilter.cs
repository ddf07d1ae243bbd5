using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;

namespace BackgroundSwitcher.ImageProcessing
{
    /// <summary>
    /// Filter interface which provides typical image processing routines
    /// and exposes an interface for applying these to the image.
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// Apply the filter to a Bitmap image.
        /// </summary>
        /// <param name="image">Bitmap image.</param>
        /// <returns>A bitmap containing the result of the filtered image.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        Bitmap Apply(Bitmap image);

        /// <summary>
        /// Apply the filter to a Bitmap image.
        /// </summary>
        /// <param name="imageData">Bitmap image.</param>
        /// <returns>A bitmap containing the result of the filtered image.</returns>
        /// <remarks>
        /// This version of the method works on top of unmanaged memory, allowing to
        /// avoid double memory copying if image is already locked.
        /// </remarks>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        Bitmap Apply(BitmapData imageData);
    };

    /// <summary>
    /// Inplace filter interface to provide the same routine
    /// for managed .NET objects as the IFilter interface but
    /// without the creation of a new image.
    /// </summary>
    public interface IInPlaceFilter
    {
        /// <summary>
        /// Apply the filter to a Bitmap image.
        /// </summary>
        /// <param name="image">Bitmap image to apply filter to.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void ApplyInPlace(Bitmap image);

        /// <summary>
        /// Apply the filter to a Bitmap image.
        /// </summary>
        /// <param name="imageData">Bitmap image.</param>
        /// <remarks>
        /// This version of the method works on top of unmanaged memory, allowing to avoid
        /// double memory copying if image is already locked.
        /// </remarks>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void ApplyInPlace(BitmapData imageData);
    };

    /// <summary>
    /// Inplace partial filter interface to provide the partial filter
    /// routine for managed .NET objects.
    /// </summary>
    public interface IInPlacePartialFilter
    {
        /// <summary>
        /// Apply the filter to a Bitmap image.
        /// </summary>
        /// <param name="image">
        /// Source image data to apply filter to.
        /// </param>
        /// <param name="rect">
        /// Image rectangle to apply filter to.
        /// </param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void ApplyInPlace(Bitmap image, Rectangle rect);

        /// <summary>
        /// Apply the filter to a Bitmap image.
        /// </summary>
        /// <param name="imageData">
        /// Source image data to apply filter to.  
        /// </param>
        /// <param name="rect">
        /// Image rectangle to apply filter to.
        /// </param>
        /// <remarks>
        /// This version of the method works on top of unmanaged memory, allowing to avoid
        /// double memory copying if image is already locked.
        /// </remarks>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void ApplyInPlace(BitmapData imageData, Rectangle rect);
    };
}
