// Stands in for the AutoLight tint meter that the app's AutoLight service (IAutoLight) reads over
// Bluetooth (the Bluetooth stand-in's TCP link, named in TELROZA_BT_DEVICES). Each time the service
// opens the link the meter sends the opacity readings it holds, one byte per reading (0 to 255), in
// one write; the service hands them on as one list. The readings come from the command line, one
// batch per link: the first link gets the first batch, later links the next, the last batch repeats.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TelroZa.Devices.AutoLight
{
    [Kind("autolight", "[--port N] --readings R,R,...[;R,R,...]  the AutoLight tint meter; one batch of opacity "
        + "readings (0-255) per link")]
    public sealed class AutoLightMeter : IStandIn
    {
        private readonly int port;
        private readonly List<byte[]> batches = new List<byte[]>();
        private TcpListener listener;
        private int links;

        public AutoLightMeter(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--readings":
                        batches.AddRange(args[i + 1].Split(';').Select(batch => batch.Split(',').Select(byte.Parse).ToArray()));
                        break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
        }

        /// <summary>How many links the meter has answered.</summary>
        public int Links => Volatile.Read(ref links);

        public int Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        Answer(client.GetStream());
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Stopped.
            }
        }

        private void Answer(NetworkStream stream)
        {
            try
            {
                int link = Interlocked.Increment(ref links) - 1;
                if (batches.Count > 0)
                {
                    byte[] batch = batches[Math.Min(link, batches.Count - 1)];
                    stream.Write(batch, 0, batch.Length);
                }
                // The link stays open until the service closes it.
                byte[] buffer = new byte[256];
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            catch (System.IO.IOException)
            {
                // The service dropped the link.
            }
        }

        public void Dispose()
        {
            listener?.Stop();
        }
    }
}
