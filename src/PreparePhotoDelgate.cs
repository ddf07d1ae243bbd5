namespace BackgroundSwitcher
{
    /// <summary>
    /// Callback handed a SwitchPhoto to act on; it returns nothing.
    /// </summary>
    public delegate void PreparePhotoDelgate(SwitchPhoto photo);
}
