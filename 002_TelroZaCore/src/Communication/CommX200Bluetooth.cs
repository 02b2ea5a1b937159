using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// X200 brake tester over Bluetooth or Moxa TCP. Frames both ways: packet type (X200_Packet
    /// from the tester, X200_Send/X200_Request to it), payload length (2 bytes, low first), a
    /// reserved byte, the packet number (read by the print-out), the payload and the XOR check
    /// byte. The payload starts at offset 5, where the key data and config readers expect it.
    /// </summary>
    public class CommX200Bluetooth : CommBraketestBluetooth
    {
        private const int HeaderLength = 5;

        public CommX200Bluetooth(BrakeSystemIdentifier brakesystem, IConnectionBase connection)
            : base(brakesystem, connection)
        {
            useLittleEndian = false;
        }

        protected override int FrameLength(List<byte> buffer)
        {
            if (buffer[0] == 0 || !Enum.IsDefined(typeof(X200_Packet), (int)buffer[0]))
            {
                return -1;
            }
            if (buffer.Count < HeaderLength)
            {
                return 0;
            }
            int length = HeaderLength + (buffer[1] | (buffer[2] << 8)) + 1;
            if (length > MAXLength)
            {
                return -1;
            }
            return buffer.Count < length ? 0 : length;
        }

        protected override byte FrameType(byte[] frame)
        {
            return frame[0];
        }

        protected override void InterpretData(byte[] data)
        {
            switch ((X200_Packet)data[0])
            {
                case X200_Packet.Realtime_data:
                    DoOnRealTimeData(data);
                    break;
                case X200_Packet.Key_data:
                case X200_Packet.Ex_Key_data:
                    DoOnKeyData(data, DataAccretion.Ignore);
                    break;
                case X200_Packet.Config:
                    DoOnConfigData(data);
                    break;
                case X200_Packet.Print:
                    DoOnPrintData(data, BrakeSystemIdentifier.X200);
                    break;
            }
        }

        /// <summary>
        /// Builds a frame to the tester: type, length, reserved bytes, payload, check byte.
        /// </summary>
        private byte[] Frame(byte type, params byte[] payload)
        {
            byte[] frame = new byte[HeaderLength + payload.Length + 1];
            frame[0] = type;
            frame[1] = (byte)(payload.Length & 0xFF);
            frame[2] = (byte)(payload.Length >> 8);
            Array.Copy(payload, 0, frame, HeaderLength, payload.Length);
            frame[frame.Length - 1] = irchecksum(frame.Length - 1, frame);
            return frame;
        }

        /// <summary>
        /// IR key commands go in a Request_Cmd packet: key code and number, high byte first.
        /// </summary>
        protected override async Task SendIRCommand(byte command, ushort irNum)
        {
            byte[] frame = Frame((byte)X200_Packet.Request_Cmd, command, (byte)(irNum >> 8), (byte)(irNum & 0xFF));
            await Connection.Send(frame, command, false);
        }

        public override void RequestBTConfig()
        {
            if (Connection != null && Connection.Connected)
            {
                Send(Frame((byte)X200_Request.Config));
            }
        }

        /// <summary>
        /// Sends an edited table back in an X200_Send.Config packet: the language and version
        /// bytes, then the ByteSize bytes of arrays, as TX200Config.PopulateDataArray writes them.
        /// </summary>
        public override bool SendBTConfig(BraketestConfig config)
        {
            if (Connection == null || !Connection.Connected)
            {
                return false;
            }
            byte[] table = new byte[2 + config.ByteSize];
            config.PopulateDataArray(table, 0);
            Send(Frame((byte)X200_Send.Config, table));
            return true;
        }

        /// <summary>
        /// Sets the tester's clock with an X200_Send.DateTime packet laid out as the date and time
        /// of its config: day, month, year (low byte first), hour, minute, second.
        /// </summary>
        public override async Task SendDateTime(DateTime date)
        {
            await Send(Frame((byte)X200_Send.DateTime, (byte)date.Day, (byte)date.Month, (byte)(date.Year & 0xFF),
                (byte)(date.Year >> 8), (byte)date.Hour, (byte)date.Minute, (byte)date.Second));
        }
    }
}
