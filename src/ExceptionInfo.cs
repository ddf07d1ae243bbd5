namespace BackgroundSwitcher
{
    /// <summary>
    /// Interface for the exception form's exception info, to get round 'InternalsVisibleTo' issue
    /// </summary>
    public interface ExceptionInfo
    {
        /// <summary>
        /// Exposes only a getter, so callers can read fatality but not change it.
        /// </summary>
        bool IsFatal { get; }
    }
}
