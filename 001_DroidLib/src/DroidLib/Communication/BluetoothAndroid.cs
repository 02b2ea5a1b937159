/*
 * Serial-style Bluetooth transport over an RFCOMM socket to a bonded device chosen by name. The
 * Socket property opens the socket lazily. Reads and writes reach it through Reader and Writer, so
 * touching either can start a connect that blocks for up to five seconds. Writes are serialized by
 * the base class's CriticalLock, which CloseConnection can also take before closing. Read and
 * write failures are reported through SetConnectionStatus or CloseConnection, while Connect,
 * Intention and status handling come from the base class.
 */
using System;
using System.IO;
using Android.Bluetooth;
using TelroZa.Core.Communication;
using Java.Util;
using TelroZa.Core.Helpers;
using System.Threading.Tasks;
using Android.Content;
using TelroZa.Core.Communication.Interfaces;
using Android.Bluetooth.LE;
using System.Linq;
using Java.Nio.Channels;
using Xamarin.Forms;
using Android.Icu.Text;

namespace DroidLib.Communication
{
    public class BluetoothAndroid : BluetoothBase
    {
        /// <summary>
        /// Request code sent with the enable-Bluetooth request in CheckForResourceEnabled.
        /// </summary>
        private static int REQUEST_ENABLE_BT = 2;
        BluetoothSocket socket;
        /// <summary>
        /// Set while the getter is opening a socket, so a re-entrant or concurrent access returns
        /// null instead of starting a second connect.
        /// </summary>
        bool awaitingSocket = false;
        /// <summary>
        /// Returns the cached socket or opens a new one. Null means there is no usable link right
        /// now: a connect is already in progress, no bonded device matches, or the connect did not
        /// finish in time.
        /// </summary>
        BluetoothSocket Socket
        {
            get
            {
                if (socket != null)
                {
                    return socket;
                }

                if (awaitingSocket)
                {
                    return null;
                }

                try
                {
                    awaitingSocket = true;
                    // Takes the first bonded device whose name contains DeviceName. If none is
                    // found, the throw is turned into null by the general catch.
                    BluetoothDevice device = Adapter?.BondedDevices?.FirstOrDefault(e => e.Name.Contains(this.DeviceName));
                    if (device == null)
                    {
                        throw (new Java.Lang.Exception("Device not found."));
                    }

                    socket = device.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
                    var task = Task.Run(async () => { await socket.ConnectAsync(); });
                    // Blocks the calling thread for at most 5000 ms. Wait returns false on timeout
                    // without throwing, and the IsConnected test below decides the outcome.
                    task.Wait(5000);

                    awaitingSocket = false;
                    if (socket.IsConnected)
                    {
                        Connected = true;
                        return socket;
                    }
                    else
                    {
                        // The socket whose connect did not finish in time is closed, which also
                        // ends that connect.
                        socket.Close();
                        socket.Dispose();
                        socket = null;
                        return null;
                    }
                }
                catch (AggregateException e)
                {
                    Console.WriteLine("Caught aggregate exception-Task.Wait behavior");
                    awaitingSocket = false;

                    // Returning true marks every inner exception as handled, so nothing is
                    // rethrown. The failed socket is then discarded and the adapter is cycled.
                    e.Handle(x =>
                    {
                        return true;
                    });
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                    resetBluetooth();
                    return null;
                }
                catch (System.Exception ex)
                {
                    awaitingSocket = false;
                    return null;
                }
            }
        }

        /// <summary>
        /// Turns the adapter off and back on after half a second, and does nothing if it is already
        /// off. Being async void, its caller continues at once and never sees its exceptions.
        /// </summary>
        async void resetBluetooth()
        {
            if (Adapter.IsEnabled)
            {
                Adapter.Disable();
                await Task.Delay(500);
                Adapter.Enable();
            }
        }
        /// <summary>
        /// Both go through Socket, so the first access may connect. When Socket is null they throw
        /// NullReferenceException, which is why callers test Socket first.
        /// </summary>
        protected Stream Reader => Socket.InputStream;
        protected Stream Writer => Socket.OutputStream;
        /// <summary>
        /// Captured once per instance. It is null on hardware without Bluetooth, which the
        /// null-conditional accesses allow for.
        /// </summary>
        protected BluetoothAdapter? Adapter { get; } = BluetoothAdapter.DefaultAdapter;

        public BluetoothAndroid(string bluetoothname) : base(bluetoothname)
        {
            // A present, enabled adapter makes the transport active at once.
            if ((Adapter != null) && (Adapter.IsEnabled))
            {
                Active = true;
            }
            else
            {
                BMMainActivity activity = BMMainActivity.Instance;
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                // Otherwise the transport waits for the main activity's next result. The handler
                // ignores the request code, so any completed result sets Active. A cancelled
                // result also reports a connection status change to the app control when
                // CompleteAppControl is set.
                activity.OnActivityCompleted += (int code, Android.App.Result resultCode, Intent data) =>
                {
                    if (resultCode == Android.App.Result.Canceled)
                    {
                        var appControl = TelroZa.Core.AppControl.CoreControl.appControl;
                        if (appControl != null)
                        {
                            if (appControl.CompleteAppControl)
                            {
                                appControl.OnConnectionStatusChanged(null, null);
                            }
                        }
                    }

                    this.Active = (resultCode != Android.App.Result.Canceled);
                };
            }
        }

        public override bool CheckForResourceEnabled()
        {
            // https://developer.android.com/guide/topics/connectivity/bluetooth#Permissions
            // Bluetooth needs to be enabled in the Android setting

            var adapter = BluetoothAdapter.DefaultAdapter;

            // Starts the system enable request and returns false without waiting for the user's
            // choice, so the caller has to check again later.
            if (!adapter.IsEnabled)
            {
                BMMainActivity activity = BMMainActivity.Instance;
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                activity.StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);

                return false;
            }
            return true;
        }

        protected override async void CloseConnection(bool doLock = true)
        {
            // Marked disconnected before any await, so callers see Connected as false at once,
            // even when the close itself still waits for CriticalLock.
            Connected = false;

            if (socket != null)
            {
                // With doLock set, the close waits until any write holding CriticalLock finishes.
                // Connect passes false to close without the lock. Active is cleared either way.
                if (doLock)
                {
                    using (await CriticalLock.LockAsync())
                    {
                        socket.Close();
                        socket.Dispose();
                    }
                }
                else
                {
                    socket.Close();
                    socket.Dispose();
                }
                socket = null;
            }
            this.Active = false;
        }
        /// <summary>
        /// Reads at most bufferSize bytes (one by default) and returns only what was read. An empty
        /// array means no socket, end of stream or a failed read.
        /// </summary>
        protected override async Task<byte[]> GetMessage(uint bufferSize = 1)
        {
            if (Socket == null)
            {
                // A missing socket is reported as lost only when the intention is not KeepClosed,
                // so a deliberate close stays quiet.
                if (Intention != ConnectIntention.KeepClosed)
                {
                    SetConnectionStatus(ConnectIntention.HoldConnection, false);
                }
                return new byte[0];
            }
            byte[] aBuffer = new byte[bufferSize];
            // A read of a socket that has since been closed ends with no bytes or fails; neither
            // tells anything of the link a reconnect has made.
            BluetoothSocket reading = socket;
            try
            {
                // Counts reads that started without returning. A read that returns resets it to
                // zero, while a read that throws leaves the count raised.
                connectionAttempt++;
                int read = await Reader.ReadAsync(aBuffer, 0, (int)bufferSize);
                // For example, bufferSize 64 with 10 bytes available gives a 10-byte array, and a
                // read of 0 gives an empty one.
                if (read < bufferSize)
                {
                    Array.Resize(ref aBuffer, read);
                }
                connectionAttempt = 0;
                // Only a read that delivered data marks the link connected. Zero bytes leave the
                // status unchanged.
                if (read > 0) SetConnectionStatus(ConnectIntention.Connected, true);
            }
            catch (Java.IO.IOException ex)
            {
                aBuffer = new byte[0];
                if (reading == socket) SetConnectionStatus(ConnectIntention.HoldConnection, false);
            }
            catch (System.Exception ex)
            {
                aBuffer = new byte[0];
                if (reading == socket) SetConnectionStatus(ConnectIntention.HoldConnection, false);
            }

            return aBuffer;
        }

        public override async void Send(string message, bool sendlength = true)
        {
            // Whitespace-only messages send nothing. Trim only affects this test; the message goes
            // out unchanged.
            if (message.Trim().Length == 0)
            {
                return;
            }
            if (Socket == null)
            {
                return;
            }
            try
            {
                using (await CriticalLock.LockAsync())
                {
                    // The prefix is the character count as a 4-byte int in the platform's byte
                    // order, followed by the ASCII bytes, one per character. So "OK" goes out as
                    // 02 00 00 00 on a little-endian device, then 4F 4B.
                    if (sendlength)
                    {
                        await Writer.WriteAndFlushAsync(message.Length);
                    }
                    await Writer.WriteAndFlushAsync(message);
                }
                // Logged after the lock is released, so logging does not hold up other writers.
                await Log(CommunicationDirection.Out, message);
            }
            catch (System.Exception ex)
            {
                // As in SendDescrite, a write error drops the socket, so the next send has to
                // connect again.
                CloseConnection();
            }
        }
        /// <summary>
        /// Writes the int as its 4 raw bytes in the platform's byte order, with no length prefix.
        /// </summary>
        public override async void Send(int message)
        {
            if (Socket == null)
            {
                return;
            }
            try
            {
                using (await CriticalLock.LockAsync())
                {
                    await Writer.WriteAndFlushAsync(message);
                }
                await Log(CommunicationDirection.Out, message);
            }
            catch (System.Exception ex)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Writes one byte per flush, then a trailer chosen so that all bytes sum to zero modulo
        /// 256. For 0x10 and 0x20 the sum is 48 and the trailer 208, giving 256. When the data
        /// already sums to zero, 256 - 0 casts to byte 0.
        /// </summary>
        async Task WriteDescrite(byte[] data)
        {
            byte chk = 0;
            foreach (byte b in data)
            {
                // Byte addition wraps, so chk holds the sum modulo 256.
                chk += b;
                await Writer.WriteAndFlushAsync(new byte[] { b });
            }
            await Writer.WriteAndFlushAsync(new byte[] { (byte)(256 - chk) });
        }

        /// <summary>
        /// Always adds the checksum trailer. It returns true only when the write completed, and
        /// false on empty data, no connection or a write error.
        /// </summary>
        public async Task<bool> SendDescrite(byte[] data, int messageType)
        {
            if (data.Length == 0)
            {
                return false;
            }

            // A reconnect is tried only when the intention is KeepConnection. Otherwise a closed
            // link just makes the call return false.
            if (!Connected || Socket == null)
            {
                if (Intention == ConnectIntention.KeepConnection)
                {
                    await Connect();
                }
            }

            if (Connected && Socket != null)
            {
                try
                {
                    using (await CriticalLock.LockAsync())
                    {
                        await Log(CommunicationDirection.Out, data, messageType, "");
                        await WriteDescrite(data);
                    }
                    return true;
                }
                catch (System.Exception ex)
                {
                    CloseConnection();
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as SendDescrite. Here descrite chooses between the checksummed byte-by-byte
        /// write and a single write of the whole array.
        /// </summary>
        public override async Task<bool> Send(byte[] data, int messageType = 0, bool descrite = false)
        {
            if (data.Length == 0)
            {
                return false;
            }

            if (!Connected || Socket == null)
            {
                if (Intention == ConnectIntention.KeepConnection)
                {
                    await Connect();
                }
            }

            if (Connected && Socket != null)
            {
                // The socket itself must also report connected. If it does not, the call returns
                // false without closing anything.
                if (Socket.IsConnected)
                {
                    try
                    {
                        using (await CriticalLock.LockAsync())
                        {
                            await Log(CommunicationDirection.Out, data, messageType);
                            if (descrite)
                            {
                                await WriteDescrite(data);
                            }
                            else
                            {
                                await Writer.WriteAndFlushAsync(data);
                            }
                        }
                        return true;
                    }
                    catch (System.Exception ex)
                    {
                        CloseConnection();
                    }
                }
            }
            return false;
        }
    }
}
