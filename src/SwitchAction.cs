/*
 * Direction of a switch: Next, the zero default, or Previous.
 */
namespace BackgroundSwitcher
{
    public enum SwitchAction
    {
        Next,
        Previous
    }
}
