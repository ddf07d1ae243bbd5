/*
 * Declares its own ToolTipIcon, which here shadows the imported Windows Forms one.
 */
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public enum ToolTipIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
