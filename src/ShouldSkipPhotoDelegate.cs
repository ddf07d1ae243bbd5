/*
 * Predicate over a SwitchPhoto; a true result marks it to skip.
 */
namespace BackgroundSwitcher
{
    public delegate bool ShouldSkipPhotoDelegate(SwitchPhoto photo);
}
