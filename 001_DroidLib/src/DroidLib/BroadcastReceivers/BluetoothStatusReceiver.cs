/*
 * Turns the system's Bluetooth adapter state broadcasts into calls of the core
 * BluetoothEvent.BluetoothStateChanged callback. It passes true when the adapter turns on and
 * false when it turns off.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Media;
using Android.OS;
using TelroZa.Core.Events;
using Java.Util;

namespace DroidLib.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true)]
    public class BluetoothStatusReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Get the current state from the intent
            if (intent.Action == BluetoothAdapter.ActionStateChanged)
            {
                // -1 is the fallback when the extra is missing. It matches neither On nor Off, as
                // with the intermediate turning-on and turning-off states, so those broadcasts are
                // ignored.
                var state = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);

                if (state == State.On)
                {
                    BluetoothEvent.BluetoothStateChanged?.Invoke(true);
                }
                else if (state == State.Off)
                {
                    BluetoothEvent.BluetoothStateChanged?.Invoke(false);
                }
            }
        }
    }
}
