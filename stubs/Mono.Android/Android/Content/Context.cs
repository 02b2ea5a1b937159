// Stands in for Android.Content.Context: system services, activities, broadcasts, assets and
// shared preferences. Starting an activity or sending a broadcast prints the intent on the
// console; a sent broadcast also reaches the receivers registered for its action, on the main
// loop, as on Android.
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.Net.Wifi;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string WifiService = "wifi";

        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public Context ApplicationContext
        {
            get { return Application.Instance; }
        }

        public string PackageName
        {
            get { return HostSettings.PackageName; }
        }

        public Resources Resources
        {
            get { return Resources.Instance; }
        }

        public AssetManager Assets
        {
            get { return AssetManager.Instance; }
        }

        public ContentResolver ContentResolver
        {
            get { return ContentResolver.Instance; }
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService:
                    return WifiManager.Instance;
                case ClipboardService:
                    return ClipboardManager.Instance;
                default:
                    // Any service but wifi and clipboard gives null in this stub, unlike Android,
                    // which also serves Bluetooth, connectivity and many others.
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            MainLoop.Print("[start activity] " + intent);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            MainLoop.Print("[broadcast] " + intent);
            Deliver(intent);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            // Always null in this stub; Android returns the current sticky broadcast that matches
            // the filter, if there is one.
            return null;
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferencesFile.Open(name);
        }

        /// <summary>Hands a broadcast to the registered receivers whose filter has its action.</summary>
        internal static void Deliver(Intent intent)
        {
            List<BroadcastReceiver> matching = new List<BroadcastReceiver>();
            lock (receivers)
            {
                foreach (KeyValuePair<BroadcastReceiver, IntentFilter> entry in receivers)
                {
                    if (entry.Value.HasAction(intent.Action))
                    {
                        matching.Add(entry.Key);
                    }
                }
            }
            foreach (BroadcastReceiver receiver in matching)
            {
                MainLoop.Post(() => receiver.OnReceive(Application.Instance, intent));
            }
        }
    }
}
