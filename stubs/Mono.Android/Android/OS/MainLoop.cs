// Stands in for Android's main looper (Looper.MainLooper with its Handler): the one thread that
// runs the user interface, the work posted to it and its timers. Whichever thread drives the
// loop (Forms.Init, ConsoleHost.RunMainLoop, ConsoleHost.Execute) is the main thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Android.OS
{
    internal static class MainLoop
    {
        sealed class LoopTimer
        {
            public TimeSpan Interval;
            public TimeSpan Due;
            public Func<bool> Callback;
        }

        static readonly object gate = new object();
        static readonly Queue<Action> work = new Queue<Action>();
        static readonly List<LoopTimer> timers = new List<LoopTimer>();
        static readonly AutoResetEvent wake = new AutoResetEvent(false);
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static TimeSpan skipped = TimeSpan.Zero;
        static TextWriter output = TextWriter.Synchronized(Console.Out);
        static int threadId = -1;

        /// <summary>Where the stand-in prints; Console.Out until a caller sets another writer.</summary>
        internal static TextWriter Out
        {
            get { return output; }
            set { output = TextWriter.Synchronized(value ?? Console.Out); }
        }

        internal static void Print(string text)
        {
            output.WriteLine(text);
            output.Flush();
        }

        /// <summary>The loop's clock: real time, plus the time a test skipped (SkipToNextTimer).</summary>
        static TimeSpan Now
        {
            get { return clock.Elapsed + skipped; }
        }

        internal static bool IsMainThread
        {
            get { return System.Environment.CurrentManagedThreadId == threadId; }
        }

        /// <summary>
        /// Makes the calling thread the main thread, with a synchronization context that posts
        /// to this loop (so awaits on the main thread come back to it, as on Android).
        /// </summary>
        internal static void Adopt()
        {
            threadId = System.Environment.CurrentManagedThreadId;
            if (!(SynchronizationContext.Current is LoopSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new LoopSynchronizationContext());
            }
        }

        internal static void Post(Action action)
        {
            lock (gate)
            {
                work.Enqueue(action);
            }
            wake.Set();
        }

        /// <summary>Runs callback on the loop every interval for as long as it returns true.</summary>
        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new LoopTimer { Interval = interval, Due = Now + interval, Callback = callback });
            }
            wake.Set();
        }

        internal static void Wake()
        {
            wake.Set();
        }

        /// <summary>Drops the work and timers still waiting: the loop has ended.</summary>
        internal static void Clear()
        {
            lock (gate)
            {
                work.Clear();
                timers.Clear();
            }
        }

        /// <summary>Runs the work queued so far and the timers that are due; returns how many ran.</summary>
        internal static int RunPending()
        {
            int count = 0;
            List<Action> batch;
            lock (gate)
            {
                batch = new List<Action>(work);
                work.Clear();
            }
            foreach (Action action in batch)
            {
                Run(action);
                count++;
            }

            TimeSpan now = Now;
            List<LoopTimer> due = new List<LoopTimer>();
            lock (gate)
            {
                foreach (LoopTimer timer in timers)
                {
                    if (timer.Due <= now)
                    {
                        due.Add(timer);
                    }
                }
            }
            foreach (LoopTimer timer in due)
            {
                bool again = false;
                Run(() => again = timer.Callback());
                lock (gate)
                {
                    if (again)
                    {
                        timer.Due = Now + timer.Interval;
                    }
                    else
                    {
                        timers.Remove(timer);
                    }
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// For tests only: when no work is queued, moves the clock on to the next timer's due
        /// time, as if that time had passed, so RunPending runs it. Nothing else skips time, so
        /// a run keeps real time. False when work is queued or no timer is waiting.
        /// </summary>
        internal static bool SkipToNextTimer()
        {
            lock (gate)
            {
                if (work.Count > 0 || timers.Count == 0)
                {
                    return false;
                }
                TimeSpan next = TimeSpan.MaxValue;
                foreach (LoopTimer timer in timers)
                {
                    if (timer.Due < next)
                    {
                        next = timer.Due;
                    }
                }
                TimeSpan now = Now;
                if (next > now)
                {
                    skipped += next - now;
                }
                return true;
            }
        }

        /// <summary>Blocks until work is posted, a timer falls due, or max has passed.</summary>
        internal static void WaitForWork(TimeSpan max)
        {
            TimeSpan wait = max;
            lock (gate)
            {
                if (work.Count > 0)
                {
                    return;
                }
                TimeSpan now = Now;
                foreach (LoopTimer timer in timers)
                {
                    TimeSpan untilDue = timer.Due - now;
                    if (untilDue < wait)
                    {
                        wait = untilDue;
                    }
                }
            }
            if (wait > TimeSpan.Zero)
            {
                wake.WaitOne(wait);
            }
        }

        /// <summary>An exception on the main thread is printed and the loop goes on.</summary>
        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Print("[error] " + e);
            }
        }

        sealed class LoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainLoop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
