using System;
using System.Diagnostics;
using TelroZa.Devices.Obd;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TelroZa.Tests
{
    /// <summary>
    /// The app started as the Android host starts it (AppHarness), with the OBD adapter stand-in
    /// (stubs/Devices obd, given the vehicle's data) paired under the OBD adapter's Bluetooth name;
    /// the constructor returns once the page has linked to the adapter. Dispose stops the app and
    /// the adapter.
    /// The read runs on the page's 4 s timer (a read takes 10 ticks, 14 with the OBFCM totals).
    /// RunUntil does not wait out a tick: once the app has been quiet for a moment, it moves the
    /// main loop's clock on to the next tick (ConsoleHost.SkipToNextTimer), so a read takes a few
    /// seconds.
    /// </summary>
    public sealed class ObfcmHarness : IDisposable
    {
        public ObfcmHarness(params string[] adapterArgs)
        {
            Adapter = new ObdAdapter(adapterArgs);
            App = new AppHarness("BMST4350-01=localhost:" + Adapter.Start());
            // The page's link to the adapter is open before anything is done on it.
            if (!RunUntil(5, () => Adapter.Links > 0))
            {
                throw new TimeoutException("the app did not link to the OBD adapter");
            }
        }

        public ObdAdapter Adapter { get; }

        public AppHarness App { get; }

        /// <summary>The view model of the page on top of the navigation root.</summary>
        public T PageModel<T>() => (T)((NavigationPage)ConsoleHost.Application.MainPage).CurrentPage.BindingContext;

        /// <summary>
        /// Runs the app (its timers included) until the screen shows all the texts, or the
        /// seconds are up; false then.
        /// </summary>
        public bool RunUntilShown(int seconds, params string[] texts)
        {
            return RunUntil(seconds, () => !Array.Exists(texts, t => !App.Screen.Contains(t)));
        }

        /// <summary>
        /// Runs the app until the condition holds, or the seconds are up; false then. Each time
        /// the app has been quiet for 400 ms (the adapter answers within the app's 250 ms pause
        /// before each send and a few ms), the next timer tick is made due at once.
        /// </summary>
        public bool RunUntil(int seconds, Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                ConsoleHost.SkipToNextTimer(400);
            }
            return true;
        }

        public void Dispose()
        {
            App.Dispose();
            Adapter.Dispose();
        }
    }
}
