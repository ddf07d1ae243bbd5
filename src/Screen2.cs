/*
 * Describes monitors as mutable IScreen objects and builds the list of all screens from Windows
 * Forms. AllScreens copies each system Screen into a Screen2, can shift every rectangle so the
 * leftmost and topmost edges sit at zero, and returns a fresh array on each call. LegacyAllScreens
 * can make the framework refresh its screen list and flags a background redraw when the monitor
 * count changes between calls. PrimaryScreen goes through AllScreens, so every call re-reads the
 * system state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using Screen = System.Windows.Forms.Screen;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace BackgroundSwitcher
{
    public class Screen2 : IScreen
    {
        /// <summary>
        /// Setters exist so AllScreens can offset bounds and working area in place after copying
        /// them from a Screen.
        /// </summary>
        private Rectangle _bounds;
        private bool _primary;
        private Rectangle _working_area;

        public Screen2(Rectangle bounds, Rectangle working_area, bool primary)
        {
            _bounds = bounds;
            _working_area = working_area;
            _primary = primary;
        }

        public Screen2(Screen screen)
        {
            _bounds = screen.Bounds;
            _working_area = screen.WorkingArea;
            _primary = screen.Primary;
        }

        public Rectangle Bounds
        {
            get => _bounds;
            set => _bounds = value;
        }

        public Boolean Primary
        {
            get => _primary;
            set => _primary = value;
        }

        public Rectangle WorkingArea
        {
            get => _working_area;
            set => _working_area = value;
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public static Rectangle VirtualScreen => SystemInformation.VirtualScreen;

        public static int MonitorCount => SystemInformation.MonitorCount;

        /// <summary>
        /// -1 means no count has been taken yet, so the first call never flags a redraw.
        /// </summary>
        private static int _screen_count = -1;

        public static IScreen[] AllScreens
        {
            get
            {
                var return_value = new List<IScreen>();
                Screen[] all_screens = LegacyAllScreens;
                if (all_screens != null)
                    foreach (var screen in all_screens)
                    {
                        return_value.Add(new Screen2(screen));
                    }

                // On Windows 8 and above the setting's meaning is inverted, so the shift happens
                // by default there and enabling the option turns it off.
                bool force_left_most_screen_to_zero_zero = Globals.Settings.force_leftmost_monitor_to_zero_zero;

                if (Globals.Windows8OrAbove)
                {
                    force_left_most_screen_to_zero_zero = !force_left_most_screen_to_zero_zero;
                }

                // Only with more than one screen; a single monitor is left as reported.
                if (force_left_most_screen_to_zero_zero && return_value.Count > 1)
                {
                    // Find leftmost, and topmost monitors
                    int extra_x_offset = 0;
                    // Both offsets start at zero, so only negative coordinates move anything; if
                    // every screen starts at or past the origin, the offsets stay zero.
                    int extra_y_offset = 0;

                    foreach (var screen in return_value)
                    {
                        if (screen.Bounds.Left < extra_x_offset)
                        {
                            extra_x_offset = screen.Bounds.Left;
                        }
                        if (screen.Bounds.Top < extra_y_offset)
                        {
                            extra_y_offset = screen.Bounds.Top;
                        }
                    }

                    // Example: screens at (-1920, -200) and (0, 0) give minimums -1920 and -200,
                    // negated to +1920 and +200, moving them to (0, 0) and (1920, 200).
                    extra_x_offset = -extra_x_offset;
                    extra_y_offset = -extra_y_offset;

                    // Rectangle is a struct, so each is copied out, offset and written back
                    // through the setter; the working area moves by the same amount to keep its
                    // position relative to the bounds.
                    foreach (var screen in return_value)
                    {
                        Rectangle bounds = screen.Bounds;
                        bounds.Offset(extra_x_offset, extra_y_offset);
                        screen.Bounds = bounds;

                        Rectangle working_area = screen.WorkingArea;
                        working_area.Offset(extra_x_offset, extra_y_offset);
                        screen.WorkingArea = working_area;
                    }
                }

                return return_value.ToArray();
            }
        }

        public static IScreen PrimaryScreen
        {
            get
            {
                foreach (var screen in AllScreens)
                    if (screen.Primary)
                        return screen;
                // Reached when no screen reports itself as primary.
                throw new NullReferenceException();
            }
        }

        public static Rectangle GetWorkingArea(Rectangle working_area)
        {
            return Screen.GetWorkingArea(working_area);
        }

        private static Screen[] LegacyAllScreens
        {
            get
            {
                // do a form on display change event ping
                if (Globals.Settings.recount_monitors_every_time && MonitorCount > 1)
                {
                    try
                    {
                        // Invokes the non-public static OnDisplaySettingsChanging member of Screen
                        // through reflection with two null arguments; a MissingMethodException,
                        // thrown when no such member exists, is ignored and the list is read as
                        // is.
                        typeof(Screen).InvokeMember("OnDisplaySettingsChanging",
                                                        BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Static,
                                                        null, null, new object[2], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (MissingMethodException)
                    {
                        // ignored
                    }
                }

                Screen[] all_screens = Screen.AllScreens;
                int screen_count = 0;
                if (all_screens != null)
                    screen_count = all_screens.Length;

                // A change against the previous call's count sets the redraw flag; a flag that is
                // already set is left alone.
                if (_screen_count != -1 && _screen_count != screen_count && !Globals.BackgroundRedrawRequired)
                    Globals.BackgroundRedrawRequired = true;

                _screen_count = screen_count;

                return all_screens;
            }
        }
    }
}
