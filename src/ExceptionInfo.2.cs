namespace BackgroundSwitcher
{
    /// <summary>
    /// An exception that gives hints about whether it's fatal or random and can be retried
    /// </summary>
    public interface ExceptionInfo
    {
        /// <summary>
        /// True for fatal exceptions, false for retryable exceptions
        /// </summary>
        bool IsFatal { get; }
    }
}
