using System;
using System.Diagnostics;
using Android.App;
using TelroZa.Droid;

namespace TelroZa.Tests
{
    /// <summary>
    /// What the settings tests need beyond AppHarness: the app started again on the same data
    /// folder, and waiting for background work while the main loop runs.
    /// </summary>
    public static class SettingsHarness
    {
        /// <summary>
        /// A new start, as Android starts the app again: the running app ends (its waiting work is
        /// dropped) and a new MainActivity is created and its OnCreate called, on the same data
        /// folder and devices. AppHarness.Dispose still puts everything back.
        /// </summary>
        public static void StartAgain(this AppHarness app)
        {
            app.Execute("quit");
            new Instrumentation().CallActivityOnCreate(new MainActivity(), null);
            app.RunUntilIdle();
        }

        /// <summary>
        /// Runs the main loop until the condition holds or the time is up.
        /// </summary>
        public static bool Until(this AppHarness app, Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                app.RunUntilIdle(50);
            }
            return true;
        }
    }
}
