// The listening side of the stand-ins the app reaches over TCP: the devices behind the Bluetooth
// stand-in (named in TELROZA_BT_DEVICES) or a Moxa converter, and the upload server. Each listens
// on 127.0.0.1 and serves the links the app opens, one after the other or each on its own thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TelroZa.Devices
{
    /// <summary>
    /// Listening on 127.0.0.1 at Port, taking the app's links and counting them; Serve answers one
    /// link, which is closed when it returns.
    /// </summary>
    public abstract class TcpStandIn : IStandIn
    {
        private readonly bool linksAtOnce;
        private TcpListener listener;
        private int links;

        /// <param name="linksAtOnce">
        /// True to serve each link on its own thread (the app keeps several open); false to take
        /// the next link only when the one before has ended.
        /// </param>
        protected TcpStandIn(bool linksAtOnce)
        {
            this.linksAtOnce = linksAtOnce;
        }

        /// <summary>The port to listen on (--port); 0 asks the system for a free one.</summary>
        protected int Port { get; set; }

        /// <summary>The links the app has opened so far.</summary>
        public int Links => Volatile.Read(ref links);

        public int Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public virtual void Dispose()
        {
            listener?.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Interlocked.Increment(ref links);
                    if (linksAtOnce)
                    {
                        new Thread(() => Link(client)) { IsBackground = true }.Start();
                    }
                    else
                    {
                        Link(client);
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Stopped.
            }
        }

        private void Link(TcpClient client)
        {
            using (client)
            {
                Serve(client.GetStream());
            }
        }

        /// <summary>Answers one link until it ends.</summary>
        protected abstract void Serve(NetworkStream stream);
    }
}
