namespace BackgroundSwitcher
{
    /// <summary>
    /// The effect applied to the finished wallpaper: the ImageFilter setting without Random, with
    /// the same names, so ImageUtilities.CleanseFilter turns one into the other by name.
    /// </summary>
    public enum PostProcessEffect
    {
        None,
        Grayscale,
        Sepia,
        Desaturate,
        SoftenColours,
        Invert
    }
}
