// Stands in for the X010 car brake tester on its Bluetooth serial link (CommX010Bluetooth), with
// the values of one test given on the command line. Frames to the app: 0A 0A, payload length
// (2 bytes, high first), packet id (X010_Packet), packet number, payload (words high byte first),
// XOR of the bytes before it. Frames from the app: 0A 0A, length (1 byte), packet id, payload.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TelroZa.Devices
{
    [Kind("x010", "[--port N] [--bf-left daN] [--bf-right daN] [--weight-left kg] [--weight-right kg] [--pedal daN] " +
        "[--sideslip m/km] [--axle N] [--serial N] [--run-frames N] [--config adr=value,...|--config-file F] [--print-file F]")]
    public class X010Tester : SerialTesterStandIn
    {
        // Packet ids (X010_Packet) and the app's own frames.
        private const byte Mark = 0x0A;
        private const byte AckId = 0x05;
        private const byte RequestId = 0x07;
        private const byte AxleKeyDataId = 0x14;
        private const byte TotalKeyDataId = 0x1E;
        private const byte RealtimeId = 0x28;
        private const byte ConfigId = 0x32;
        private const byte PrintId = 0x46;
        private const byte IrCommandId = 0x01;

        // Key codes the app sends (X010_IR) and the codes the tester shows back for them.
        private const byte StartLeft = 6;
        private const byte StartBoth = 7;
        private const byte StartRight = 8;
        private const byte NoCommand = 0x3E;
        private static readonly Dictionary<int, byte> Feedback = new Dictionary<int, byte>
        {
            { 0, 11 }, { 1, 13 }, { 2, 2 }, { 3, 12 }, { 4, 10 }, { 5, 15 }, { 6, 38 }, { 7, 0 }, { 8, 1 }, { 9, 14 },
            { 10, 33 }, { 11, 32 }, { 12, 36 }, { 13, 12 }, { 14, 13 }, { 15, 28 }, { 16, 17 }, { 17, 18 }, { 18, 19 },
            { 19, 26 }, { 20, 37 }, { 21, 20 }, { 22, 21 }, { 23, 22 }, { 24, 3 }, { 25, 27 }, { 26, 23 }, { 27, 24 },
            { 28, 25 }, { 29, 4 }, { 30, 29 }, { 31, 16 }, { 32, 30 }, { 33, 31 }, { 34, 5 }, { 41, 42 }, { 42, 43 },
            { 43, 44 }, { 44, 45 }, { 45, 41 }
        };

        private readonly int bfLeft, bfRight, weightLeft, weightRight, pedal, sideslip, axle, serial, runFrames;
        private readonly ushort[] config = new ushort[195];
        private readonly string printFile;
        private readonly List<byte> input = new List<byte>();
        private ushort tick;
        private byte irCmd = NoCommand;
        private bool toggle;
        private int running;
        private byte packetNo;
        private int testCount;

        /// <summary>IR key commands the app sent: key code and the number keyed with it.</summary>
        public List<(int Command, int Number)> IrCommands { get; } = new List<(int, int)>();

        /// <summary>ACK frames the app sent for the tester's packets.</summary>
        public int Acks { get; private set; }

        /// <summary>Config requests the app sent.</summary>
        public int ConfigRequests { get; private set; }

        public X010Tester(string[] args) : base(args)
        {
            bfLeft = (int)Number("bf-left", 0);
            bfRight = (int)Number("bf-right", 0);
            weightLeft = (int)Number("weight-left", 0);
            weightRight = (int)Number("weight-right", 0);
            pedal = (int)Number("pedal", 0);
            sideslip = (int)Number("sideslip", 0);
            axle = (int)Number("axle", 1);
            serial = (int)Number("serial", 0);
            runFrames = (int)Number("run-frames", 5);
            foreach (var pair in Pairs("config"))
            {
                config[pair.Key] = (ushort)pair.Value;
            }
            printFile = Text("print-file", null);
        }

        protected override void Received(byte[] chunk)
        {
            input.AddRange(chunk);
            while (input.Count > 0)
            {
                if (input[0] != Mark || (input.Count > 1 && input[1] != Mark))
                {
                    input.RemoveAt(0);
                    continue;
                }
                if (input.Count < 4 || input.Count < 4 + input[2])
                {
                    return;
                }
                byte id = input[3];
                byte[] payload = input.GetRange(4, input[2]).ToArray();
                input.RemoveRange(0, 4 + payload.Length);
                Handle(id, payload);
            }
        }

        private void Handle(byte id, byte[] payload)
        {
            switch (id)
            {
                case AckId:
                    Acks++;
                    break;
                case RequestId:
                    if (payload.Length > 0 && payload[0] == ConfigId)
                    {
                        ConfigRequests++;
                        Send(Frame(ConfigId, ConfigPayload()));
                    }
                    break;
                case IrCommandId:
                    if (payload.Length >= 3)
                    {
                        IrCommands.Add((payload[0], (payload[1] << 8) | payload[2]));
                        // The tester shows a known key back in the realtime frames, its top bit
                        // flipped each time so that a repeated key reads as new.
                        if (Feedback.TryGetValue(payload[0], out byte code))
                        {
                            toggle = !toggle;
                            irCmd = (byte)(code | (toggle ? 0x40 : 0));
                        }
                        if (payload[0] == StartLeft || payload[0] == StartBoth || payload[0] == StartRight)
                        {
                            running = runFrames;
                        }
                    }
                    break;
            }
        }

        protected override void Periodic()
        {
            Send(Frame(RealtimeId, RealtimePayload()));
            if (running > 0 && --running == 0)
            {
                TestDone();
            }
        }

        /// <summary>
        /// The rollers have stopped: the axle's key data, the total and the print-out go to the app.
        /// </summary>
        private void TestDone()
        {
            testCount++;
            Send(Frame(AxleKeyDataId, KeyDataPayload()));
            Send(Frame(TotalKeyDataId, KeyDataPayload()));
            byte[] text = PrintText();
            for (int start = 0; start < text.Length; start += 64)
            {
                Send(Frame(PrintId, text.Skip(start).Take(64).ToArray()));
            }
        }

        private byte[] Frame(byte id, byte[] payload)
        {
            packetNo = (byte)(packetNo == 255 ? 1 : packetNo + 1);
            byte[] frame = new byte[6 + payload.Length + 1];
            frame[0] = Mark;
            frame[1] = Mark;
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            frame[4] = id;
            frame[5] = packetNo;
            Array.Copy(payload, 0, frame, 6, payload.Length);
            frame[frame.Length - 1] = Xor(frame, frame.Length - 1);
            return frame;
        }

        private static void Word(byte[] data, int index, int value)
        {
            data[index] = (byte)(value >> 8);
            data[index + 1] = (byte)value;
        }

        private static void DWord(byte[] data, int index, int value)
        {
            Word(data, index, value >> 16);
            Word(data, index + 2, value);
        }

        /// <summary>
        /// Status 1: wheels in the rollers (bits 0, 1). Status 2: the roller motors (high nibble)
        /// while a test runs. Control: the axle number.
        /// </summary>
        private byte[] RealtimePayload()
        {
            byte[] data = new byte[57];
            bool inRollers = weightLeft + weightRight > 0;
            data[1] = 0;
            data[3] = (byte)(running > 0 ? 0x50 : 0);
            data[4] = (byte)(inRollers ? 3 : 0);
            data[5] = irCmd;
            Word(data, 9, bfLeft);
            Word(data, 11, bfRight);
            Word(data, 13, weightLeft);
            Word(data, 15, weightRight);
            Word(data, 17, pedal);
            Word(data, 23, ++tick);
            Word(data, 25, weightLeft + weightRight);
            data[28] = (byte)axle;
            Word(data, 39, sideslip);
            Word(data, 49, Difference());
            return data;
        }

        /// <summary>The tester's brake force difference: the lower side against the higher, in percent.</summary>
        private int Difference()
        {
            int max = Math.Max(bfLeft, bfRight);
            return max == 0 ? 0 : (int)Math.Round(Math.Abs(bfLeft - bfRight) * 100.0 / max);
        }

        private byte[] KeyDataPayload()
        {
            byte[] data = new byte[90];
            DateTime now = DateTime.Now;
            DWord(data, 0, testCount);
            DWord(data, 4, serial);
            Word(data, 8, 1);
            data[15] = (byte)axle;
            data[20] = (byte)now.Day;
            data[21] = (byte)now.Month;
            data[22] = (byte)(now.Year / 100);
            data[23] = (byte)(now.Year % 100);
            data[24] = (byte)now.Hour;
            data[25] = (byte)now.Minute;
            data[26] = (byte)now.Second;
            Word(data, 29, weightLeft + weightRight);
            Word(data, 31, weightLeft);
            Word(data, 33, weightRight);
            Word(data, 51, bfLeft);
            Word(data, 53, bfRight);
            Word(data, 55, pedal);
            Word(data, 57, pedal);
            Word(data, 64, sideslip);
            return data;
        }

        /// <summary>
        /// The config table starts 6 bytes after the header: bits, two-bit fields, nibbles and
        /// bytes packed into words, then whole words, each word high byte first, then two bytes.
        /// </summary>
        private byte[] ConfigPayload()
        {
            byte[] data = new byte[6 + 122 + 2];
            int adr = 0;
            int at = 6;
            foreach (var (count, width) in new[] { (4, 1), (4, 2), (8, 4), (20, 8) })
            {
                for (int w = 0; w < count; w++, at += 2)
                {
                    int word = 0;
                    for (int shift = 0; shift < 16; shift += width)
                    {
                        word |= (config[adr++] & ((1 << width) - 1)) << shift;
                    }
                    Word(data, at, word);
                }
            }
            for (int w = 0; w < 25; w++, at += 2)
            {
                Word(data, at, config[adr++]);
            }
            data[at] = (byte)config[adr];
            data[at + 1] = (byte)config[adr + 1];
            return data;
        }

        /// <summary>
        /// The print-out: the file given, else the tester's own report of the values, in its code
        /// page (æ 145, ø 155, å 134), ended by EOT.
        /// </summary>
        private byte[] PrintText()
        {
            string text = printFile != null ? File.ReadAllText(printFile) : string.Join("\n",
                "RAPPORT TIL BILINSPEKTION",
                "Dato " + DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture),
                "Aksel " + axle,
                "Testvægt        >  " + weightLeft + "  " + weightRight,
                "Bremsekraft     >  " + bfLeft + "  " + bfRight,
                "Bremsekraft forskel >  " + Difference() + " %",
                "Pedaltryk       >  " + pedal,
                "");
            var bytes = new List<byte>();
            foreach (char c in text)
            {
                bytes.Add(c switch { 'æ' => 145, 'Æ' => 146, 'ø' => 155, 'Ø' => 157, 'å' => 134, 'Å' => 143, '\r' => 13, _ => (byte)c });
            }
            bytes.Add(4);
            return bytes.ToArray();
        }
    }
}
