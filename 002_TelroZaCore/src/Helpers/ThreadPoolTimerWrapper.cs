using System;
using TelroZa.Core.AppControl.Interfaces;

namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// A periodic timer that calls the callback on a thread-pool thread every Interval while it
    /// is enabled. It is created stopped; Start begins a full interval.
    /// </summary>
    public class ThreadPoolTimerWrapper : IThreadPoolTimerWrapper
    {
        private readonly TimerCallback callback;
        private readonly object sync = new object();
        private System.Threading.Timer timer;
        private TimeSpan interval;
        private bool enabled;

        public ThreadPoolTimerWrapper(TimerCallback callback, TimeSpan interval)
        {
            this.callback = callback;
            this.interval = interval;
        }

        public bool Enabled
        {
            get { lock (sync) return enabled; }
        }

        /// <summary>
        /// A new interval takes effect at once on a running timer.
        /// </summary>
        public TimeSpan Interval
        {
            get { lock (sync) return interval; }
            set
            {
                lock (sync)
                {
                    interval = value;
                    if (enabled)
                        timer.Change(interval, interval);
                }
            }
        }

        public void Start()
        {
            lock (sync)
            {
                if (timer == null)
                    timer = new System.Threading.Timer(OnTick, null, interval, interval);
                else
                    timer.Change(interval, interval);
                enabled = true;
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                timer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                enabled = false;
            }
        }

        /// <summary>
        /// Starts the interval again from now, whether or not the timer was running.
        /// </summary>
        public void Restart()
        {
            lock (sync)
            {
                Stop();
                Start();
            }
        }

        private void OnTick(object state)
        {
            if (Enabled)
                callback?.Invoke(state);
        }
    }
}
