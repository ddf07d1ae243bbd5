/*
 * Settable screen geometry: full bounds, working area and whether it is primary.
 */
using System;
using System.Drawing;

namespace BackgroundSwitcher
{
    public interface IScreen
    {
        Rectangle Bounds { get; set; }
        Boolean Primary { get; set; }
        Rectangle WorkingArea { get; set; }
    }
}
