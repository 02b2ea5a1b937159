// Stands in for the serial link of a tester's Bluetooth module (the X010 and X200 brake testers,
// the X05 speedometer). The Bluetooth stand-in of stubs/Mono.Android reaches a paired device over
// TCP (TELROZA_BT_DEVICES "BM X010-01=127.0.0.1:PORT"), as does a Moxa serial-to-TCP converter
// (Settings.MoxaX010IP "127.0.0.1:PORT"), so the tester listens on a TCP port on 127.0.0.1, takes
// one link at a time, and exchanges the bytes its serial port would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace TelroZa.Devices
{
    /// <summary>
    /// The serial link shared by the tester stand-ins: one link at a time, a timer that sends the
    /// tester's periodic frames while a link is up, and the options of the command line.
    /// </summary>
    public abstract class SerialTesterStandIn : TcpStandIn
    {
        private readonly string[] args;
        private readonly object sendLock = new object();
        private NetworkStream stream;
        private CancellationTokenSource stop = new CancellationTokenSource();

        protected SerialTesterStandIn(string[] args) : base(linksAtOnce: false)
        {
            this.args = args ?? new string[0];
            Port = (int)Number("port", 0);
        }

        /// <summary>Time between two periodic frames (realtime data).</summary>
        protected virtual TimeSpan Period => TimeSpan.FromMilliseconds(100);

        /// <summary>True while the app's link is open.</summary>
        public bool LinkOpen => stream != null;

        public override void Dispose()
        {
            stop.Cancel();
            base.Dispose();
            Close();
        }

        /// <summary>Drops the link, as a tester switched off would.</summary>
        public void Close()
        {
            lock (sendLock)
            {
                stream?.Dispose();
                stream = null;
            }
        }

        protected override void Serve(NetworkStream own)
        {
            Close();
            lock (sendLock)
            {
                stream = own;
            }
            Connected();
            _ = Task.Run(() => Tick(own.Socket, stop.Token));
            byte[] buffer = new byte[1024];
            try
            {
                int read;
                while ((read = own.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] chunk = new byte[read];
                    Array.Copy(buffer, chunk, read);
                    lock (this)
                    {
                        Received(chunk);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task Tick(Socket socket, CancellationToken token)
        {
            while (!token.IsCancellationRequested && socket.Connected)
            {
                lock (this)
                {
                    Periodic();
                }
                try
                {
                    await Task.Delay(Period, token);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>Writes one frame to the app; does nothing without a link.</summary>
        protected void Send(byte[] frame)
        {
            lock (sendLock)
            {
                try
                {
                    stream?.Write(frame, 0, frame.Length);
                    stream?.Flush();
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>A link came up.</summary>
        protected virtual void Connected()
        {
        }

        /// <summary>Bytes from the app, in the pieces they arrived in.</summary>
        protected abstract void Received(byte[] chunk);

        /// <summary>Runs every Period while the link is up.</summary>
        protected abstract void Periodic();

        /// <summary>The value of --name as a number (invariant culture), or the default.</summary>
        protected double Number(string name, double defaultValue)
        {
            string text = Text(name, null);
            return text == null ? defaultValue : double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>The value of --name, or the default.</summary>
        protected string Text(string name, string defaultValue)
        {
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--" + name)
                {
                    return args[i + 1];
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// "adr=value,adr=value" pairs (a tester's configuration addresses), from --name or from
        /// the file --name-file.
        /// </summary>
        protected Dictionary<int, int> Pairs(string name)
        {
            var pairs = new Dictionary<int, int>();
            string text = Text(name, null);
            string file = Text(name + "-file", null);
            if (file != null)
            {
                text = File.ReadAllText(file);
            }
            foreach (string pair in (text ?? "").Split(new[] { ',', ';', '\n', '\r', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                pairs[int.Parse(parts[0], CultureInfo.InvariantCulture)] = int.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            return pairs;
        }

        /// <summary>XOR of the bytes before the last one, the check byte of the brake testers.</summary>
        protected static byte Xor(byte[] frame, int count)
        {
            byte check = 0;
            for (int i = 0; i < count; i++)
            {
                check ^= frame[i];
            }
            return check;
        }
    }
}
