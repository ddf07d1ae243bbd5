/*
 * Supplies three fixed weights, summing to 1.0, to the Grayscale base.
 */
namespace BackgroundSwitcher.ImageProcessing
{
    internal sealed class GrayscaleBT709 : Grayscale
    {

        public GrayscaleBT709() : base(0.2125, 0.7154, 0.0721)
        {
        }
    }
}
