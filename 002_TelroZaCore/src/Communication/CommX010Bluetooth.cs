using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// X010 brake tester over Bluetooth or Moxa TCP. Frames from the tester:
    /// 0x0A 0x0A, payload length (2 bytes, high first), packet id (X010_Packet), the packet
    /// number (read by the print-out), the payload (big-endian values) and the XOR check byte.
    /// Frames to the tester are those of CommX010Direct: 0x0A 0x0A, length (1 byte), packet id,
    /// payload.
    /// </summary>
    public class CommX010Bluetooth : CommBraketestBluetooth
    {
        private const byte FrameMark = 0x0A;
        private const int HeaderLength = 6;

        /// <summary>
        /// Packet id of an IR key command; the payload is the key code and the keyed number (high
        /// byte first), as the station relays it.
        /// </summary>
        private const byte IRCommandPacket = 0x01;

        public CommX010Bluetooth(BrakeSystemIdentifier brakesystem, IConnectionBase connection)
            : base(brakesystem, connection)
        {
            useLittleEndian = false;
        }

        protected override int FrameLength(List<byte> buffer)
        {
            if (buffer[0] != FrameMark)
            {
                return -1;
            }
            if (buffer.Count < 2)
            {
                return 0;
            }
            if (buffer[1] != FrameMark)
            {
                return -1;
            }
            if (buffer.Count < HeaderLength)
            {
                return 0;
            }
            int length = HeaderLength + ((buffer[2] << 8) | buffer[3]) + 1;
            if (length > MAXLength)
            {
                return -1;
            }
            return buffer.Count < length ? 0 : length;
        }

        protected override byte FrameType(byte[] frame)
        {
            return frame[4];
        }

        protected override async Task SendIRCommand(byte command, ushort irNum)
        {
            byte[] frame = { FrameMark, FrameMark, 3, IRCommandPacket, command, (byte)(irNum >> 8), (byte)(irNum & 0xFF) };
            await Connection.Send(frame, command, false);
        }

        /// <summary>
        /// Asks the tester for its configuration with a Request packet naming the Config packet.
        /// </summary>
        public override void RequestBTConfig()
        {
            if (Connection != null && Connection.Connected)
            {
                Send(new byte[] { FrameMark, FrameMark, 1, (byte)X010_Packet.Request, (byte)X010_Packet.Config });
            }
        }
    }
}
