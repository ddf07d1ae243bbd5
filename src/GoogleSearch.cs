/*
 * Enumerations for Google image search options: photo size, adult-content filtering, dominant
 * colour and whether a specific size is requested.
 */
namespace BackgroundSwitcher {

    public enum GoogleImagePhotoSize {
        Large = 0,
        Medium
    }

    public enum GoogleAdultMode {
        Off = 0,
        Moderate,
        Strict
    }

    public enum GoogleSearchColour {
        Any = 0,
        Black,
        Blue,
        Brown,
        Gray,
        Green,
        Orange,
        Pink,
        Purple,
        Red,
        Teal,
        White,
        Yellow
    }

    public enum GoogleSizeMode {
        Any = 0,
        Specific
    }

}
