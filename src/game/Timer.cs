using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game
{
    /// <summary>
    /// Calls an action after a number of seconds of game time, once or again every period, for as
    /// long as Process runs each frame (GameLoop.Update) and the timer is not disposed.
    /// </summary>
    public class Timer : IDisposable
    {
        private static readonly List<Timer> _timers = new List<Timer>();

        private readonly float _seconds;
        private readonly Action<Timer> _action;
        private readonly bool _once;
        private float _nextTime;
        private bool _paused;
        private float _remaining;
        private bool _disposed;

        /// <summary>
        /// Without the third argument the timer repeats until it is disposed.
        /// </summary>
        public Timer(float seconds, Action action, bool once = false)
            : this(seconds, timer => action(), once)
        {
        }

        public Timer(float seconds, Action<Timer> action, bool once = false)
        {
            _seconds = seconds;
            _action = action;
            _once = once;
            _nextTime = Time.time + seconds;
            _timers.Add(this);
        }

        /// <summary>
        /// Unlike the constructor, Create makes a one-shot timer unless the third argument is false.
        /// </summary>
        public static Timer Create(float seconds, Action action, bool once = true)
        {
            return new Timer(seconds, action, once);
        }

        public static Timer Create(float seconds, Action<Timer> action, bool once = true)
        {
            return new Timer(seconds, action, once);
        }

        /// <summary>
        /// Runs every timer whose time has come, in the order they were made; a repeating timer
        /// fires at most once per call. A timer that an action makes waits for the next call, and
        /// one that an action disposes does not fire.
        /// </summary>
        public static void Process()
        {
            foreach (Timer timer in _timers.ToArray())
            {
                if (timer._disposed || timer._paused || Time.time < timer._nextTime)
                {
                    continue;
                }

                if (timer._once)
                {
                    timer.Dispose();
                }
                else
                {
                    timer._nextTime = Time.time + timer._seconds;
                }

                timer._action(timer);
            }
        }

        /// <summary>
        /// The timer stops counting until Resume, which goes on with the time that was left.
        /// </summary>
        public void Pause()
        {
            if (_paused)
            {
                return;
            }
            _paused = true;
            _remaining = _nextTime - Time.time;
        }

        public void Resume()
        {
            if (!_paused)
            {
                return;
            }
            _paused = false;
            _nextTime = Time.time + _remaining;
        }

        public void Dispose()
        {
            _disposed = true;
            _timers.Remove(this);
        }
    }
}
