namespace BackgroundSwitcher
{
    /// <summary>
    /// Describes the actions BS takes when it's already running and something else tries to run it
    /// </summary>
    public enum AlreadyRunningBehaviour
    {
        /// <summary>
        /// Literally do nothing.
        /// </summary>
        DoNothing,
        /// <summary>
        /// Ask the user if they want to quit the other (assumed to be hung) process before starting a new one.
        /// </summary>
        AskToShowSettings,
        /// <summary>
        /// Immediately show the Settings window without asking the user.
        /// </summary>
        AlwaysShowSettings
    }
}
