/*
 * Sets the desktop wallpaper image and its layout through the Active Desktop COM interface. The
 * public SetBackground stores the path and position in fields, then runs the private worker on a
 * new single-threaded-apartment thread and blocks until it ends. The worker records any exception
 * in _error, and the caller rethrows it wrapped in ActiveDesktopSetterException.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace BackgroundSwitcher
{
    [Serializable]
    public class ActiveDesktopSetterException : Exception
    {
        public ActiveDesktopSetterException() { }
        public ActiveDesktopSetterException(string message) : base(message) { }
        public ActiveDesktopSetterException(string message, Exception inner) : base(message, inner) { }
        protected ActiveDesktopSetterException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    public class ActiveDesktopSetter
    {
        #region setdesktop wallpaper
        /// <summary>
        /// These fields carry the arguments and any failure between the calling thread and the
        /// worker thread.
        /// </summary>
        private string _background;
        private Position _pos;
        private Exception _error;

        public ActiveDesktopSetter() { }

        /// <summary>
        /// Sets the background to the given string and positions it to a certain position on the screen
        /// </summary>
        /// <param name="background"></param>
        /// <param name="position"></param>
        public void SetBackground(string background, Position position)
        {
            _background = background;
            _pos = position;
            // Cleared so that a failure left from an earlier call is not rethrown.
            _error = null;
            Thread t = new Thread(SetBackground);
            // The worker uses COM objects, so it runs in a single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Join makes the call synchronous, so _error is read only after the worker has
            // finished.
            t.Join();
            if (_error != null)
            {
                // The original exception is kept as the inner exception.
                throw new ActiveDesktopSetterException(_error.Message, _error);
            }
        }

        private void SetBackground()
        {
            try
            {
                ChangeBackground.SetDesktopDisplayMode(_pos);
                
                IntPtr hProgman = WinAPI.FindWindow("Progman", null);
                // The message is sent only when a Progman window is found; otherwise this step is
                // skipped.
                if (hProgman != IntPtr.Zero)
                    WinAPI.SendMessage(hProgman, 0x52C, IntPtr.Zero, UIntPtr.Zero);
                

                using (WinAPI.ActiveDesktop activeDesktop = new WinAPI.ActiveDesktop())
                {
                    // The current options are read first so that only the style is changed before
                    // they are written back.
                    WinAPI.WALLPAPEROPT settings = new WinAPI.WALLPAPEROPT();

                    //Set the desktop background to the new value
                    activeDesktop.IDesktop.GetWallpaperOptions(ref settings, 0);
                    switch (_pos)
                    {
                        case Position.stretch:
                            settings.dwStyle = WinAPI.WallPaperStyle.WPSTYLE_STRETCH;
                            break;
                        case Position.center:
                            settings.dwStyle = WinAPI.WallPaperStyle.WPSTYLE_CENTER;
                            break;
                        case Position.tile:
                            settings.dwStyle = WinAPI.WallPaperStyle.WPSTYLE_TILE;
                            break;
                        // Any other Position value falls back to tiling, the same as tile.
                        default:
                            settings.dwStyle = WinAPI.WallPaperStyle.WPSTYLE_TILE;
                            break;
                    }
                    activeDesktop.IDesktop.SetWallpaperOptions(ref settings, 0);

                    activeDesktop.IDesktop.SetWallpaper(_background, 0);

                    activeDesktop.IDesktop.ApplyChanges(WinAPI.AD_Apply.SAVE | WinAPI.AD_Apply.HTMLGEN | WinAPI.AD_Apply.REFRESH | WinAPI.AD_Apply.BUFFERED_REFRESH);
                }
            }
            catch (Exception ex)
            {
                // An exception on the worker thread would not reach the caller, so it is stored
                // for the public method to rethrow.
                _error = ex;
            }
        }
        #endregion
    }
}
