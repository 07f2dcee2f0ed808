using System;
using System.Diagnostics;
using System.Reflection;
using System.Timers;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Services.ModbusConnect.Configurator.Data
{
    /// <summary>
    /// Wraps a System.Timers.Timer that calls a callback each interval and can pause itself while
    /// the callback runs.
    /// </summary>
    public class PollingTimer
    {
        private Timer _PollingTimer;
        private PollingTimerCallback _Callback;
        private bool _WaitForCallback;
        private bool _Enabled;

        public delegate void PollingTimerCallback();

        /// <summary>
        /// The interval is in milliseconds; the timer stays stopped until Enabled is set to true.
        /// </summary>
        public PollingTimer(double interval, PollingTimerCallback callback)
        {
            _PollingTimer = new Timer(interval);
            _PollingTimer.Elapsed += _PollingTimer_Elapsed;

            _Callback = callback;
        }

        ~PollingTimer()
        {
            _PollingTimer.Elapsed -= _PollingTimer_Elapsed;
        }

        /// <summary>
        /// Runs on a thread-pool thread for timer ticks, but on the caller's thread when Enabled is
        /// switched on; exceptions are logged, never rethrown.
        /// </summary>
        private void _PollingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // wait with next polling if we should

                if (_WaitForCallback)
                {
                    // Stops further ticks so a slow callback cannot overlap with the next poll.
                    _PollingTimer.Enabled = false;
                }

                // poll from device

                if (_Callback != null)
                {
                    _Callback();
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                // re-enable polling if we disabled it before and it was not stopped meanwhile

                if (_WaitForCallback && _Enabled)
                {
                    _PollingTimer.Enabled = true;
                }
            }
        }

        public bool Enabled
        {
            set
            {
                // Turning on also polls immediately instead of waiting one full interval; e with
                // null marks this direct call.
                _Enabled = value;
                _PollingTimer.Enabled = value;

                if (_PollingTimer.Enabled == true)
                {
                    _PollingTimer_Elapsed(this, null);
                }
            }
            get
            {
                return _PollingTimer.Enabled;
            }
        }

        /// <summary>
        /// When true, each tick pauses the timer for the duration of the callback and restarts it
        /// afterwards, unless Enabled was set to false meanwhile.
        /// </summary>
        public bool WaitForCallback
        {
            get
            {
                return _WaitForCallback;
            }
            set
            {
                _WaitForCallback = value;
            }
        }
    }
}
