/*
 * Screen geometry: full bounds, working area and whether it is primary.
 */
using System.Drawing;

namespace BackgroundSwitcher
{
    public interface IScreen
    {
        Rectangle Bounds { get; set; }
        bool Primary { get; set; }

        Rectangle WorkingArea { get; set; }
    }
}
