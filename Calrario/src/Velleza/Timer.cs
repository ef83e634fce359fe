using System;
using System.Collections.Generic;
using System.Linq;

namespace Velleza
{
    /// <summary>
    /// Callback run on the game thread after an interval of game time, once or until stopped.
    /// ProcessTimers, called from the game's Update, runs the timers that are due.
    /// </summary>
    public class Timer
    {
        static readonly List<Timer> _timers = new List<Timer>();

        readonly int _interval;
        readonly bool _once;
        int _due;

        public Action run;

        /// <summary>
        /// Starts at once: run is first called interval ms of game time from now, then every
        /// interval ms unless once is set.
        /// </summary>
        public Timer(int interval, bool once)
        {
            _interval = interval;
            _once = once;
            _due = Platform.GetTimer() + interval;
            _timers.Add(this);
        }

        public void stop()
        {
            _timers.Remove(this);
        }

        public static void delay(Action fn, int ms)
        {
            new Timer(ms, true).run = fn;
        }

        /// <summary>
        /// Due timers run in the order they fell due, those due at the same time in the order they
        /// were made. A timer that a callback stops does not run, and one it makes waits for a
        /// later call.
        /// </summary>
        public static void ProcessTimers()
        {
            int now = Platform.GetTimer();
            foreach (var timer in _timers.Where(t => t._due <= now).OrderBy(t => t._due).ToList())
            {
                if (!_timers.Contains(timer)) continue;
                if (timer._once)
                    timer.stop();
                else
                    timer._due = now + timer._interval;
                timer.run?.Invoke();
            }
        }
    }
}
