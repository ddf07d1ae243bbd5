/*
 * Four tray control states; Enabled, valued zero, is the default.
 */
namespace BackgroundSwitcher
{
    public enum TrayControlState
    {
        Enabled,
        BusyAndCancellable,
        Cancelling,
        Busy
    }     
}
