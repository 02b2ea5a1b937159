// Stands in for the X200 brake tester on its Bluetooth serial link (CommX200Bluetooth), with the
// values of one test given on the command line. Frames both ways: packet type (X200_Packet from
// the tester, X200_Send/X200_Request to it), payload length (2 bytes, low first), a zero byte,
// the packet number, the payload (words low byte first) and the XOR of the bytes before it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TelroZa.Devices
{
    [Kind("x200", "[--port N] [--bf-left daN] [--bf-right daN] [--weight-left kg] [--weight-right kg] [--pedal daN] " +
        "[--axle N] [--serial N] [--eprom N] [--run-frames N] [--config adr=value,...|--config-file F]")]
    public class X200Tester : SerialTesterStandIn
    {
        // Packet types: from the tester (X200_Packet), to it (X200_Packet.Request_Cmd,
        // X200_Send, X200_Request).
        private const byte RequestCmd = 0x02;
        private const byte ConfigType = 0x0A;
        private const byte KeyDataType = 0x14;
        private const byte ExKeyDataType = 0x1E;
        private const byte RealtimeType = 0x28;
        private const byte PrintType = 0x46;
        private const byte SendConfig = 0x5A;
        private const byte SendDateTime = 0x5E;
        private const byte RequestConfig = 0x5C;

        // Key codes (X200_IR) that start the rollers: left, right, both.
        private static readonly byte[] StartKeys = { 38, 1, 0 };

        // Status bits: rollers running left/right, wheels in the rollers left/right.
        private const byte RollerLeft = 0x10, RollerRight = 0x20, WheelLeft = 0x40, WheelRight = 0x80;

        private readonly int bfLeft, bfRight, weightLeft, weightRight, pedal, axle, serial, eprom, runFrames;
        private readonly List<byte> input = new List<byte>();
        private byte[] table = new byte[152];
        private ushort tick;
        private byte irCmd;
        private ushort irNum;
        private int running;
        private byte packetNo;
        private short testCount;

        /// <summary>IR key commands the app sent: key code and the number sent with it.</summary>
        public List<(int Command, int Number)> IrCommands { get; } = new List<(int, int)>();

        /// <summary>Config tables the app sent (header and arrays, as X200_Send.Config carries them).</summary>
        public List<byte[]> ConfigsSent { get; } = new List<byte[]>();

        /// <summary>Date and time payloads the app sent.</summary>
        public List<byte[]> DateTimesSent { get; } = new List<byte[]>();

        public X200Tester(string[] args) : base(args)
        {
            bfLeft = (int)Number("bf-left", 0);
            bfRight = (int)Number("bf-right", 0);
            weightLeft = (int)Number("weight-left", 0);
            weightRight = (int)Number("weight-right", 0);
            pedal = (int)Number("pedal", 0);
            axle = (int)Number("axle", 1);
            serial = (int)Number("serial", 0);
            eprom = (int)Number("eprom", 0);
            runFrames = (int)Number("run-frames", 5);
            PackTable(Pairs("config"));
        }

        /// <summary>
        /// The table behind the config addresses: a language and a version byte, then 1-159 bits,
        /// 160-199 nibbles (low first), 200-249 bytes, 250-259 words and 260-269 double words.
        /// </summary>
        private void PackTable(Dictionary<int, int> values)
        {
            table[0] = 4;
            foreach (var pair in values)
            {
                int adr = pair.Key, value = pair.Value;
                if (adr < 160)
                {
                    table[2 + adr / 8] |= (byte)((value & 1) << (adr % 8));
                }
                else if (adr < 200)
                {
                    table[22 + (adr - 160) / 2] |= (byte)((value & 0xF) << ((adr - 160) % 2 * 4));
                }
                else if (adr < 250)
                {
                    table[42 + adr - 200] = (byte)value;
                }
                else if (adr < 260)
                {
                    BitConverter.GetBytes((short)value).CopyTo(table, 92 + (adr - 250) * 2);
                }
                else if (adr < 270)
                {
                    BitConverter.GetBytes(value).CopyTo(table, 112 + (adr - 260) * 4);
                }
            }
        }

        protected override void Received(byte[] chunk)
        {
            input.AddRange(chunk);
            while (input.Count >= 5)
            {
                int length = 5 + (input[1] | (input[2] << 8)) + 1;
                if (input.Count < length)
                {
                    return;
                }
                byte[] frame = input.GetRange(0, length).ToArray();
                if (Xor(frame, length - 1) != frame[length - 1])
                {
                    input.RemoveAt(0);
                    continue;
                }
                input.RemoveRange(0, length);
                Handle(frame[0], frame.Skip(5).Take(length - 6).ToArray());
            }
        }

        private void Handle(byte type, byte[] payload)
        {
            switch (type)
            {
                case RequestCmd:
                    if (payload.Length >= 3)
                    {
                        IrCommands.Add((payload[0], (payload[1] << 8) | payload[2]));
                        irCmd = payload[0];
                        irNum = (ushort)((payload[1] << 8) | payload[2]);
                        if (StartKeys.Contains(payload[0]))
                        {
                            running = runFrames;
                        }
                    }
                    break;
                case RequestConfig:
                    Send(Frame(ConfigType, ConfigPayload()));
                    break;
                case SendConfig:
                    ConfigsSent.Add(payload);
                    if (payload.Length >= table.Length)
                    {
                        table = payload.Take(table.Length).ToArray();
                    }
                    break;
                case SendDateTime:
                    DateTimesSent.Add(payload);
                    break;
            }
        }

        protected override void Periodic()
        {
            Send(Frame(RealtimeType, RealtimePayload()));
            if (running > 0 && --running == 0)
            {
                testCount++;
                Send(Frame(KeyDataType, KeyDataPayload()));
                Send(Frame(ExKeyDataType, KeyDataPayload()));
                Send(Frame(PrintType, PrintText()));
            }
        }

        private byte[] Frame(byte type, byte[] payload)
        {
            packetNo = (byte)(packetNo == 255 ? 1 : packetNo + 1);
            byte[] frame = new byte[5 + payload.Length + 1];
            frame[0] = type;
            frame[1] = (byte)payload.Length;
            frame[2] = (byte)(payload.Length >> 8);
            frame[4] = packetNo;
            Array.Copy(payload, 0, frame, 5, payload.Length);
            frame[frame.Length - 1] = Xor(frame, frame.Length - 1);
            return frame;
        }

        private static void Word(byte[] data, int index, int value)
        {
            data[index] = (byte)value;
            data[index + 1] = (byte)(value >> 8);
        }

        /// <summary>
        /// Counts as the tester sends them: brake force 2 daN, car weight 2 kg, pedal force
        /// 1/16.38 daN a count.
        /// </summary>
        private byte[] RealtimePayload()
        {
            byte[] data = new byte[77];
            bool inRollers = weightLeft + weightRight > 0;
            data[0] = (byte)((inRollers ? WheelLeft | WheelRight : 0) | (running > 0 ? RollerLeft | RollerRight : 0));
            data[1] = irCmd;
            Word(data, 2, irNum);
            Word(data, 4, bfLeft / 2);
            Word(data, 6, bfRight / 2);
            Word(data, 8, weightLeft / 2);
            Word(data, 10, weightRight / 2);
            Word(data, 12, (int)Math.Round(pedal / 0.06105006105006105));
            Word(data, 24, bfLeft / 2);
            Word(data, 26, bfRight / 2);
            Word(data, 28, ++tick);
            data[76] = (byte)axle;
            return data;
        }

        private byte[] KeyDataPayload()
        {
            byte[] data = new byte[132];
            Word(data, 0, testCount);
            BitConverter.GetBytes(serial).CopyTo(data, 2);
            data[13] = (byte)axle;
            Word(data, 43, weightLeft / 2);
            Word(data, 45, weightRight / 2);
            data[94] = 1;
            Word(data, 95, bfLeft / 2);
            Word(data, 97, bfRight / 2);
            Word(data, 99, weightLeft / 2);
            Word(data, 101, weightRight / 2);
            return data;
        }

        /// <summary>
        /// The table, then the serial number, EPROM version, dip switches, date and time and the
        /// counters, low byte first.
        /// </summary>
        private byte[] ConfigPayload()
        {
            byte[] data = new byte[179];
            DateTime now = DateTime.Now;
            table.CopyTo(data, 0);
            BitConverter.GetBytes(serial).CopyTo(data, 152);
            BitConverter.GetBytes((short)eprom).CopyTo(data, 156);
            data[160] = (byte)now.Day;
            data[161] = (byte)now.Month;
            BitConverter.GetBytes((short)now.Year).CopyTo(data, 162);
            data[164] = (byte)now.Hour;
            data[165] = (byte)now.Minute;
            data[166] = (byte)now.Second;
            return data;
        }

        private byte[] PrintText()
        {
            string text = string.Join("\n",
                "RAPPORT TIL BILINSPEKTION",
                "Dato " + DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture),
                "Aksel " + axle,
                "Bremsekraft : " + bfLeft + "  " + bfRight,
                "") + "\u0004";
            return text.Select(c => (byte)c).ToArray();
        }
    }
}
