using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace TelroZa.Tests.Emission
{
    /// <summary>
    /// The far end of an analyser's Bluetooth link for the decode tests: listens on 127.0.0.1
    /// (paired through TELROZA_BT_DEVICES), and once the app's link is open sends the replies
    /// made for the analyser, each as one write with a pause after it; with afterRequest it first
    /// waits for the app to write something. Keeps what the app writes.
    /// </summary>
    internal sealed class ReplyDevice : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<byte> written = new List<byte>();
        private readonly SemaphoreSlim request = new SemaphoreSlim(0);
        private readonly byte[][] replies;
        private readonly bool afterRequest;
        private TcpClient client;

        public ReplyDevice(bool afterRequest, params byte[][] replies)
        {
            this.replies = replies;
            this.afterRequest = afterRequest;
            listener.Start();
            Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Every byte the app wrote.</summary>
        public byte[] Written
        {
            get
            {
                lock (written)
                {
                    return written.ToArray();
                }
            }
        }

        private async Task Serve()
        {
            try
            {
                client = await listener.AcceptTcpClientAsync();
                NetworkStream stream = client.GetStream();
                _ = Task.Run(() => Read(stream));
                if (afterRequest)
                {
                    await request.WaitAsync(5000);
                }
                foreach (byte[] reply in replies)
                {
                    await Task.Delay(150);
                    await stream.WriteAsync(reply, 0, reply.Length);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is System.IO.IOException)
            {
            }
        }

        private async Task Read(NetworkStream stream)
        {
            byte[] buffer = new byte[256];
            try
            {
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    lock (written)
                    {
                        written.AddRange(new ArraySegment<byte>(buffer, 0, read));
                    }
                    request.Release();
                }
            }
            catch (Exception e) when (e is ObjectDisposedException || e is System.IO.IOException)
            {
            }
        }

        public void Dispose()
        {
            listener.Stop();
            client?.Dispose();
        }
    }
}
