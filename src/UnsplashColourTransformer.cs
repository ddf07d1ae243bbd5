/*
 * Turns an UnsplashColour into either a label from the project resources for showing to the user
 * or a lowercase key for the Unsplash API's colour option. Both methods handle the same eleven
 * named colours, and each sends Any and any value outside that list to its Any result.
 */
using BackgroundSwitcher.Properties;

namespace BackgroundSwitcher
{
    public class UnsplashColourTransformer
    {
        /// <summary>
        /// The label for each colour is read from a Resources property of matching meaning, with
        /// BlackAndWhite shown using the Monochrome entry.
        /// </summary>
        public static string ForDisplay(UnsplashColour col)
        {
            switch (col)
            {
                case UnsplashColour.BlackAndWhite:
                    return Resources.Monochrome;
                case UnsplashColour.Black:
                    return Resources.Black;
                case UnsplashColour.White:
                    return Resources.White;
                case UnsplashColour.Yellow:
                    return Resources.Yellow;
                case UnsplashColour.Orange:
                    return Resources.Orange;
                case UnsplashColour.Red:
                    return Resources.Red;
                case UnsplashColour.Purple:
                    return Resources.Purple;
                case UnsplashColour.Magenta:
                    return Resources.Magenta;
                case UnsplashColour.Green:
                    return Resources.Green;
                case UnsplashColour.Teal:
                    return Resources.Teal;
                case UnsplashColour.Blue:
                    return Resources.Blue;
                // Any and values outside the listed colours both show the AnyOfThem label.
                case UnsplashColour.Any:
                default:
                    return Resources.AnyOfThem;
            }
        }

        /// <summary>
        /// Returns fixed literals, so the result does not depend on which resource strings are
        /// loaded; BlackAndWhite becomes "black_and_white" and Teal becomes "teal".
        /// </summary>
        public static string ForAPI(UnsplashColour col)
        {
            switch (col)
            {
                case UnsplashColour.BlackAndWhite:
                    return @"black_and_white";
                case UnsplashColour.Black:
                    return @"black";
                case UnsplashColour.White:
                    return @"white";
                case UnsplashColour.Yellow:
                    return @"yellow";
                case UnsplashColour.Orange:
                    return @"orange";
                case UnsplashColour.Red:
                    return @"red";
                case UnsplashColour.Purple:
                    return @"purple";
                case UnsplashColour.Magenta:
                    return @"magenta";
                case UnsplashColour.Green:
                    return @"green";
                case UnsplashColour.Teal:
                    return @"teal";
                case UnsplashColour.Blue:
                    return @"blue";
                // Any and unlisted values give string.Empty rather than null.
                case UnsplashColour.Any:
                default:
                    return string.Empty;
            }
        }
    }
}
