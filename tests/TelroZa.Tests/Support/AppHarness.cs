using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using CommonServiceLocator;
using TelroZa.Core.AppControl;
using TelroZa.Core.Events;
using TelroZa.Droid;
using Xamarin.Forms.Platform.Android;

namespace TelroZa.Tests
{
    /// <summary>
    /// Starts the app as the Android host (stubs/AndroidHost) does: MainActivity created and its
    /// OnCreate called, in a fresh temporary data folder (TELROZA_DATA, and HOME/XDG_DATA_HOME so
    /// the SQLite databases land there too), with the paired Bluetooth devices and the idiom
    /// given. The console is driven on the calling thread, which becomes the main thread; what the
    /// app prints goes to Output. The app hears only its own app-wide events (AppEventsRestored).
    /// Dispose quits the app, puts the environment, the events and CoreControl.appControl back and
    /// deletes the folder.
    /// </summary>
    public class AppHarness : IDisposable
    {
        private static readonly string[] Variables = { "TELROZA_DATA", "HOME", "XDG_DATA_HOME", "TELROZA_BT_DEVICES", "TELROZA_IDIOM", "TELROZA_DENIED_PERMISSIONS" };

        private readonly Dictionary<string, string> savedVariables = new Dictionary<string, string>();
        private readonly CoreControl savedAppControl = CoreControl.appControl;
        private readonly AppEventsRestored events = new AppEventsRestored();

        /// <param name="btDevices">TELROZA_BT_DEVICES, "name=host:port;...", or null for none.</param>
        /// <param name="idiom">TELROZA_IDIOM ("Tablet"), or null for a phone.</param>
        public AppHarness(string btDevices = null, string idiom = null)
        {
            foreach (string name in Variables)
            {
                savedVariables[name] = Environment.GetEnvironmentVariable(name);
            }
            DataFolder = Path.Combine(Path.GetTempPath(), "telroza-test-" + Guid.NewGuid().ToString("N"));
            // LocalApplicationData is XDG_DATA_HOME only when that folder exists.
            string dataHome = Path.Combine(DataFolder, "share");
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("TELROZA_DATA", DataFolder);
            Environment.SetEnvironmentVariable("HOME", DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            Environment.SetEnvironmentVariable("TELROZA_BT_DEVICES", btDevices);
            Environment.SetEnvironmentVariable("TELROZA_IDIOM", idiom);

            ConsoleHost.Out = Output;
            Start();
        }

        public string DataFolder { get; }

        /// <summary>
        /// Everything printed: the pages as shown, the started intents, toasts.
        /// </summary>
        public StringWriter Output { get; } = new StringWriter();

        /// <summary>
        /// The page on screen now, as the console shows it.
        /// </summary>
        public string Screen => ConsoleHost.Render();

        public CoreControl AppControl => CoreControl.appControl;

        public T Resolve<T>() => ServiceLocator.Current.GetInstance<T>();

        /// <summary>
        /// A console command (tap, type, toggle, answer, back, show), then the work it caused
        /// until the app is idle.
        /// </summary>
        public bool Execute(string command) => ConsoleHost.Execute(command);

        public bool RunUntilIdle(int maxMilliseconds = 2000) => ConsoleHost.RunUntilIdle(maxMilliseconds);

        /// <summary>
        /// Runs the main loop until the condition holds or the time is up.
        /// </summary>
        public bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                RunUntilIdle(50);
            }
            return true;
        }

        /// <summary>
        /// A new start, as Android starts the app again: the running app ends (its waiting work is
        /// dropped) and a new MainActivity is created and its OnCreate called, on the same data
        /// folder and devices. Dispose still puts everything back.
        /// </summary>
        public void StartAgain()
        {
            Execute("quit");
            Start();
        }

        private static void Start()
        {
            new Instrumentation().CallActivityOnCreate(new MainActivity(), null);
            ConsoleHost.RunUntilIdle();
        }

        public void Dispose()
        {
            ConsoleHost.Execute("quit");
            ConsoleHost.Out = Console.Out;
            // A link that failed to connect turns the device's Bluetooth adapter off and on again
            // half a second later (BluetoothAndroid.resetBluetooth); the next test finds it on.
            SpinWait.SpinUntil(() => BluetoothAdapter.DefaultAdapter.IsEnabled, 2000);
            typeof(CoreControl).GetProperty(nameof(CoreControl.appControl)).SetValue(null, savedAppControl);
            events.Dispose();
            foreach (KeyValuePair<string, string> variable in savedVariables)
            {
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            }
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// The app's parts (the app control, TSettings, the page and tyre view models) subscribe to
    /// the app-wide events, the static delegate fields of TelroZa.Core.Events, and never
    /// unsubscribe; this empties the fields and puts them back as they were on Dispose, so the
    /// parts of one app do not hear another's events.
    /// </summary>
    public sealed class AppEventsRestored : IDisposable
    {
        private static readonly FieldInfo[] Fields = typeof(BluetoothEvent).Assembly.GetTypes()
            .Where(t => t.Namespace == typeof(BluetoothEvent).Namespace)
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
            .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType))
            .ToArray();

        private readonly object[] saved;

        public AppEventsRestored()
        {
            saved = Array.ConvertAll(Fields, f => f.GetValue(null));
            foreach (FieldInfo field in Fields)
            {
                field.SetValue(null, null);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < Fields.Length; i++)
            {
                Fields[i].SetValue(null, saved[i]);
            }
        }
    }
}
