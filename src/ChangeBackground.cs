/*
 * Builds a desktop wallpaper from the current pictures and hands it to Windows. NewBackground
 * loads each source into BackgroundPictures.Current, then either sets the first file directly for
 * tile or composes a virtual-screen-sized bitmap according to Globals.Settings.multi_monitor_mode,
 * optionally post-processes it, saves it to Globals.ActiveBackground and applies that file.
 * SetBackground chooses between an immediate SystemParametersInfo call, a transition process on
 * Vista and ActiveDesktopSetter on Windows 7 and later. Each monitor's area is drawn by
 * DrawScreenOnWallpaper through ResizeImageForScreen, which adds info text and calendars.
 * NewBackgroundFromMain overrides monitor settings for one call and restores them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Win32;

namespace BackgroundSwitcher
{
    public class ChangeBackground
    {
        /// <summary>
        /// Selects tile in the registry, then sets the wallpaper path to an empty string; the flags
        /// write the change to the user profile and broadcast it to running windows.
        /// </summary>
        public static void SetBackgroundToNone()
        {
            SetDesktopDisplayMode(Position.tile);
            WinAPI.SystemParametersInfo(WinAPI.SPI.SPI_SETDESKWALLPAPER, 0, "", (WinAPI.SPIF.SPIF_UPDATEINIFILE | WinAPI.SPIF.SPIF_SENDCHANGE));
        }

        /// <summary>
        /// Chooses how the wallpaper file is applied. The immediate path is taken when the change
        /// is abrupt, transitions are disabled, the system is older than Vista, or it is Vista
        /// without Aero; otherwise a platform-specific transition is tried, falling back to the
        /// immediate path when it cannot run.
        /// </summary>
        private static void SetBackground(string background, bool abrupt, Position position)
        {
            //mark the wallpaper as abrupt if we're on a platform that can't fade (but can do transitions)
            if ((Globals.Windows7OrAbove && Globals.Settings.refresh_with_transition_on_win7_and_above) && (abrupt))
            {
                // Example: on Windows 7 with refresh_with_transition_on_win7_and_above set, a call
                // with abrupt true continues as abrupt false, so with desktop_transition on it
                // reaches ActiveDesktopSetter instead of the immediate path.
                abrupt = false;
            }

            if ((abrupt || (!Globals.Settings.desktop_transition)) || (Globals.Settings.desktop_transition && (!Globals.WinVistaOrAbove)) || ((Globals.Settings.desktop_transition) && (Globals.WinVista && !Globals.AeroActive)))
            {
                SetBackgroundActual(background, position);
            }
            else
            {
                // On Vista the transition runs in another instance of this executable, started
                // with /transition, the quoted file path and the position name, and given
                // desktop_transition_timeout_in_seconds to finish.
                if (Globals.WinVista)
                {
                    //run a new instance of this app to handle the transition for vista
                    if (!Utilities.RunCommand(System.Windows.Forms.Application.ExecutablePath, string.Format(CultureInfo.InvariantCulture,"/transition \"{0}\" {1}", background, position.ToString()), Globals.Settings.desktop_transition_timeout_in_seconds))
                    {
                        SetBackgroundActual(background, position); //just do it abrupt if the transition process fails
                    }
                }
                else if (Globals.Windows7OrAbove)
                {
                    // Only ActiveDesktopSetterException falls back to the immediate path; any
                    // other exception from the setter reaches the caller.
                    try
                    {
                        ActiveDesktopSetter ads = new ActiveDesktopSetter();
                        ads.SetBackground(background, position);
                    }
                    catch (ActiveDesktopSetterException)
                    {
                        SetBackgroundActual(background, position);
                    }
                }
                else
                {
                    // Reached only when the platform counts as Vista or above but neither WinVista
                    // nor Windows7OrAbove is set.
                    SetBackgroundActual(background, position);
                }
            }
        }

        /// <summary>
        /// Applies the wallpaper file at once: registry style first, an optional switch to no
        /// wallpaper, then SPI_SETDESKWALLPAPER with the path. Every transition route in
        /// SetBackground falls back to this method.
        /// </summary>
        internal static void SetBackgroundActual(string background, Position position)
        {
            SetDesktopDisplayMode(position); //need to set the desktop display mode first or windows can resize the wallpaper again after we tell it not to
            if (Globals.Settings.set_background_to_none_before_switching)
            {
                SetBackgroundToNone(); //this should get around the issue with 64-bit wallpapers and the navigation bar in vista64
            }
            WinAPI.SystemParametersInfo(WinAPI.SPI.SPI_SETDESKWALLPAPER, 0, background, (WinAPI.SPIF.SPIF_UPDATEINIFILE | WinAPI.SPIF.SPIF_SENDCHANGE));
        }

        //clears the active background
        public static void ClearBackground()
        {
            //get the colour from the desktop
            using (Image i = new Bitmap(100, 100))
            {
                // A 100x100 bitmap filled with the desktop colour; it is applied with
                // Position.tile, so Windows repeats it across the desktop and the small size is
                // enough for a plain colour.
                using (Graphics g = Graphics.FromImage(i))
                {
                    ImageUtilities.SetDrawingQuality(g);
                    Color desktop_colour = ImageUtilities.GetDesktopColour();
                    using (SolidBrush b = new SolidBrush(desktop_colour))
                    {
                        g.FillRectangle(b, 0, 0, i.Width, i.Height);
                    }
                }
            
                // The image is written to the shared active background file before SetBackground
                // reads that path; abrupt is false, so a transition may be used.
                SaveActiveBackground(i);
                SetBackground(Globals.ActiveBackground, false, Position.tile);
            }
        }

        //saves the active background, handling external exc
        private static void SaveActiveBackground(Image image)
        {
            // The image is saved at quality 100 in Globals.ActiveBackgroundFormat. A GDI+
            // ExternalException is retried once after five seconds, and a second failure
            // propagates to the caller.
            try
            {
                ImageUtilities.SaveImage(image, Globals.ActiveBackground, Globals.ActiveBackgroundFormat, 100);
            }
            catch (ExternalException)
            {
                Thread.Sleep(5000); // 5 seconds
                ImageUtilities.SaveImage(image, Globals.ActiveBackground, Globals.ActiveBackgroundFormat, 100);
            }
        }

        //do whatever needs doing to make a new background from an image on disk.  This is main as it expects the first spot in the settings table and just changes that.
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void NewBackgroundFromMain(string file, Position position, int? monitor)
        {
            //first clear everything except main
            BackgroundSwitcherSettingsPicture newPic = new BackgroundSwitcherSettingsPicture();
            // The single picture that replaces the current set; its position comes from the
            // caller.
            newPic.Location = file;
            newPic.position = position;

            // Current and Previous are swapped and Current emptied; NewBackground refills Current
            // from the new file.
            BackgroundPictures.Swap(BackgroundPictures.Current, BackgroundPictures.Previous);
            BackgroundPictures.Current.Clear();
            

            // The old array becomes Globals.PreviousPictures and CurrentPictures becomes a
            // one-element array, which the NewBackground overload below reads as its picture list.
            Globals.PreviousPictures = Globals.CurrentPictures;
            List<BackgroundSwitcherSettingsPicture> new_pictures = new List<BackgroundSwitcherSettingsPicture>();
            new_pictures.Add(newPic);
            Globals.CurrentPictures = new_pictures.ToArray();
            // The monitor settings are saved so a requested monitor can override them for this
            // call only; the finally block restores them even when NewBackground throws.
            MultiMonitorMode old_mode = Globals.Settings.multi_monitor_mode;
            int monitor_to_draw = Globals.Settings.monitor_to_draw_on;

            if (monitor != null)
            {
                // A monitor number, counted from 1, switches to SpecificMonitorOnly, so only that
                // screen shows the file and the others get plain filler.
                Globals.Settings.multi_monitor_mode = MultiMonitorMode.SpecificMonitorOnly;
                Globals.Settings.monitor_to_draw_on = (int)monitor;
            }   
            // Temp carries the file path as the alternate location; with one path for one picture,
            // NewBackground loads from it and clears Temp in its own finally.
            BackgroundPictures.Temp.Clear();
            BackgroundPictures.Temp.Add(newPic.Location, false);
            try
            {
                // show_info is false, so no picture info text is drawn for this call.
                NewBackground(BackgroundPictures.Temp, false);
            }
            finally
            {
                Globals.Settings.multi_monitor_mode = old_mode;
                Globals.Settings.monitor_to_draw_on = monitor_to_draw;
            }
        }

        //make a new background, optionally with alternate locations from flickr
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static void NewBackground(BackgroundPicturesFolder alternate_locations, bool show_info)
        {
            // Uses Globals.CurrentPictures and passes abrupt as false.
            NewBackground(Globals.CurrentPictures, alternate_locations, show_info, false);
        }

        /// <summary>
        /// Same as the overload above, except that the caller decides whether the change is abrupt.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static void RefreshBackground(BackgroundPicturesFolder alternate_locations, bool show_info, bool abrupt)
        {
            NewBackground(Globals.CurrentPictures, alternate_locations, show_info, abrupt);
        }

        //make a new background, optionally with alternate locations from flickr
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private static void NewBackground(BackgroundSwitcherSettingsPicture[] pictures, BackgroundPicturesFolder alternate_locations, bool show_info, bool abrupt)
        {
            // The check sits outside the try, so this message reaches the caller as it is, not
            // wrapped in GenericFailedToSwitchMessage.
            if (pictures == null || pictures.Length == 0)
            {
                throw new SwitcherException(Resources.NoCurrentPicture);
            }

            try
            {
                //if we don't have a position to use, just use scaled
                foreach (BackgroundSwitcherSettingsPicture picture in pictures)
                {
                    // Positions that IsSingleBackgroundMode rejects are overwritten with scale on
                    // the picture objects themselves, so the change remains in the array the
                    // caller passed, such as Globals.CurrentPictures.
                    if (!Utilities.IsSingleBackgroundMode(picture.position))
                    {
                       //default all unknown positions to scaled
                        picture.position = Position.scale;
                    }
                }

                // Alternate paths replace the stored locations only when there is at least one per
                // picture; for example, two pictures with a single alternate path fall back to the
                // stored locations.
                bool use_alternate_locations = ((alternate_locations != null) && (alternate_locations.Pictures.Count >= pictures.Length));

                // Each source is reloaded and added to Current with the .bmp extension and Bmp
                // format; later steps read them back by index through Current.Pictures, so
                // Pictures[i] pairs with pictures[i].
                BackgroundPictures.Current.Clear();
                int count = pictures.Length;
                for (int i = 0; i < count; i++)
                {
                    //load the pictures into memory
                    string file = use_alternate_locations ? alternate_locations.Pictures[i] : pictures[i].Location;
                    using (Image img = ImageUtilities.GetImageFromFile(file))
                    {
                            BackgroundPictures.Current.Add(img, ".bmp", ImageFormat.Bmp);
                    }
                }

                // full_screen sizes the composite bitmap; screens supplies each monitor's bounds,
                // working area and primary flag.
                Rectangle full_screen = Screen2.VirtualScreen;
                IScreen[] screens = Screen2.AllScreens;
                //are we just doing center/tile, then we can bypass all the fancy stuff
                if (pictures[0].position == Position.tile)
                {
                    // Tile takes a shortcut: the first loaded file is applied as it is, with no
                    // composite, no post-processing effect and no logon background update.
                    SetBackground(BackgroundPictures.Current.Pictures[0], abrupt, Globals.Settings.default_desktop_display_mode);
                }
                else
                {
                    // The composite spans the whole virtual screen and starts filled with the
                    // desktop colour, so any area no monitor covers shows that colour.
                    using (Image active = new Bitmap(full_screen.Width, full_screen.Height))
                    {
                        using (Graphics g = Graphics.FromImage(active))
                        {
                            ImageUtilities.SetDrawingQuality(g);
                            Color desktop_colour = ImageUtilities.GetDesktopColour();
                            using (SolidBrush desktop = new SolidBrush(desktop_colour))
                            {
                                g.FillRectangle(desktop, 0, 0, active.Width, active.Height);
                            }

                            //for the no draw zones, only do the first picture on the first screen
                            if (Screen2.MonitorCount == 1)
                            {
                                // One monitor: the auto background colour fills the primary
                                // screen's rectangle, the first picture is resized over it with
                                // primary_screen true so a calendar may be drawn, and the no-draw
                                // zones for screen 1 are drawn last so they sit on top of the
                                // picture.
                                using (Image i2 = ImageUtilities.GetImageFromFile(BackgroundPictures.Current.Pictures[0]))
                                {
                                    IScreen screen = Screen2.PrimaryScreen;
                                    Color auto_bg = AutoBackground(i2, new Rectangle(screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width, screen.Bounds.Height), g);
                                    using (Image resized = ResizeImageForScreen(i2, screen.Bounds.Width, screen.Bounds.Height, pictures[0].position, (show_info ? pictures[0].Info : ""), true, screen.WorkingArea))
                                    {
                                        g.DrawImage(resized, screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width, screen.Bounds.Height);
                                    }
                                    ImageUtilities.DrawNoDrawZones(g, 1, auto_bg);
                                }
                            }
                            else if ((Globals.Settings.multi_monitor_mode == MultiMonitorMode.OnePictureAcrossAll) && (Screen2.MonitorCount > 1))
                            {
                                // One picture across all monitors: the picture's base colour fills
                                // the whole composite, then the picture is resized once to the
                                // virtual screen size, with primary_screen false, before being cut
                                // into one slice per monitor.
                                using (Image i2 = ImageUtilities.GetImageFromFile(BackgroundPictures.Current.Pictures[0]))
                                {
                                    Color auto_bg = ImageUtilities.GetBaseColour(i2 as Bitmap);
                                    ImageUtilities.AutoBackground(i2, new Rectangle(0, 0, active.Width, active.Height), g, auto_bg);
                                    using (Image i3 = ResizeImageForScreen(i2, full_screen.Width, full_screen.Height, pictures[0].position, (show_info ? pictures[0].Info : ""), false, full_screen))
                                    {
                                        //work out the top left corner so we can get the origin right
                                        int left = 0;
                                        // left and top become the smallest screen origin, starting
                                        // from 0 so that only negative origins count. Example:
                                        // monitors at x=-1920 and x=0 give left=-1920, so the
                                        // monitor at x=0 takes its slice from x=1920 of the
                                        // resized picture.
                                        int top = 0;
                                        foreach (Screen2 screen in screens)
                                        {
                                            if (screen.Bounds.Left < left)
                                            {
                                                left = screen.Bounds.Left;
                                            }

                                            if (screen.Bounds.Top < top)
                                            {
                                                top = screen.Bounds.Top;
                                            }
                                        }

                                        //loop around all the screens
                                        int i = 1;
                                        foreach (Screen2 screen in screens)
                                        {
                                            int width = screen.Bounds.Width;
                                            Rectangle bounds = screen.Bounds;
                                            using (Image new_screen = new Bitmap(width, bounds.Height))
                                            {
                                                using (Graphics screen_graphics = Graphics.FromImage(new_screen))
                                                {
                                                    ImageUtilities.SetDrawingQuality(screen_graphics);
                                                    // Copies this monitor's part of the resized picture,
                                                    // offset by the leftmost and topmost origin, into a
                                                    // bitmap of the monitor's own size.
                                                    screen_graphics.DrawImage(i3, new Rectangle(0, 0, screen.Bounds.Width, screen.Bounds.Height), screen.Bounds.Left - left, screen.Bounds.Top - top, screen.Bounds.Width, screen.Bounds.Height, GraphicsUnit.Pixel);
                                                }

                                                // Every slice gets the same auto_bg; i numbers the
                                                // monitors from 1 for the no-draw zones.
                                                DrawScreenOnWallpaper(screen, i, new_screen, full_screen, g, pictures[0], show_info, auto_bg);
                                                i++;
                                            }
                                        }
                                    }
                                }
                            }
                            else if ((Globals.Settings.multi_monitor_mode == MultiMonitorMode.SpectrumAcrossAll) || (Globals.Settings.multi_monitor_mode == MultiMonitorMode.SameImageForAll))
                            {
                                // Both modes put the first picture on each monitor separately,
                                // numbering monitors from 1; nothing in this method treats the two
                                // modes differently.
                                using (Image i2 = ImageUtilities.GetImageFromFile(BackgroundPictures.Current.Pictures[0]))
                                {
                                    int screen_number = 1;
                                    foreach (Screen2 screen in screens)
                                    {
                                        DrawScreenOnWallpaper(screen, screen_number, i2, full_screen, g, pictures[0], show_info);
                                        screen_number++;
                                    }
                                }
                            }
                            else
                            {
                                //different pictures for each monitor...
                                if (Globals.Settings.multi_monitor_mode == MultiMonitorMode.DifferentPictureForEachScreen)
                                {
                                    // i cycles through the loaded pictures and wraps to 0 at
                                    // count; for example, three monitors and two pictures get
                                    // pictures 0, 1 and 0, each with its own position and info
                                    // text.
                                    int i = 0;
                                    int screen_number = 1;
                                    foreach (Screen2 screen in screens)
                                    {
                                        if (i == count)
                                        {
                                            i = 0;
                                        }
                                        using (Image i2 = ImageUtilities.GetImageFromFile(BackgroundPictures.Current.Pictures[i]))
                                        {
                                            DrawScreenOnWallpaper(screen, screen_number, i2, full_screen, g, pictures[i], show_info);
                                            screen_number++;
                                        }
                                        i++;
                                    }

                                }
                                else if (Globals.Settings.multi_monitor_mode == MultiMonitorMode.SpecificMonitorOnly)
                                {
                                    // Filler for the monitors that are not chosen: a 3000x3000
                                    // bitmap of the desktop colour, or of the first picture's base
                                    // colour when multi_monitor_respect_auto_colour and
                                    // auto_background_colour are both set.
                                    using (Image x = new Bitmap(3000, 3000))
                                    {
                                        using (Graphics gfx = Graphics.FromImage(x))
                                        {
                                            ImageUtilities.SetDrawingQuality(gfx);
                                            Color bg_colour = desktop_colour;
                                            if ((Globals.Settings.multi_monitor_respect_auto_colour) && (Globals.Settings.auto_background_colour))
                                            {
                                                using (Image i2 = ImageUtilities.GetImageFromFile(BackgroundPictures.Current.Pictures[0]))
                                                            {
                                                                bg_colour = ImageUtilities.GetBaseColour(i2 as Bitmap);
                                                            }
                                            }
                                            using (SolidBrush desktop_bg = new SolidBrush(bg_colour))
                                            {
                                                gfx.FillRectangle(desktop_bg, 0, 0, x.Width, x.Height);
                                            }
                                            BackgroundSwitcherSettingsPicture picture = new BackgroundSwitcherSettingsPicture();
                                            // The filler is drawn with overscale through a fresh
                                            // picture entry and with show_info false.
                                            picture.position = Position.overscale;

                                            for (int i = 0; i < screens.Length; i++)
                                            {
                                                IScreen screen = screens[i];
                                                if (i == Globals.Settings.monitor_to_draw_on-1) //-1 as monitors are numbered from 1!
                                                {
                                                    using (Image i2 = ImageUtilities.GetImageFromFile(BackgroundPictures.Current.Pictures[0]))
                                                    {
                                                        DrawScreenOnWallpaper(screen, i + 1, i2, full_screen, g, pictures[0], show_info);
                                                    }
                                                }
                                                else
                                                {
                                                    // Filler monitors get screen number 0, while the
                                                    // chosen one gets its 1-based number. Example:
                                                    // monitor_to_draw_on 2 on three monitors puts the
                                                    // picture on screens[1] and filler on screens[0] and
                                                    // screens[2]; a value of 0 or above the monitor
                                                    // count leaves every monitor with filler.
                                                    DrawScreenOnWallpaper(screen, 0, x, full_screen, g, picture, false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The effect is applied to a new image; if producing or saving it throws
                        // for any reason, the plain composite is saved instead.
                        if (Globals.CurrentPostProcessEffect != PostProcessEffect.None)
                        {
                            try
                            {
                                using (Image final = ImageUtilities.ProcessImage(active, Globals.CurrentPostProcessEffect))
                                {
                                    SaveActiveBackground(final);
                                }
                            }
                            catch
                            {
                                //if the post-processed image can't be produced, then just fallback to the standard image
                                SaveActiveBackground(active);
                            }
                        }
                        else
                        {
                            SaveActiveBackground(active);
                        }
                        
                        // The saved file, not the in-memory composite, is what gets applied, using
                        // default_desktop_display_mode and the caller's abrupt flag.
                        SetBackground(Globals.ActiveBackground, abrupt, Globals.Settings.default_desktop_display_mode);
                        if (Globals.Settings.set_logon_background)
                        {
                            // The logon screen is given Current, the loaded source pictures, not
                            // the composite.
                            LogonScreen.Set(BackgroundPictures.Current);
                        }
                    }
                }
            }
            catch (OutOfMemoryException e)
            {
                // The UnsupportedPixelFormat message names pictures[0].Location, whichever picture
                // raised the OutOfMemoryException.
                throw new SwitcherException(e.Message, String.Format(CultureInfo.CurrentCulture, Resources.UnsupportedPixelFormat, pictures[0].Location), e);
            }
            catch (FileNotFoundException e)
            {
                //The information that the caller needs is in InnerException.  We propagate it, and until it gets
                //back to the external caller, add to the Message so the end-user can read it.
                string fnfMessage = String.Format(CultureInfo.CurrentCulture, Resources.FileNotFoundError, e.Message);

                throw new SwitcherException(fnfMessage, e);
            }
            catch (Exception e)
            {
                //The information that the caller needs is in InnerException.  We propagate it, and until it gets
                //back to the external caller, add to the Message so the end-user can read it.
                throw new SwitcherException(String.Format(CultureInfo.CurrentCulture, Resources.GenericFailedToSwitchMessage, e.Message), e);
            }
            finally
            {
                // Temp is cleared whether switching succeeded or failed, so alternate paths from
                // NewBackgroundFromMain are not reused by a later call.
                BackgroundPictures.Temp.Clear();
            }
        }

        /// <summary>
        /// Overload with no preset colour; the result is whatever ImageUtilities.AutoBackground
        /// returns.
        /// </summary>
        private static Color AutoBackground(Image image, Rectangle bounds, Graphics graphics)
        {
            return ImageUtilities.AutoBackground(image, bounds, graphics, null);
        }

        private static void DrawScreenOnWallpaper(IScreen screen, int screen_number, Image source_image, Rectangle full_screen, Graphics graphics, BackgroundSwitcherSettingsPicture picture, bool show_info)
        {
            DrawScreenOnWallpaper(screen, screen_number, source_image, full_screen, graphics, picture, show_info, null);
        }

        /// <summary>
        /// Paints one monitor's area of the composite. The auto colour fills the monitor bounds,
        /// the source is resized to the monitor with info text and possibly a calendar, depending
        /// on the screen's primary flag, the no-draw zones are drawn on that resized copy, and the
        /// copy is drawn at the monitor's bounds.
        /// </summary>
        private static void DrawScreenOnWallpaper(IScreen screen, int screen_number, Image source_image, Rectangle full_screen, Graphics graphics, BackgroundSwitcherSettingsPicture picture, bool show_info, Color? background_colour)
        {
            //work out the background colour to use for the monitor
            Color auto_bg = ImageUtilities.AutoBackground(source_image, screen.Bounds, graphics, background_colour);

            //make this the same size as the screen
            using (Image i2 = ResizeImageForScreen(source_image, screen.Bounds.Width, screen.Bounds.Height, picture.position, show_info ? picture.Info : "", screen.Primary, screen.WorkingArea))
            {
                using (Graphics i2g = Graphics.FromImage(i2))
                {
                    ImageUtilities.SetDrawingQuality(i2g);
                    ImageUtilities.DrawNoDrawZones(i2g, screen_number, auto_bg);
                    graphics.DrawImage(i2, screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width, screen.Bounds.Height);
                    // A monitor left of or above the virtual-screen origin lies partly outside the
                    // composite, whose pixels start at 0,0, so copies shifted by the virtual
                    // screen's width or height are also drawn. Example: a 1280-wide monitor at
                    // x=-1280 on a 3200-wide virtual screen is also drawn at x=1920.
                    if ((screen.Bounds.Left < 0) || (screen.Bounds.Top < 0))
                    {
                        ImageUtilities.DrawNoDrawZones(i2g, screen_number, auto_bg);
                        int left = screen.Bounds.Left;
                        int top = screen.Bounds.Top;

                        if (left < 0)
                        {
                            AutoBackground(source_image, new Rectangle(left + full_screen.Width, top, screen.Bounds.Width, screen.Bounds.Height), graphics);
                            graphics.DrawImage(i2, left + full_screen.Width, top, screen.Bounds.Width, screen.Bounds.Height);
                        }

                        if (top < 0)
                        {
                            AutoBackground(source_image, new Rectangle(left, top + full_screen.Height, screen.Bounds.Width, screen.Bounds.Height), graphics);
                            graphics.DrawImage(i2, left, top + full_screen.Height, screen.Bounds.Width, screen.Bounds.Height);
                        }

                        // When both left and top are negative, a third copy goes diagonally to the
                        // bottom-right.
                        if ((left < 0) && (top < 0))
                        {
                            AutoBackground(source_image, new Rectangle(left + full_screen.Width, top + full_screen.Height, screen.Bounds.Width, screen.Bounds.Height), graphics);
                            graphics.DrawImage(i2, left + full_screen.Width, top + full_screen.Height, screen.Bounds.Width, screen.Bounds.Height);
                        }
                    }
                }
            }
        }

        //Set the registry entries relating to the desktop display mode
        public static void SetDesktopDisplayMode(Position position)
        {
             //set the right key so that center and tile appear correctly
            try
            {
                // CreateSubKey opens HKCU\Control Panel\Desktop, creating it if absent. Any
                // exception from the registry is swallowed, so the wallpaper call that follows
                // still runs.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop");
                if (key != null)
                {
                    // Values are written as strings: center gives TileWallpaper 0 and
                    // WallpaperStyle 0, tile gives 1 and 0, stretch gives 0 and 2, and every other
                    // position keeps the defaults 0 and 2.
                    string TileWallpaper = "0";
                    string wallpaperStyle = "2"; //4 is span
                    switch (position)
                    {
                        case Position.center:
                            TileWallpaper = "0";
                            wallpaperStyle = "0";
                            break;
                        case Position.tile:
                            TileWallpaper = "1";
                            wallpaperStyle = "0";
                            break;
                        case Position.stretch:
                            TileWallpaper = "0";
                            wallpaperStyle = "2";
                            break;
                    }

                    key.SetValue("TileWallpaper", TileWallpaper);
                    key.SetValue("WallpaperStyle", wallpaperStyle);
                }
            }
            catch (Exception)
            {
            }
        }

        //resizes an image according to a position
        private static Image ResizeImageForScreen(Image image, int width, int height, Position position, string info_text, bool primary_screen, Rectangle working_area)
        {
            // The image returned by ResizeImage is drawn on and handed back to the caller.
            Image i = ImageUtilities.ResizeImage(image, width, height, position);
            using (Graphics g = Graphics.FromImage(i))
            {
                // working_area is a copy, so narrowing it by 2 pixels on each side (width minus 4)
                // does not affect the caller; only its Width and Height matter below, because text
                // and calendar origins are measured from the image's top-left corner.
                working_area.Inflate(-2,0);
                ImageUtilities.SetDrawingQuality(g);
                int image_info_height = 0;
                // The text's height is kept so the calendar can be moved out of its way.
                if (!Utilities.IsStringEmpty(info_text))
                {
                    image_info_height = DrawTextOnImage(working_area, g, info_text);
                }

                //draw the calendar options if we are on the right screen
                //note that if displaying info as OnePictureAcrossAll, we cannot draw calendar on a specific screen
                if ((primary_screen && Globals.Settings.draw_calendar) || (Globals.Settings.draw_calendar && !Globals.Settings.calendar_on_primary_only && ((Globals.Settings.multi_monitor_mode != MultiMonitorMode.OnePictureAcrossAll) || (Screen2.MonitorCount<=1))))
                {

                    // The calendar is drawn when enabled and either this is the primary screen, or
                    // calendar_on_primary_only is off and no single picture spans several
                    // monitors; CalendarLastDrawn records the time of each draw.
                    Globals.CalendarLastDrawn = DateTime.Now;
                    //get the origin out for the calendar to draw
                    int origin_x = 0;
                    int origin_y = 0;

                    //do these handling dates so all the calendars have the right dates on them
                    DateTime today = DateTime.Today;
                    DateTime nextMonth = today.AddMonths(1);
                    DateTime next2Month = today.AddMonths(2);
                    DateTime previosMonth = today.AddMonths(-1);

                    //shift the calendar down if there's some text at the top.  This won't align it properly, but NBD.
                    if (image_info_height > 0)
                    {
                        if (((Globals.Settings.picture_info_position == ScreenPosition.TopRight) && 
                              (Globals.Settings.calendar_position == ScreenPosition.TopRight)) ||
                            ((Globals.Settings.picture_info_position == ScreenPosition.TopLeft) &&
                             (Globals.Settings.calendar_position == ScreenPosition.TopLeft)))
                        {
                            // Example: a 20-pixel info line in the same top corner moves the
                            // calendar origin down to y=30.
                            origin_y += image_info_height+10;
                        }
                    }

                    //shift the calendar up if there's some text at the bottom.  This won't align it properly, but NBD.
                    if (image_info_height > 0)
                    {
                        if (((Globals.Settings.picture_info_position == ScreenPosition.BottomLeft) &&
                              (Globals.Settings.calendar_position == ScreenPosition.BottomLeft)) ||
                            ((Globals.Settings.picture_info_position == ScreenPosition.BottomRight) &&
                             (Globals.Settings.calendar_position == ScreenPosition.BottomRight)))
                        {
                            // Same shift, upward, when both sit in the same bottom corner.
                            origin_y -= image_info_height+10;
                        }
                    }

                    //work out the size of the calendar and some scaled versions (for the small calendars)
                    double one_day_width = Math.Round((double)Extensions.DescaleForDPI(Globals.Settings.calendar_font.Size));
                    int calendar_width = Extensions.ScaleForDPI((Int32)Math.Round(one_day_width * 25.714));
                    int calendar_height = Extensions.ScaleForDPI((Int32)Math.Round(one_day_width * 13.571));
                    Int32 calendar_width_small = (Int32)Math.Round((calendar_width * 0.556));
                    Int32 calendar_width_very_small = (Int32)Math.Round((calendar_width * 0.417));
                    Int32 calendar_height_small = (Int32)Math.Round((calendar_height * 0.474));
                    Int32 calendar_padding = (Int32)Math.Round((calendar_height * 0.026));
                    //call the respective draw code
                    switch (Globals.Settings.calendar_display_mode)
                    {
                        case CalendarDisplayMode.ThisMonthBig:
                            GetOriginForCalendar(Globals.Settings.calendar_position, working_area, calendar_width_small, calendar_height, ref origin_x, ref origin_y);
                            // The big month alone is positioned with the small width and the full
                            // height, the same size it is drawn at.
                            ImageUtilities.DrawCalendar(g, origin_x, origin_y, calendar_width_small, calendar_height, today.Year, today.Month, today.Day, true, true);
                            break;
                        case CalendarDisplayMode.ThisMonthSmall:
                            // The small month alone is positioned as if padding were added under
                            // it, so in bottom corners it sits that much above the edge.
                            GetOriginForCalendar(Globals.Settings.calendar_position, working_area, calendar_width_very_small, calendar_height_small + calendar_padding, ref origin_x, ref origin_y);
                            ImageUtilities.DrawCalendar(g, origin_x, origin_y, calendar_width_very_small, calendar_height_small, today.Year, today.Month, today.Day, true, false);
                            break;
                        case CalendarDisplayMode.ThisMonthBigNextTwoSmall:
                            // The origin is computed for the full calendar_width, which holds the
                            // big month, the padding and a small month beside it (172 + 4 + 129 =
                            // 305 of 309 in the example); the second small month sits the small
                            // height plus padding lower than the first.
                            GetOriginForCalendar(Globals.Settings.calendar_position, working_area, calendar_width, calendar_height, ref origin_x, ref origin_y);
                            //draw the first calendar in the mode for the respective corner
                            ImageUtilities.DrawCalendar(g, origin_x, origin_y, calendar_width_small, calendar_height, today.Year, today.Month, today.Day, true, true);
                            //then position the smaller calendars on the right
                            ImageUtilities.DrawCalendar(g, origin_x + calendar_width_small + calendar_padding, origin_y, calendar_width_very_small, calendar_height_small, nextMonth.Year, nextMonth.Month, nextMonth.Day, false, false);
                            ImageUtilities.DrawCalendar(g, origin_x + calendar_width_small + calendar_padding, origin_y + calendar_height_small + calendar_padding, calendar_width_very_small, calendar_height_small, next2Month.Year, next2Month.Month, next2Month.Day, false, false);
                            break;
                        case CalendarDisplayMode.ThisMonthPreviousAndNextSmall:
                            // Same layout, with the previous month on top and the next month
                            // below; any other display mode draws no calendar.
                            GetOriginForCalendar(Globals.Settings.calendar_position, working_area, calendar_width, calendar_height, ref origin_x, ref origin_y);
                            //draw the first calendar in the mode for the respective corner
                            ImageUtilities.DrawCalendar(g, origin_x, origin_y, calendar_width_small, calendar_height, today.Year, today.Month, today.Day, true, true);
                            //then position the smaller calendars on the right
                            ImageUtilities.DrawCalendar(g, origin_x + calendar_width_small + calendar_padding, origin_y, calendar_width_very_small, calendar_height_small, previosMonth.Year, previosMonth.Month, previosMonth.Day, false, false);
                            ImageUtilities.DrawCalendar(g, origin_x + calendar_width_small + calendar_padding, origin_y + calendar_height_small + calendar_padding, calendar_width_very_small, calendar_height_small, nextMonth.Year, nextMonth.Month, nextMonth.Day, false, false);
                            break;
                    }
                }
            }

            // The caller owns and disposes the returned image.
            return i;
        }

        /// <summary>
        /// Adds the corner offset to the values already in origin_x and origin_y, so any shift for
        /// info text is kept. Right and bottom placements subtract the calendar size from the
        /// working area, and Center halves the leftover with Math.Round. Example: width 1916 and
        /// calendar 309 give x=1607 on the right, and (1916 - 309) / 2 = 803.5 rounds to 804 in the
        /// centre. An unlisted position leaves the origin unchanged.
        /// </summary>
        private static void GetOriginForCalendar(ScreenPosition position, Rectangle working_area, Int32 calendar_width, Int32 calendar_height, ref Int32 origin_x, ref Int32 origin_y)
        {
            switch (position)
            {
                case ScreenPosition.TopLeft:
                    origin_x += 0;
                    origin_y += 0;
                    break;
                case ScreenPosition.TopRight:
                    origin_x += (working_area.Width - calendar_width);
                    origin_y += 0;
                    break;
                case ScreenPosition.BottomLeft:
                    origin_x += 0;
                    origin_y += (working_area.Height - calendar_height);
                    break;
                case ScreenPosition.BottomRight:
                    origin_x += (working_area.Width - calendar_width);
                    origin_y += (working_area.Height - calendar_height);
                    break;
                case ScreenPosition.Center:
                    origin_x += (Int32)Math.Round(((double)working_area.Width - (double)calendar_width) / 2);
                    origin_y += (Int32)Math.Round(((double)working_area.Height - (double)calendar_height) / 2);
                    break;
            }
        }

        /// <summary>
        /// Draws the info text in the chosen corner and returns its measured height, rounded, for
        /// the calendar shift. Left corners use near alignment at x=2; TopRight, and through the
        /// default label any unlisted position such as Center, use far alignment at width minus 2.
        /// Bottom corners start at height - 2 - text height, for example 1040 - 2 - 18 = 1020. An
        /// ArithmeticException, such as an overflow while converting the height, returns 0, so
        /// nothing is shifted.
        /// </summary>
        private static Int32 DrawTextOnImage(Rectangle working_area, Graphics graphics, string to_show)
        {
            try
            {
                SizeF si = graphics.MeasureString(to_show, Globals.Settings.picture_info_font);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Far;
                Point p;

                switch (Globals.Settings.picture_info_position)
                {
                    case ScreenPosition.TopLeft:
                        format.Alignment = StringAlignment.Near;
                        p = new Point(2, 1);
                        break;
                    default:
                    case ScreenPosition.TopRight:
                        format.Alignment = StringAlignment.Far;
                        p = new Point(working_area.Width - 2, 1);
                        break;
                    case ScreenPosition.BottomLeft:
                        format.Alignment = StringAlignment.Near;
                        p = new Point(2, working_area.Height - 2 - Convert.ToInt32(si.Height));
                        break;
                    case ScreenPosition.BottomRight:
                        format.Alignment = StringAlignment.Far;
                        p = new Point(working_area.Width - 2, working_area.Height - 2 - Convert.ToInt32(si.Height));
                        break;
                }
                ImageUtilities.WriteAllWeatherText(graphics, to_show, Globals.Settings.picture_info_font, p, format);
                return (Int32)Math.Round((double)si.Height);
            }
            catch (ArithmeticException)
            {
                return 0;
            }
        }
    }
}
