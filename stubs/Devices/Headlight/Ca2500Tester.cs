// Stands in for the Capelec CAP 2500 headlight tester (CommCA2500, tester code CA25), reached
// through the Bluetooth stand-in (TCP, named in TELROZA_BT_DEVICES). Once the app's link is open the
// tester reports one frame per lamp measured: STX, the lamp digit and its values as text, two hex
// characters of the XOR of STX and the text, ETX. The lamps and values come from the command line;
// the app writes nothing to this tester.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TelroZa.Devices.Headlight
{
    [Kind("ca2500", "[--port N] [--gap MS] --lamp DIGIT:YAW:VERDICT[:GLARE] ...  a CAP 2500 headlight tester; "
        + "DIGIT 1 low, 2 high beam, 3/4 fog (no yaw), 5/6 direction (no glare); VERDICT G or D passes, "
        + "any other letter fails; YAW N = lamp not selected, ---- = no result")]
    public sealed class Ca2500Tester : TcpStandIn
    {
        private const byte Stx = 0x02;
        private const byte Etx = 0x03;

        private readonly int gap = 200;
        private readonly List<byte[]> frames = new List<byte[]>();
        private int linksServed;

        public Ca2500Tester(string[] args) : base(linksAtOnce: false)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": Port = int.Parse(args[i + 1]); break;
                    case "--gap": gap = int.Parse(args[i + 1]); break;
                    case "--lamp": frames.Add(Frame(args[i + 1])); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
        }

        /// <summary>How many links have had every frame sent.</summary>
        public int LinksServed => Volatile.Read(ref linksServed);

        /// <summary>
        /// The text of one lamp's frame, at the places the tester puts them: after the lamp digit
        /// the yaw (4 characters), the verdict letter and the glare (3 characters); a fog lamp has
        /// the verdict, a blank and the glare.
        /// </summary>
        private static byte[] Frame(string spec)
        {
            string[] part = spec.Split(':');
            char digit = part[0][0];
            string yaw = part.Length > 1 ? part[1] : string.Empty;
            string verdict = part.Length > 2 ? part[2] : " ";
            string glare = part.Length > 3 ? Field(part[3], 3) : string.Empty;

            string text;
            if (yaw == "N" || yaw == "----")
            {
                text = digit + yaw.PadRight(4) + verdict;
            }
            else if (digit == '3' || digit == '4')
            {
                text = digit + verdict + " " + glare;
            }
            else
            {
                text = digit + Field(yaw, 4) + verdict + (digit == '1' || digit == '2' ? glare : string.Empty);
            }

            var frame = new List<byte> { Stx };
            frame.AddRange(Encoding.ASCII.GetBytes(text));
            byte xor = frame.Aggregate((byte)0, (sum, b) => (byte)(sum ^ b));
            frame.AddRange(Encoding.ASCII.GetBytes(xor.ToString("X2")));
            frame.Add(Etx);
            return frame.ToArray();
        }

        /// <summary>A number right-aligned in a field of the width, with as many of two decimals as fit.</summary>
        private static string Field(string number, int width)
        {
            return Cap3200Link.Field(double.Parse(number, CultureInfo.InvariantCulture), width, 2);
        }

        /// <summary>
        /// Reports on one link, the links taken one after the other. Each frame goes out alone,
        /// with a pause after it, as the tester reports each lamp when it is measured.
        /// </summary>
        protected override void Serve(NetworkStream stream)
        {
            try
            {
                foreach (byte[] frame in frames)
                {
                    Thread.Sleep(gap);
                    stream.Write(frame, 0, frame.Length);
                }
                Interlocked.Increment(ref linksServed);
                // The link stays open until the app closes it.
                byte[] buffer = new byte[256];
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            catch (System.IO.IOException)
            {
                // The app dropped the link.
            }
        }
    }
}
