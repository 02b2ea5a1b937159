// Stands in for the serial Bluetooth module inside a tester, the module whose name and serial
// settings the app's "rename Bluetooth tester" page writes (PairedDeviceInfo.RenameDevice). It takes
// the link the Bluetooth stand-in opens to it (TCP, named in TELROZA_BT_DEVICES) and records what
// the app writes: the "///" escape into command mode, sent alone, and the AT commands, each ended
// by a carriage return. Like the module, it answers nothing: the rename reads no reply.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace TelroZa.Devices.BtModule
{
    [Kind("btmodule", "[--port N]  a tester's Bluetooth module; prints the rename commands it receives")]
    public sealed class BtModule : TcpStandIn
    {
        private readonly List<string> received = new List<string>();

        public BtModule(string[] args) : base(linksAtOnce: false)
        {
            int at = Array.IndexOf(args, "--port");
            Port = at >= 0 && at + 1 < args.Length ? int.Parse(args[at + 1]) : 0;
        }

        /// <summary>The escape and the commands received so far, without their carriage returns.</summary>
        public IReadOnlyList<string> Received
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        /// <summary>Reads one link; the links come one after the other, as the app connects again for each rename.</summary>
        protected override void Serve(NetworkStream stream)
        {
            var pending = new StringBuilder();
            byte[] buffer = new byte[256];
            int count;
            try
            {
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    // The escape comes alone, with a pause on each side and no carriage return.
                    if (pending.ToString() == "///")
                    {
                        Record("///");
                        pending.Clear();
                    }
                    int end;
                    while ((end = pending.ToString().IndexOf('\r')) >= 0)
                    {
                        Record(pending.ToString(0, end));
                        pending.Remove(0, end + 1);
                    }
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
            {
                // The app closed the link.
            }
        }

        private void Record(string command)
        {
            lock (received)
            {
                received.Add(command);
            }
            Console.WriteLine("btmodule received: " + command);
        }
    }
}
