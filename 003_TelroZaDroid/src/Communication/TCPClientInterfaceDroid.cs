using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DroidLib.Communication;
using TelroZa.Core;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;

namespace TelroZa.Droid.Communication
{
    /// <summary>
    /// A TCP client: the station's link for fault photos (Settings.LaneIP, port 65000) and the
    /// TCP device of a LAN brake tester. A photo goes out, and comes in, as one frame: the test
    /// GUID and the fault GUID as ASCII, each padded to the length of MyVar.EmptyGuid, then the
    /// image length as a 4-byte little-endian int, then the image. Every received chunk also goes
    /// to OnDataReceived.
    /// </summary>
    public class TCPClientInterfaceDroid : INetworkTCPLAN
    {
        /// <summary>
        /// How long a connect may take, as the Bluetooth socket's connect.
        /// </summary>
        const int ConnectTimeout = 5000;
        const int ReadBufferSize = 8192;

        /// <summary>
        /// The device this link belongs to (a LAN tester's system and serial number); empty for
        /// the station's link. Only named in the debug output.
        /// </summary>
        readonly string deviceName;
        readonly string srNo;

        readonly object sync = new object();
        readonly List<byte> received = new List<byte>();
        string host;
        int port;
        TcpClient client;
        NetworkStream stream;

        public event OnFaultPhotoReceivedEventHandler OnFaultPhotoReceived;
        public event OnDataReceivedEventHandler OnDataReceived;

        public TCPClientInterfaceDroid()
            : this(string.Empty, string.Empty)
        {
        }

        public TCPClientInterfaceDroid(string deviceName, string srNo)
        {
            this.deviceName = deviceName;
            this.srNo = srNo;
        }

        public bool Connected
        {
            get
            {
                lock (sync)
                {
                    return stream != null && client.Connected;
                }
            }
        }

        /// <summary>
        /// Closes the link and sets the endpoint the next Connect uses.
        /// </summary>
        public void Reset(string host, int port)
        {
            Disconnect();
            lock (sync)
            {
                this.host = host;
                this.port = port;
            }
        }

        public bool Connect(string host, int port)
        {
            Reset(host, port);
            return Connect();
        }

        /// <summary>
        /// Connects to the endpoint last set; true when connected, also when it already was.
        /// </summary>
        public bool Connect()
        {
            string connectHost;
            int connectPort;
            lock (sync)
            {
                if (stream != null && client.Connected)
                {
                    return true;
                }
                connectHost = host;
                connectPort = port;
            }
            if (string.IsNullOrEmpty(connectHost))
            {
                return false;
            }

            TcpClient newClient = new TcpClient();
            try
            {
                if (!newClient.ConnectAsync(connectHost, connectPort).Wait(ConnectTimeout) || !newClient.Connected)
                {
                    newClient.Dispose();
                    return false;
                }
            }
            catch (Exception e)
            {
                MyDebug.Write("TCP connect " + deviceName + " " + srNo, e.GetBaseException().Message);
                newClient.Dispose();
                return false;
            }

            NetworkStream newStream = newClient.GetStream();
            lock (sync)
            {
                client = newClient;
                stream = newStream;
                received.Clear();
            }
            Task.Run(() => Listen(newClient, newStream));
            return true;
        }

        public void Disconnect()
        {
            lock (sync)
            {
                stream?.Dispose();
                client?.Dispose();
                stream = null;
                client = null;
            }
        }

        public void Send(string text)
        {
            Send(Encoding.ASCII.GetBytes(text));
        }

        public void Send(byte[] data)
        {
            Write(data);
        }

        /// <summary>
        /// Sends the photo as one frame; false when it could not be written.
        /// </summary>
        public bool Send(ImageData image)
        {
            int guidLength = MyVar.EmptyGuid.Length;
            byte[] image1 = image.Image ?? new byte[0];
            List<byte> frame = new List<byte>();
            frame.AddRange(Encoding.ASCII.GetBytes((image.TestGuid ?? string.Empty).PadRight(guidLength).Substring(0, guidLength)));
            frame.AddRange(Encoding.ASCII.GetBytes((image.FaultGuid ?? string.Empty).PadRight(guidLength).Substring(0, guidLength)));
            frame.AddRange(BitConverter.GetBytes(image1.Length));
            frame.AddRange(image1);
            return Write(frame.ToArray());
        }

        /// <summary>
        /// Connects first when needed; a failed write closes the link.
        /// </summary>
        bool Write(byte[] data)
        {
            if (!Connect())
            {
                return false;
            }
            NetworkStream output;
            lock (sync)
            {
                output = stream;
            }
            try
            {
                output.Write(data, 0, data.Length);
                output.Flush();
                return true;
            }
            catch (Exception e)
            {
                MyDebug.Write("TCP send " + deviceName + " " + srNo, e.Message);
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Reads until the link closes; the link is dropped when the other end closes it.
        /// </summary>
        async Task Listen(TcpClient listenClient, NetworkStream input)
        {
            await input.ReadUntilClosedAsync(ReadBufferSize, chunk =>
            {
                OnDataReceived?.Invoke(chunk);
                ReadPhotos(chunk);
            });
            lock (sync)
            {
                if (client != listenClient)
                {
                    return;
                }
            }
            Disconnect();
        }

        /// <summary>
        /// Collects the received bytes and hands on each complete photo frame. Frames are only
        /// read while someone listens for photos.
        /// </summary>
        void ReadPhotos(byte[] chunk)
        {
            if (OnFaultPhotoReceived == null)
            {
                return;
            }
            int guidLength = MyVar.EmptyGuid.Length;
            int header = 2 * guidLength + 4;
            List<(string TestGuid, string FaultGuid, byte[] Image)> photos = new List<(string, string, byte[])>();
            lock (sync)
            {
                received.AddRange(chunk);
                while (received.Count >= header)
                {
                    byte[] head = received.GetRange(0, header).ToArray();
                    int length = BitConverter.ToInt32(head, 2 * guidLength);
                    if (received.Count < header + length)
                    {
                        break;
                    }
                    string testGuid = Encoding.ASCII.GetString(head, 0, guidLength).Trim();
                    string faultGuid = Encoding.ASCII.GetString(head, guidLength, guidLength).Trim();
                    byte[] image = received.GetRange(header, length).ToArray();
                    received.RemoveRange(0, header + length);
                    photos.Add((testGuid, faultGuid, image));
                }
            }
            foreach (var photo in photos)
            {
                OnFaultPhotoReceived?.Invoke(photo.TestGuid, photo.FaultGuid, photo.Image);
            }
        }
    }
}
