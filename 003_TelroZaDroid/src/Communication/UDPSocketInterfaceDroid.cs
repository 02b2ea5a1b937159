/*
 * UDP over raw sockets. SocketIn is bound to the local port on all interfaces and receives from
 * anyone, while SocketOut is connected to one remote endpoint, either a given IP or the broadcast
 * address. Connect talks to a known device; ConnectAny broadcasts and records the first device
 * that answers as the peer. Both start a single receive that re-arms itself in its callback with
 * the same buffer, and both set IsConnected true. Sends are fire-and-forget through BeginSend.
 * DisposeSockets closes both sockets, which ends the receive loop.
 */
using TelroZa.Core.Communication;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TelroZa.Shared;
using System.Linq;
using TelroZa.Core.Interfaces;


namespace TelroZa.Droid.Communication
{
	/// <summary>
	/// Carries the receive buffer and its socket through the async receive as its state object.
	/// </summary>
	internal class StateObject
    {
        internal byte[] sBuffer;
        internal Socket sSocket;

        internal StateObject(int size, Socket sock)
        {
            sBuffer = new byte[size];
            sSocket = sock;
        }
    }

    internal class UDPSocketInterfaceDroid: NetworkInterfaceDroid, INetworkUDPPlatform
    {
        /// <summary>
        /// Size of the single buffer that each receive loop reuses.
        /// </summary>
        const int MAX_BUF_LENGHT = 32768;

        Socket SocketIn;
        Socket SocketOut;

        /// <summary>
        /// IPAddress.Any marks that no peer is known yet, and receiveCallback replaces it with the
        /// first sender. The initial port plays no part in that check.
        /// </summary>
        EndPoint ConnectedEndPoint = new IPEndPoint(IPAddress.Any, 7);

        private ILanManager lanManager;

        public UDPSocketInterfaceDroid(ILanManager lanManager)
        {
            this.lanManager = lanManager;
        }

        public string RemoteIP
        {
            get { return ((IPEndPoint)ConnectedEndPoint).Address.ToString(); }
        }
       
        public override async Task<bool> Connect()
        {
            ((IPEndPoint)ConnectedEndPoint).Address = IPAddress.Any;
            // Only an IP literal is accepted. A host name returns false before any socket is made.
            if (!IPAddress.TryParse((string)RemoteHostName, out IPAddress remoteIPAddress))
            {
                return false;
            }

            // Refuses to connect to the device's own Wi-Fi address, compared as text with the
            // value from the LAN manager.
            if (lanManager.AssignedIp() == RemoteHostName)
            {
                return false;
            }

            IPEndPoint remoteIPEndPoint = new IPEndPoint(remoteIPAddress, RemoteServiceNameOrPort);
            IPEndPoint localIPEndpoint = new IPEndPoint(IPAddress.Any, LocalServiceNameOrPort);

            SocketIn = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            SocketOut = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // Binding throws if the port is in use. The exception leaves this method, and when the
            // call comes through the base Connect wrapper it becomes IsConnected false.
            SocketIn.Bind(localIPEndpoint); 
            // For UDP a connect only records the remote end and completes at once, so the check
            // below sees its result.
            SocketOut.Connect(remoteIPEndPoint);

            if (SocketOut.Connected)
            {
                BeginReceive();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Discovery mode needs no remote IP. Sends go to the broadcast address on remotePort, and
        /// the first reply arriving on localPort fixes RemoteIP.
        /// </summary>
        public async Task<bool> ConnectAny(int localPort, int remotePort)
        {
            ((IPEndPoint)ConnectedEndPoint).Address = IPAddress.Any;

            LocalServiceNameOrPort = localPort;
            RemoteServiceNameOrPort = remotePort;

            IPEndPoint remoteIPEndPoint = new IPEndPoint(IPAddress.Broadcast, RemoteServiceNameOrPort);
            IPEndPoint localIPEndpoint = new IPEndPoint(IPAddress.Any, LocalServiceNameOrPort);

            SocketIn = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            SocketOut = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            SocketOut.DontFragment = true;
            SocketOut.EnableBroadcast = true;
            SocketOut.MulticastLoopback = false;
            SocketIn.Bind(localIPEndpoint);
            SocketOut.Connect(remoteIPEndPoint);

            if (SocketOut.Connected)
            {
                BeginReceive();
                return true;
            }
            return false;
        }

        void BeginReceive()
        {
            // Marks the interface connected as soon as receiving starts, before any data arrives.
            IsConnected = true;
            StateObject readState = new StateObject(MAX_BUF_LENGHT, SocketIn);
            EndPoint anySender = new IPEndPoint(IPAddress.Any, 0);
            SocketIn.BeginReceiveFrom(readState.sBuffer, 0, readState.sBuffer.Length, SocketFlags.None, ref anySender, new AsyncCallback(receiveCallback), readState);

        }

        public void receiveCallback(IAsyncResult asyncReceive)
        {
            StateObject readState = (StateObject)asyncReceive.AsyncState;
            int bytesRead;
            // When no peer is known yet, the sender of this datagram is recorded as the peer.
            EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                bytesRead = readState.sSocket.EndReceiveFrom(asyncReceive, ref sender);
            }
            catch (Exception)
            {
                // The socket was closed (DisposeSockets), which ends its receiving.
                return;
            }
            if (((IPEndPoint)ConnectedEndPoint).Address == IPAddress.Any)
                ConnectedEndPoint = sender;
            
            // The whole buffer is passed along with the received length. The next receive reuses
            // the same buffer right after this returns, so a handler that keeps the data must copy
            // its first bytesRead bytes.
            ParseMessageReceived(readState.sBuffer, bytesRead);
            EndPoint anySender = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                // Re-arming fails with ObjectDisposedException once the socket is closed, which
                // ends the loop quietly.
                readState.sSocket.BeginReceiveFrom(readState.sBuffer, 0, readState.sBuffer.Length, SocketFlags.None, ref anySender, new AsyncCallback(receiveCallback), readState);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Frees the ports, so a later Connect can bind them again; a receive still pending ends.
        /// </summary>
        protected override void DisposeSockets()
        {
            SocketIn?.Close();
            SocketOut?.Close();
        }

        public async Task Send(byte[] data)
        {
            // Sends only through the connected SocketOut. The method returns as soon as the send
            // is queued, without awaiting it.
            if (SocketOut.Connected)
            {
                SocketOut.BeginSend(data, 0, data.Length, SocketFlags.None, new AsyncCallback(sendCallback), SocketOut);
            }
        }

        /// <summary>
        /// Static, so it gets the socket from AsyncState. Errors from completing the send are only
        /// written to the console.
        /// </summary>
        public static void sendCallback(IAsyncResult asyncSend)
        {
            try
            {
                Socket send = (Socket)asyncSend.AsyncState;
                if (send.Connected)
                {
                    send.EndSend(asyncSend);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }
	}
}
