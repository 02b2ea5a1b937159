/*
 * UdpClient-based UDP interface. Connect points one client at the remote endpoint for sending and
 * binds a second to the local port. It keeps one receive pending at a time by re-arming it in each
 * callback. Received datagrams go out through the base class's MessageReceived event, and Send
 * drops any error.
 */
using TelroZa.Core.Communication;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TelroZa.Shared;
using System.Linq;

namespace TelroZa.Droid.Communication
{
	//UDPClient
	internal class UDPClientInterfaceDroid: NetworkInterfaceDroid, INetworkUDPPlatform
    {
        UdpClient udpClientSend;
        UdpClient udpClientReceive;

        public UDPClientInterfaceDroid()
            : base()
        {
            udpClientSend = new UdpClient();
            udpClientReceive = new UdpClient();
		}

        public string RemoteIP
        {
            get {return "";}
        }

        public void Connect(string srNo)
        {
        }

        public override async Task<bool> Connect()
        {
            // Cleared at the start. If CloseConnection sets it while this runs, the sockets are
            // closed after the connect completes.
            closeconnection = false;
            if (connectionInProgress)
                return IsConnected;

            connectionInProgress = true;

            try
            {
                // This class does not override DisposeSockets, so the call runs the empty base
                // method.
                DisposeSockets();

                udpClientSend.Connect(RemoteHostName, RemoteServiceNameOrPort);
                
                IPEndPoint any = new IPEndPoint(IPAddress.Any, LocalServiceNameOrPort);
                // Replaces the receive client with one bound to the local port on every interface.
                // A bind failure lands in the catch and returns false.
                udpClientReceive = new UdpClient(any);

                udpClientReceive.BeginReceive(new AsyncCallback(ReceiveCallback), null);

                IsConnected = true;
            }
            catch (Exception)
            {
                IsConnected = false;
            }

            connectionInProgress = false;
            if(IsConnected && closeconnection)
            {
                CloseConnection();
            }
            return IsConnected;
        }

        public void ReceiveCallback(IAsyncResult ar)
        {
            IPEndPoint any = new IPEndPoint(IPAddress.Any, LocalServiceNameOrPort);
            Byte[] receiveBytes = udpClientReceive.EndReceive(ar, ref any);

            // A datagram of exactly 8192 bytes gets its last two bytes overwritten with fixed
            // values before it is passed on.
            if(receiveBytes.Length == 8192)
            {
                receiveBytes[receiveBytes.Length-2] = 0x10;
                receiveBytes[receiveBytes.Length-1] = 0x03;
            }
            ParseMessageReceived(receiveBytes, receiveBytes.Length);

            // Re-arms the receive. An exception from EndReceive skips this line, which ends the
            // receive loop.
            udpClientReceive.BeginReceive(new AsyncCallback(ReceiveCallback), null);
        }

        public async Task Send(byte[] data)
        {
            try
            {
                // Exceptions are swallowed, so a failed send is silent.
                await udpClientSend.SendAsync(data, data.Length);
            }
            catch (Exception)
            { }
        }

        public async Task<bool> ConnectAny(int localPort, int remotePort)
        {
            return false;
        }
    }
}
