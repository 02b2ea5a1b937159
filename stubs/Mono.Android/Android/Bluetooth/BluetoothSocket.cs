// Stands in for Android.Bluetooth.BluetoothSocket, an RFCOMM serial link: here a TCP connection
// to the device's endpoint, whose one network stream is both the input and the output stream.
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        TcpClient client;
        NetworkStream stream;

        internal BluetoothSocket(BluetoothDevice device)
        {
            this.device = device;
        }

        public bool IsConnected
        {
            get { return stream != null && client.Connected; }
        }

        public Stream InputStream
        {
            get { return stream; }
        }

        public Stream OutputStream
        {
            get { return stream; }
        }

        public async Task ConnectAsync()
        {
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                throw new Java.IO.IOException("Bluetooth is off.");
            }
            client = new TcpClient();
            try
            {
                await client.ConnectAsync(device.Host, device.Port);
            }
            catch (SocketException e)
            {
                client.Dispose();
                throw new Java.IO.IOException("read failed, socket might closed or timeout: " + e.Message);
            }
            // Before a connect succeeds, InputStream and OutputStream give null here, while
            // Android's socket hands out its streams even before connecting.
            stream = client.GetStream();
        }

        public void Close()
        {
            stream?.Dispose();
            stream = null;
            client?.Dispose();
        }

        public override void Dispose()
        {
            Close();
        }
    }
}
