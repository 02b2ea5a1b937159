// Stands in for the station PC's side of the station frame (ConnectionUDPBase): DLE STX, the
// frame [system][type][run hi][run lo][length hi][length lo][data...][crc hi][crc lo] with every
// DLE inside it sent twice, DLE ETX. The CRC is the station's blkcrc, ConnectionBase.BlockCrc,
// over the six header bytes and the data.
using System;
using System.Collections.Generic;
using TelroZa.Core.Communication;

namespace TelroZa.Devices.Station
{
    /// <summary>One frame, without its CRC.</summary>
    public sealed class StationFrame
    {
        public const byte DLE = 0x10;
        public const byte STX = 0x02;
        public const byte ETX = 0x03;

        public byte System { get; set; }
        public byte Type { get; set; }
        public int Run { get; set; }
        public byte[] Data { get; set; } = new byte[0];

        /// <summary>The frame as the app's receiver hands it on: header and data.</summary>
        public byte[] Bytes
        {
            get
            {
                byte[] buf = new byte[6 + Data.Length];
                buf[0] = System;
                buf[1] = Type;
                buf[2] = (byte)(Run >> 8);
                buf[3] = (byte)Run;
                buf[4] = (byte)(Data.Length >> 8);
                buf[5] = (byte)Data.Length;
                Array.Copy(Data, 0, buf, 6, Data.Length);
                return buf;
            }
        }

        /// <summary>The frame on the wire.</summary>
        public byte[] Encode()
        {
            byte[] body = Bytes;
            int crc = ConnectionBase.BlockCrc(body.Length, body);
            List<byte> wire = new List<byte> { DLE, STX };
            foreach (byte b in Append(body, (byte)(crc >> 8), (byte)crc))
            {
                wire.Add(b);
                if (b == DLE)
                {
                    wire.Add(b);
                }
            }
            wire.Add(DLE);
            wire.Add(ETX);
            return wire.ToArray();
        }

        private static byte[] Append(byte[] body, byte hi, byte lo)
        {
            byte[] all = new byte[body.Length + 2];
            Array.Copy(body, all, body.Length);
            all[body.Length] = hi;
            all[body.Length + 1] = lo;
            return all;
        }
    }

    /// <summary>
    /// Collects the frames of a byte stream as the app's receiver does: scans for DLE STX, undoes
    /// the doubled DLEs, ends a frame at DLE ETX. Each complete frame is handed on with whether its
    /// CRC was right.
    /// </summary>
    public sealed class StationFrameReader
    {
        private readonly List<byte> buffer = new List<byte>();
        private string state = "IDLE";

        public IEnumerable<(StationFrame Frame, bool CrcOk)> Feed(byte[] bytes, int count)
        {
            List<(StationFrame, bool)> frames = new List<(StationFrame, bool)>();
            for (int i = 0; i < count; i++)
            {
                byte b = bytes[i];
                switch (state)
                {
                    case "IDLE":
                        if (b == StationFrame.DLE)
                        {
                            state = "WSTX";
                        }
                        break;
                    case "WSTX":
                        state = b == StationFrame.STX ? "WDATA" : "IDLE";
                        buffer.Clear();
                        break;
                    case "WDATA":
                        if (b == StationFrame.DLE)
                        {
                            state = "WESC";
                        }
                        else
                        {
                            buffer.Add(b);
                        }
                        break;
                    case "WESC":
                        if (b == StationFrame.ETX)
                        {
                            if (buffer.Count >= 8)
                            {
                                frames.Add(Complete());
                            }
                            state = "IDLE";
                        }
                        else if (b == StationFrame.DLE)
                        {
                            buffer.Add(b);
                            state = "WDATA";
                        }
                        else if (b == StationFrame.STX)
                        {
                            buffer.Clear();
                            state = "WDATA";
                        }
                        else
                        {
                            state = "IDLE";
                        }
                        break;
                }
            }
            return frames;
        }

        private (StationFrame, bool) Complete()
        {
            byte[] all = buffer.ToArray();
            int length = all.Length - 2;
            bool crcOk = ((all[length] << 8) | all[length + 1]) == ConnectionBase.BlockCrc(length, all);
            byte[] data = new byte[Math.Max(0, length - 6)];
            Array.Copy(all, 6, data, 0, data.Length);
            StationFrame frame = new StationFrame
            {
                System = all[0],
                Type = all[1],
                Run = (all[2] << 8) | all[3],
                Data = data
            };
            return (frame, crcOk);
        }
    }
}
