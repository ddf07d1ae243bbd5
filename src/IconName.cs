/*
 * Six tray icon names covering paused, running, busy and update states.
 */
namespace BackgroundSwitcher
{
    public enum IconName
    {
        PausedUpdateIcon,
        PausedIcon,
        UpdateIcon,
        RunningIcon,
        BusyCancellableIcon,
        BusyIcon     
    }    
}
