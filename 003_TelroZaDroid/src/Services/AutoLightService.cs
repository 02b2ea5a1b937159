using Android.Bluetooth;
using DroidLib.Communication;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Droid.Services
{
    /// <summary>
    /// The AutoLight tint meter, a paired Bluetooth serial device. It sends its opacity readings
    /// unasked, one byte per reading (0 to 255); each batch read is handed to the callback given
    /// at connect.
    /// </summary>
    public class AutoLightService : IAutoLight
    {
        /// <summary>
        /// The serial-port profile, as for the other Bluetooth testers.
        /// </summary>
        const string SppUuid = "00001101-0000-1000-8000-00805f9b34fb";
        const int ConnectTimeout = 5000;
        const int ReadBufferSize = 1024;

        readonly object sync = new object();
        BluetoothSocket socket;
        string connectedName;
        OnIntListDataCallback dataCallback;

        /// <summary>
        /// Connects to the first paired device whose name contains deviceName. Already connected
        /// to it, only the callback is replaced. False when there is no such device or it does not
        /// answer.
        /// </summary>
        public bool Connect(string deviceName, OnIntListDataCallback callback)
        {
            lock (sync)
            {
                dataCallback = callback;
                if (socket != null && socket.IsConnected && connectedName == deviceName)
                {
                    return true;
                }
            }
            Close();
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null || !adapter.IsEnabled)
            {
                return false;
            }
            BluetoothDevice device = adapter.BondedDevices.FirstOrDefault(d => d.Name.Contains(deviceName));
            if (device == null)
            {
                return false;
            }

            BluetoothSocket newSocket = device.CreateRfcommSocketToServiceRecord(UUID.FromString(SppUuid));
            try
            {
                if (!newSocket.ConnectAsync().Wait(ConnectTimeout) || !newSocket.IsConnected)
                {
                    newSocket.Close();
                    return false;
                }
            }
            catch (AggregateException)
            {
                newSocket.Close();
                return false;
            }

            lock (sync)
            {
                socket = newSocket;
                connectedName = deviceName;
            }
            Task.Run(() => Read(newSocket));
            return true;
        }

        void Close()
        {
            lock (sync)
            {
                socket?.Close();
                socket = null;
                connectedName = null;
            }
        }

        /// <summary>
        /// Reads until the meter goes away; then the link is closed, so the next Connect opens it
        /// again.
        /// </summary>
        async Task Read(BluetoothSocket readSocket)
        {
            await readSocket.InputStream.ReadUntilClosedAsync(ReadBufferSize, chunk =>
            {
                List<int> readings = chunk.Select(b => (int)b).ToList();
                OnIntListDataCallback callback;
                lock (sync)
                {
                    callback = dataCallback;
                }
                callback?.Invoke(readings);
            });
            lock (sync)
            {
                if (socket != readSocket)
                {
                    return;
                }
            }
            Close();
        }
    }
}
