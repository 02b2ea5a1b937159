// Stands in for the Capelec CAP 4350 OBD adapter plugged into a vehicle (CommCAP4350OBD, tester
// code 4350), reached through the Bluetooth stand-in (TCP, named in TELROZA_BT_DEVICES; the name
// must contain "BMST4350-"). The app writes packets [family][code][argument][sum of the bytes
// before it]; the adapter answers each with one packet ending in the same kind of sum:
//   F D          46 44, model (15 chars), firmware (5), serial (10)
//   F W/S/R/I    the family and code (F I fails with a NACK unless the vehicle speaks the protocol)
//   F H 80/00    46 48, scan status bits (A7..A1 = ISO27145, J1939, ISO15765, ISO14230, ISO9141, VPW,
//                PWM, A0 = scan in progress)
//   M A / M Q    enter / leave the CAP851x emulation: the family and code
//   Z sv pid     5A, sv+40, record count, records of 7 bytes: lead byte, PID, index, 4 value bytes
//                (big-endian). Service 03 records are a lead byte and 3 fault codes of 2 bytes; the
//                app reads the monitor status of service 01 PID 01 (MIL bit 7, fault count) from the
//                first record's lead byte. VIN records carry 4 characters each, the first padded
//                with NULs in front. The OBFCM totals sit in records 1, 3 and 5, where the app
//                reads them (the records between carry 0), distances and energy in 0.1 units,
//                fuel in 0.01 L.
//   NACK         41, flags (80 bad checksum, 40 bad command, 10 no OBD answer, 04 init failed),
//                emulation (bits 7-3 all set) and active protocol (bits 2-0)
// On a new link the adapter detects the vehicle's protocol by itself; F S stops that, F I picks
// one, F R detects again. Without an active protocol, or for data the vehicle has not got (no
// value given on the command line), a service request gets "no OBD answer". The vehicle data
// comes from the command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace TelroZa.Devices.Obd
{
    [Kind("obd", "[--port N] --serial TEXT [--model TEXT] [--firmware TEXT] [--protocols ISO15765,...] [--vin VIN] "
        + "[--mil on|off] [--dtc P0133,U0159,...] [--distance KM] [--fuel L] [--distance-engine-off KM] "
        + "[--distance-engine-on KM] [--distance-charge-increasing KM] [--fuel-charge-depleting L] "
        + "[--fuel-charge-increasing L] [--grid-energy KWH]  the CAP 4350 OBD adapter in a vehicle; a serial "
        + "\"NNNN-LOCK\" with LOCK > 0 carries a licence lock; protocols: PWM, VPW, ISO9141, ISO14230, "
        + "ISO15765 (default), J1939, ISO27145")]
    public sealed class ObdAdapter : TcpStandIn
    {
        private const byte Nack = 0x41;
        private const byte BadChecksum = 0x80;
        private const byte BadCommand = 0x40;
        private const byte NoObdAnswer = 0x10;
        private const byte InitFailed = 0x04;

        /// <summary>The scan status bit of each protocol is 1 shifted by its number (PWM 1 ... ISO27145 7).</summary>
        private static readonly string[] ProtocolNames = { "", "PWM", "VPW", "ISO9141", "ISO14230", "ISO15765", "J1939", "ISO27145" };

        private readonly object sync = new object();
        private readonly List<string> received = new List<string>();
        private readonly string model = "CAP4350";
        private readonly string firmware = "1.00";
        private readonly string serial;
        private readonly List<int> protocols = new List<int>();
        private readonly string vin;
        private readonly Dictionary<string, double> totals = new Dictionary<string, double>();
        private bool mil;
        private List<string> faultCodes = new List<string>();
        private int activeProtocol;
        private bool emulation;
        private int scanPolls = -1;

        public ObdAdapter(string[] args) : base(linksAtOnce: true)
        {
            string[] totalNames =
            {
                "--distance", "--fuel", "--distance-engine-off", "--distance-engine-on", "--distance-charge-increasing",
                "--fuel-charge-depleting", "--fuel-charge-increasing", "--grid-energy"
            };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": Port = int.Parse(value); break;
                    case "--serial": serial = value; break;
                    case "--model": model = value; break;
                    case "--firmware": firmware = value; break;
                    case "--vin": vin = value; break;
                    case "--mil": mil = value == "on"; break;
                    case "--dtc": faultCodes = value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList(); break;
                    case "--protocols":
                        protocols.AddRange(value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(ProtocolNumber));
                        break;
                    default:
                        if (!totalNames.Contains(args[i]))
                        {
                            throw new ArgumentException("unknown option " + args[i]);
                        }
                        totals[args[i].Substring(2)] = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                }
            }
            if (serial == null || serial.Length > 10 || model.Length > 15 || firmware.Length > 5)
            {
                throw new ArgumentException("--serial is needed; serial, model and firmware take at most 10, 15 and 5 characters");
            }
            if (protocols.Count == 0)
            {
                protocols.Add(ProtocolNumber("ISO15765"));
            }
        }

        /// <summary>The requests received so far, as hex ("46-44-8A").</summary>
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

        private static int ProtocolNumber(string name)
        {
            int number = Array.IndexOf(ProtocolNames, name.Trim().ToUpperInvariant());
            if (number < 1)
            {
                throw new ArgumentException("unknown protocol " + name);
            }
            return number;
        }

        /// <summary>Serves one link (a page's connection); each link has a thread of its own.</summary>
        protected override void Serve(NetworkStream stream)
        {
            lock (sync)
            {
                activeProtocol = protocols[0];
            }
            var pending = new List<byte>();
            byte[] buffer = new byte[256];
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(count));
                    byte[] reply;
                    while ((reply = TakeRequest(pending)) != null)
                    {
                        if (reply.Length > 0)
                        {
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                // The app closed the link.
            }
        }

        /// <summary>
        /// Takes one request off the front of the bytes and returns its reply (empty for the
        /// app's one-byte ACK/NACK, which get none), or null while the request is incomplete.
        /// </summary>
        private byte[] TakeRequest(List<byte> pending)
        {
            if (pending.Count == 0)
            {
                return null;
            }
            if (pending[0] == 0x06 || pending[0] == 0x15)
            {
                pending.RemoveAt(0);
                return new byte[0];
            }
            int length = RequestLength(pending[0], pending.Count > 1 ? pending[1] : (byte)0);
            if (length == 0)
            {
                Record(pending.ToArray());
                pending.Clear();
                return Reply(Nack, BadCommand, NackState());
            }
            if (pending.Count < length)
            {
                return null;
            }
            byte[] request = pending.Take(length).ToArray();
            pending.RemoveRange(0, length);
            Record(request);
            if (Sum(request, length - 1) != request[length - 1])
            {
                return Reply(Nack, BadChecksum, NackState());
            }
            lock (sync)
            {
                return Answer((char)request[0], request[1], length > 3 ? request[2] : (byte)0);
            }
        }

        /// <summary>Request lengths by family and code; 0 for a family the adapter does not know.</summary>
        private static int RequestLength(byte family, byte code)
        {
            switch ((char)family)
            {
                case 'F':
                    return code == 'W' || code == 'I' || code == 'H' ? 4 : 3;
                case 'M':
                    return 3;
                case 'Z':
                case 'R':
                    return 4;
                default:
                    return 0;
            }
        }

        private byte[] Answer(char family, byte code, byte argument)
        {
            switch (family)
            {
                case 'F':
                    return AnswerF((char)code, argument);
                case 'M':
                    if (code != 'A' && code != 'Q')
                    {
                        return Reply(Nack, BadCommand, NackState());
                    }
                    emulation = code == 'A';
                    return Reply((byte)'M', code);
                default:
                    return AnswerService((byte)family, code, argument);
            }
        }

        private byte[] AnswerF(char code, byte argument)
        {
            switch (code)
            {
                case 'D':
                    string text = model.PadRight(15) + firmware.PadRight(5) + serial.PadRight(10);
                    return Reply(new byte[] { (byte)'F', (byte)'D' }.Concat(Encoding.ASCII.GetBytes(text)).ToArray());
                case 'W':
                    return Reply((byte)'F', (byte)'W');
                case 'S':
                    activeProtocol = 0;
                    return Reply((byte)'F', (byte)'S');
                case 'R':
                    activeProtocol = protocols[0];
                    return Reply((byte)'F', (byte)'R');
                case 'I':
                    if (!protocols.Contains(argument))
                    {
                        activeProtocol = 0;
                        return Reply(Nack, InitFailed, NackState());
                    }
                    activeProtocol = argument;
                    return Reply((byte)'F', (byte)'I');
                case 'H':
                    // A scan reports "in progress" to its start and to the first status request.
                    if (argument == 0x80)
                    {
                        scanPolls = 0;
                    }
                    bool scanning = scanPolls == 0 || (argument == 0x00 && scanPolls == 1);
                    scanPolls = scanPolls >= 0 ? scanPolls + 1 : scanPolls;
                    byte bits = scanning ? (byte)0x01 : (byte)protocols.Sum(p => 1 << p);
                    return Reply((byte)'F', (byte)'H', bits);
                default:
                    return Reply(Nack, BadCommand, NackState());
            }
        }

        private byte[] AnswerService(byte family, byte service, byte pid)
        {
            if (activeProtocol == 0)
            {
                return Reply(Nack, NoObdAnswer, NackState());
            }
            List<byte[]> records = null;
            switch (service)
            {
                case 0x01:
                    if (pid == 0x01)
                    {
                        byte status = (byte)((mil ? 0x80 : 0) | Math.Min(faultCodes.Count, 0x7F));
                        records = new List<byte[]> { new byte[] { status, pid, 1, status, 0x00, 0x00, 0x00 } };
                    }
                    break;
                case 0x03:
                    records = FaultCodeRecords();
                    break;
                case 0x04:
                    faultCodes = new List<string>();
                    mil = false;
                    records = new List<byte[]>();
                    break;
                case 0x09:
                    records = pid == 0x02 ? VinRecords(pid) : TotalsRecords(pid);
                    break;
            }
            if (records == null)
            {
                return Reply(Nack, NoObdAnswer, NackState());
            }
            var reply = new List<byte> { family, (byte)(service + 0x40), (byte)records.Count };
            records.ForEach(reply.AddRange);
            // The app reads the first record's lead byte and PID even when there is none.
            while (reply.Count < 5)
            {
                reply.Add(0x00);
            }
            return Reply(reply.ToArray());
        }

        /// <summary>Three codes a record; unused places stay 00 00 ("P0000").</summary>
        private List<byte[]> FaultCodeRecords()
        {
            var records = new List<byte[]>();
            for (int i = 0; i < faultCodes.Count; i += 3)
            {
                var record = new byte[7];
                for (int j = 0; j < 3 && i + j < faultCodes.Count; j++)
                {
                    string code = faultCodes[i + j];
                    int letter = "PCBU".IndexOf(char.ToUpperInvariant(code[0]));
                    int number = int.Parse(code.Substring(1), NumberStyles.HexNumber);
                    record[1 + 2 * j] = (byte)((letter << 6) | (number >> 8));
                    record[2 + 2 * j] = (byte)(number & 0xFF);
                }
                records.Add(record);
            }
            return records;
        }

        private List<byte[]> VinRecords(byte pid)
        {
            if (vin == null)
            {
                return null;
            }
            string padded = new string('\0', (4 - vin.Length % 4) % 4) + vin;
            var records = new List<byte[]>();
            for (int i = 0; i < padded.Length; i += 4)
            {
                records.Add(new byte[] { 0x00, pid, (byte)(i / 4 + 1) }.Concat(Encoding.ASCII.GetBytes(padded.Substring(i, 4))).ToArray());
            }
            return records;
        }

        /// <summary>
        /// The values at records 1, 3 and 5 of each OBFCM PID, where the app reads them; the
        /// records it does not read carry 0. A PID the vehicle has no value for is not supported.
        /// </summary>
        private List<byte[]> TotalsRecords(byte pid)
        {
            (string Name, double Scale)[] values;
            switch (pid)
            {
                case 0x17:
                    values = new[] { ("distance", 10.0), ("fuel", 100.0) };
                    break;
                case 0x1A:
                    values = new[] { ("distance-engine-off", 10.0), ("distance-engine-on", 10.0), ("distance-charge-increasing", 10.0) };
                    break;
                case 0x1B:
                    values = new[] { ("fuel-charge-depleting", 100.0), ("fuel-charge-increasing", 100.0) };
                    break;
                case 0x1C:
                    values = new[] { ((string)null, 0.0), (null, 0.0), ("grid-energy", 10.0) };
                    break;
                default:
                    return null;
            }
            if (values.Any(v => v.Name != null && !totals.ContainsKey(v.Name)))
            {
                return null;
            }
            var records = new List<byte[]>();
            foreach (var value in values)
            {
                uint raw = value.Name == null ? 0 : (uint)Math.Round(totals[value.Name] * value.Scale);
                records.Add(TotalRecord(pid, records.Count + 1, 0));
                records.Add(TotalRecord(pid, records.Count + 1, raw));
            }
            return records;
        }

        private static byte[] TotalRecord(byte pid, int index, uint value)
        {
            return new byte[] { 0x00, pid, (byte)index, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>The NACK's second byte: the emulation bits (7-3) and the active protocol (2-0).</summary>
        private byte NackState()
        {
            return (byte)((emulation ? 0xF8 : 0x00) | activeProtocol);
        }

        /// <summary>The bytes with the sum of all of them appended.</summary>
        private static byte[] Reply(params byte[] bytes)
        {
            byte[] reply = new byte[bytes.Length + 1];
            Array.Copy(bytes, reply, bytes.Length);
            reply[bytes.Length] = Sum(bytes, bytes.Length);
            return reply;
        }

        private static byte Sum(IList<byte> bytes, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += bytes[i];
            }
            return (byte)sum;
        }

        private void Record(byte[] request)
        {
            string hex = BitConverter.ToString(request);
            lock (received)
            {
                received.Add(hex);
            }
            Console.WriteLine("obd received: " + hex);
        }
    }
}
