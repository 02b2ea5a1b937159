// Stands in for Android.Bluetooth.BluetoothAdapter. The paired ("bonded") devices come from the
// environment variable TELROZA_BT_DEVICES, "name=host:port;name2=host:port": each is reached
// over TCP at that endpoint. Enable and Disable switch the adapter's on flag.
using System;
using System.Collections.Generic;

namespace Android.Bluetooth
{
    /// <summary>
    /// Enable and Disable switch the on flag at once and return true, unlike Android, where the
    /// change is asynchronous; paired devices are parsed from TELROZA_BT_DEVICES, skipping entries
    /// without a name, a colon after '=' or a numeric port.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        static readonly BluetoothAdapter defaultAdapter = new BluetoothAdapter();

        BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter
        {
            get { return defaultAdapter; }
        }

        public bool IsEnabled { get; private set; } = true;

        public bool Enable()
        {
            IsEnabled = true;
            return true;
        }

        public bool Disable()
        {
            IsEnabled = false;
            return true;
        }

        /// <summary>The devices named in TELROZA_BT_DEVICES; none while the adapter is off.</summary>
        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                List<BluetoothDevice> devices = new List<BluetoothDevice>();
                string list = System.Environment.GetEnvironmentVariable("TELROZA_BT_DEVICES");
                if (!IsEnabled || string.IsNullOrEmpty(list))
                {
                    return devices;
                }
                foreach (string entry in list.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    int equals = entry.IndexOf('=');
                    int colon = entry.LastIndexOf(':');
                    if (equals <= 0 || colon <= equals || !int.TryParse(entry.Substring(colon + 1), out int port))
                    {
                        continue;
                    }
                    string host = entry.Substring(equals + 1, colon - equals - 1).Trim('[', ']');
                    devices.Add(new BluetoothDevice(entry.Substring(0, equals).Trim(), host, port));
                }
                return devices;
            }
        }
    }
}
