// Stands in for the AutoLight tint meter that the app's AutoLight service (IAutoLight) reads over
// Bluetooth (the Bluetooth stand-in's TCP link, named in TELROZA_BT_DEVICES). Each time the service
// opens the link the meter sends the opacity readings it holds, one byte per reading (0 to 255), in
// one write; the service hands them on as one list. The readings come from the command line, one
// batch per link: the first link gets the first batch, later links the next, the last batch repeats.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace TelroZa.Devices.AutoLight
{
    [Kind("autolight", "[--port N] --readings R,R,...[;R,R,...]  the AutoLight tint meter; one batch of opacity "
        + "readings (0-255) per link")]
    public sealed class AutoLightMeter : TcpStandIn
    {
        private readonly List<byte[]> batches = new List<byte[]>();

        public AutoLightMeter(string[] args) : base(linksAtOnce: false)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": Port = int.Parse(args[i + 1]); break;
                    case "--readings":
                        batches.AddRange(args[i + 1].Split(';').Select(batch => batch.Split(',').Select(byte.Parse).ToArray()));
                        break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
        }

        protected override void Serve(NetworkStream stream)
        {
            try
            {
                if (batches.Count > 0)
                {
                    // Links counts this link already.
                    byte[] batch = batches[Math.Min(Links - 1, batches.Count - 1)];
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
    }
}
