// Stands in for the X05 speedometer tester on its Bluetooth serial link (CommSpeedometerX05),
// with the readings given on the command line. Frames both ways: DLE STX, the data with each DLE
// doubled, the block CRC of the data (high byte first), DLE ETX. The tester sends realtime frames
// (type 1, values high byte first); the app sends key commands [1, 3, 19, key].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TelroZa.Core.Communication;

namespace TelroZa.Devices
{
    [Kind("x05", "[--port N] [--station N] [--readings km/h:m,km/h:m,...] [--unit 1=km/h|2=mph|3=m/s]")]
    public class X05Speedometer : SerialTesterStandIn
    {
        private const byte DLE = 0x10, STX = 0x02, ETX = 0x03;
        private const byte HoldKey = 44;

        private readonly List<(double Speed, double Distance)> readings = new List<(double, double)>();
        private readonly byte station;
        private readonly int unit;
        private readonly List<byte> frame = new List<byte>();
        private string state = "IDLE";
        private int reading;
        private byte sequence;
        private byte irCount;
        private readonly DateTime started = DateTime.Now;

        /// <summary>Key codes the app sent (X010_IR numbers).</summary>
        public List<int> Commands { get; } = new List<int>();

        public X05Speedometer(string[] args) : base(args)
        {
            station = (byte)Number("station", 1);
            unit = (int)Number("unit", 1);
            foreach (string pair in Text("readings", "0:0").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(':');
                readings.Add((double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
            }
        }

        protected override TimeSpan Period => TimeSpan.FromMilliseconds(200);

        protected override void Received(byte[] chunk)
        {
            foreach (byte b in chunk)
            {
                switch (state)
                {
                    case "IDLE":
                        state = b == DLE ? "WSTX" : "IDLE";
                        break;
                    case "WSTX":
                        state = b == STX ? "WDATA" : "IDLE";
                        frame.Clear();
                        break;
                    case "WDATA":
                        if (b == DLE)
                        {
                            state = "WESC";
                        }
                        else
                        {
                            frame.Add(b);
                        }
                        break;
                    case "WESC":
                        if (b == DLE)
                        {
                            frame.Add(b);
                            state = "WDATA";
                        }
                        else
                        {
                            if (b == ETX)
                            {
                                Handle(frame.ToArray());
                            }
                            state = "IDLE";
                        }
                        break;
                }
            }
        }

        private void Handle(byte[] data)
        {
            if (data.Length < 6 || ((data[data.Length - 2] << 8) | data[data.Length - 1]) != ConnectionBase.BlockCrc(data.Length - 2, data))
            {
                return;
            }
            if (data[0] == 1 && data[2] == 19)
            {
                Commands.Add(data[3]);
                irCount++;
                // A held reading is kept by the app; the tester goes on to the next one.
                if (data[3] == HoldKey && reading < readings.Count - 1)
                {
                    reading++;
                }
            }
        }

        protected override void Periodic()
        {
            var (speed, distance) = readings[reading];
            byte[] data = new byte[27];
            data[0] = station;
            data[1] = sequence++;
            data[2] = 1;
            data[3] = (byte)((speed > 0 ? 1 : 0) | (unit << 6));
            data[4] = irCount;
            Put(data, 5, BitConverter.GetBytes((uint)(DateTime.Now - started).TotalMilliseconds));
            Put(data, 9, BitConverter.GetBytes((ushort)Math.Round(speed * 10)));
            Put(data, 11, BitConverter.GetBytes((float)distance));
            Put(data, 19, BitConverter.GetBytes((ushort)Math.Round(speed * 10)));
            Put(data, 21, BitConverter.GetBytes((ushort)Math.Round(speed * 10)));
            // Minimum and maximum in tenths, the average in whole units, as SpeedTest reads them.
            Put(data, 23, BitConverter.GetBytes((ushort)Math.Round(speed)));
            Send(Frame(data));
        }

        /// <summary>Writes a value high byte first (BitConverter gives it low byte first).</summary>
        private static void Put(byte[] data, int index, byte[] value)
        {
            Array.Reverse(value);
            value.CopyTo(data, index);
        }

        private static byte[] Frame(byte[] data)
        {
            int crc = ConnectionBase.BlockCrc(data.Length, data);
            var frame = new List<byte> { DLE, STX };
            foreach (byte b in data.Concat(new[] { (byte)(crc >> 8), (byte)crc }))
            {
                frame.Add(b);
                if (b == DLE)
                {
                    frame.Add(b);
                }
            }
            frame.Add(DLE);
            frame.Add(ETX);
            return frame.ToArray();
        }
    }
}
