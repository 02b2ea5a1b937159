// Stands in for Android.Bluetooth.BluetoothDevice: a paired device, reached over TCP at the
// endpoint TELROZA_BT_DEVICES gives for it; its Address is that endpoint, "host:port".
namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string host, int port)
        {
            Name = name;
            Host = host;
            Port = port;
        }

        public string Name { get; }

        public string Address
        {
            get { return Host + ":" + Port; }
        }

        internal string Host { get; }

        internal int Port { get; }

        /// <summary>The service id is not needed: the TCP endpoint is the serial port.</summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(this);
        }
    }
}
