using System;
using System.Threading;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Provides a rough equilvalent of System.Windows.Forms.Timer. But this one actually works properly.
    /// </summary>
    public sealed class AlteMex : IDisposable
    {
        /// <summary>
        /// This wraps System.Threading.Timer, so Tick runs on a thread-pool thread, not the UI
        /// thread.
        /// </summary>
        Timer _timer = null;
        bool _enabled = false;
        /// <summary>
        /// -1 equals Timeout.Infinite, so Start arms nothing until Interval is set.
        /// </summary>
        int _interval = -1;

        public AlteMex()
        {
        }

        // This event is disappointing, because it cannot be added and removed but is intended as a drop-in replacement. :(
        public event TimerCallback Tick
        {
            // Each add replaces the timer with a new one that starts disarmed. Remove does
            // nothing.
            add { _timer = new Timer(value, null, Timeout.Infinite, Timeout.Infinite); }

            remove { }
        }

        public void Start()
        {
            _enabled = true;
            _timer.Change(_interval, _interval);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _enabled = false;
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value) { Start(); }
                else { Stop(); }
            }
        }

        public int Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                // Restarting applies the new period and resets the due time.
                if (_enabled) { Start(); }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            _timer.Dispose();
            _timer = null;
        }

        #endregion
    }
}
