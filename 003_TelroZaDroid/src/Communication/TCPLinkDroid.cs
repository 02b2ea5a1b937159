using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;

namespace TelroZa.Droid.Communication
{
    /// <summary>
    /// A serial device's byte stream over TCP, as BluetoothAndroid carries it over RFCOMM: the
    /// same connect, listen, send and log, so the Bluetooth protocol classes work over it.
    /// </summary>
    public abstract class TCPLinkDroid : BluetoothBase
    {
        /// <summary>
        /// How long a connect may take, as the Bluetooth socket's connect.
        /// </summary>
        const int ConnectTimeout = 5000;

        TcpClient client;
        NetworkStream stream;

        protected string Host { get; set; }
        protected int Port { get; set; }

        protected TCPLinkDroid(string deviceName)
            : base(deviceName)
        {
        }

        /// <summary>
        /// Takes "host" or "host:port"; without a port defaultPort is used.
        /// </summary>
        protected void SetEndpoint(string address, int defaultPort)
        {
            Host = address ?? string.Empty;
            Port = defaultPort;
            int colon = Host.LastIndexOf(':');
            if (colon > 0 && Host.IndexOf(':') == colon && int.TryParse(Host.Substring(colon + 1), out int port))
            {
                Port = port;
                Host = Host.Substring(0, colon);
            }
        }

        /// <summary>
        /// Records the wish to be connected, then opens the connection to Host:Port in place of
        /// any open one, and listens on it.
        /// </summary>
        public override async Task<bool> Connect(string name)
        {
            await base.Connect(name);
            return await Open();
        }

        async Task<bool> Open()
        {
            CloseConnection(false);
            if (string.IsNullOrEmpty(Host) || Port <= 0)
            {
                return false;
            }
            TcpClient newClient = new TcpClient();
            try
            {
                Task connect = newClient.ConnectAsync(Host, Port);
                if (await Task.WhenAny(connect, Task.Delay(ConnectTimeout)) != connect)
                {
                    newClient.Dispose();
                    return false;
                }
                await connect;
            }
            catch (Exception e)
            {
                MyDebug.Write("TCP connect " + DeviceName + " " + Host + ":" + Port, e.Message);
                newClient.Dispose();
                return false;
            }
            client = newClient;
            stream = newClient.GetStream();
            ConnectedNow();
            ListenForIncomingMessages();
            return true;
        }

        /// <summary>
        /// With doLock false the connection is closed without waiting for a send in progress.
        /// </summary>
        protected override async void CloseConnection(bool doLock = true)
        {
            Connected = false;
            if (client != null)
            {
                if (doLock)
                {
                    using (await CriticalLock.LockAsync())
                    {
                        Close();
                    }
                }
                else
                {
                    Close();
                }
            }
            Active = false;
        }

        void Close()
        {
            stream?.Dispose();
            client?.Dispose();
            stream = null;
            client = null;
        }

        /// <summary>
        /// Reads up to bufferSize bytes; empty when there is no connection, when the read fails or
        /// when the device closed the connection.
        /// </summary>
        protected override async Task<byte[]> GetMessage(uint bufferSize = 1)
        {
            NetworkStream input = stream;
            if (input == null)
            {
                if (Intention != ConnectIntention.KeepClosed)
                {
                    SetConnectionStatus(ConnectIntention.HoldConnection, false);
                }
                return new byte[0];
            }
            byte[] buffer = new byte[bufferSize];
            try
            {
                connectionAttempt++;
                int read = await input.ReadAsync(buffer, 0, (int)bufferSize);
                if (read <= 0)
                {
                    CloseConnection();
                    SetConnectionStatus(ConnectIntention.HoldConnection, false);
                    return new byte[0];
                }
                Array.Resize(ref buffer, read);
                connectionAttempt = 0;
                SetConnectionStatus(ConnectIntention.Connected, true);
            }
            catch (Exception)
            {
                buffer = new byte[0];
                SetConnectionStatus(ConnectIntention.HoldConnection, false);
            }
            return buffer;
        }

        /// <summary>
        /// With descrite true the data is followed by a checksum byte that makes the byte sum 0
        /// mod 256, as BluetoothAndroid sends it. False on empty data, without a connection or when
        /// the write fails (which closes the connection).
        /// </summary>
        public override async Task<bool> Send(byte[] data, int messageType = 0, bool descrite = false)
        {
            if (data.Length == 0)
            {
                return false;
            }
            if (!Connected && Intention == ConnectIntention.KeepConnection)
            {
                await Connect();
            }
            NetworkStream output = stream;
            if (!Connected || output == null)
            {
                return false;
            }
            try
            {
                using (await CriticalLock.LockAsync())
                {
                    await Log(CommunicationDirection.Out, data, messageType);
                    byte[] bytes = data;
                    if (descrite)
                    {
                        byte chk = 0;
                        foreach (byte b in data)
                        {
                            chk += b;
                        }
                        bytes = new byte[data.Length + 1];
                        Array.Copy(data, bytes, data.Length);
                        bytes[data.Length] = (byte)(256 - chk);
                    }
                    await output.WriteAsync(bytes, 0, bytes.Length);
                    await output.FlushAsync();
                }
                return true;
            }
            catch (Exception)
            {
                CloseConnection();
            }
            return false;
        }
    }
}
