using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace RenteVel
{
    /// <summary>
    /// Monitors the Mitaren process state during gameplay.
    /// Fires an event only when Mitaren is actually missing (no auto-restore).
    /// </summary>
    class MitarenRunningMonitor : IDisposable
    {
        // The program's process carries its assembly name.
        public const string ProcessName = "Calrorio";

        private readonly Timer _pollTimer;
        private readonly int _gracePeriodMs;
        private readonly DateTime _startTime;
        private bool _graceExpired;
        private bool _everSeenRunning;
        private bool _notificationShowing;
        private bool _wasAbsent;

        public event EventHandler MitarenNotRunning;
        public event EventHandler MitarenRunning;

        public MitarenRunningMonitor(int pollIntervalMs = 30000, int gracePeriodMs = 60000)
        {
            _gracePeriodMs = gracePeriodMs;
            _startTime = DateTime.UtcNow;
            _pollTimer = new Timer();
            _pollTimer.Interval = pollIntervalMs;
            _pollTimer.Tick += OnPoll;
        }

        public void Start()
        {
            _pollTimer.Start();
        }

        public void Stop()
        {
            _pollTimer.Stop();
        }

        public void ResetNotificationState()
        {
            _notificationShowing = false;
        }

        private void OnPoll(object sender, EventArgs e)
        {
            // Matches by process name only, so any process named Calrorio counts as running,
            // whatever its path.
            bool running = Process.GetProcessesByName(ProcessName).Length > 0;

            if (running)
            {
                _everSeenRunning = true;
                // Clearing this lets a later absence raise a fresh alert; each absence spell
                // alerts at most once.
                _notificationShowing = false;
                // MitarenRunning fires only on a return after an absent poll, never on the first
                // sighting.
                if (_wasAbsent)
                {
                    _wasAbsent = false;
                    if (MitarenRunning != null)
                        MitarenRunning(this, EventArgs.Empty);
                }
                return;
            }

            // Set before the grace check, so an absence seen only during grace still fires
            // MitarenRunning on return.
            _wasAbsent = true;

            // Grace period: don't fire until it has elapsed since monitoring started
            if (!_graceExpired)
            {
                // Measured from construction, not Start(); with defaults (60000 grace, 30000 poll)
                // the first alert comes on the poll at or after 60 s.
                if ((DateTime.UtcNow - _startTime).TotalMilliseconds < _gracePeriodMs)
                    return;
                _graceExpired = true;
            }

            // Stays true until the process reappears or ResetNotificationState is called.
            if (_notificationShowing)
                return;

            _notificationShowing = true;
            if (MitarenNotRunning != null)
                MitarenNotRunning(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (_pollTimer != null)
                _pollTimer.Dispose();
        }
    }
}
