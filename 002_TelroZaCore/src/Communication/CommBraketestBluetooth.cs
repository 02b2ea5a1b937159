using System.Collections.Generic;
using System.Threading.Tasks;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// A brake tester on a serial byte stream: its Bluetooth module or a Moxa serial-to-TCP
    /// server. The stream is cut into the tester's frames, each checked by its last byte (the XOR
    /// of the bytes before it, as irchecksum) and then interpreted; a frame that fails the check
    /// is dropped unacknowledged. IR key commands are framed by the model.
    /// </summary>
    public abstract class CommBraketestBluetooth : CommX010Direct
    {
        private readonly List<byte> received = new List<byte>();

        protected CommBraketestBluetooth(BrakeSystemIdentifier brakesystem, IConnectionBase connection)
            : base(brakesystem, connection)
        {
            Protocol = connection?.Protocol == ConnectionProtocol.MoxaTCP ? CommunicationProtocol.MoxaTCP : CommunicationProtocol.Bluetooth;
        }

        /// <summary>
        /// Length of the frame at the start of the buffer: 0 while it is not complete, -1 when the
        /// buffer does not start with a frame (the first byte is then skipped).
        /// </summary>
        protected abstract int FrameLength(List<byte> buffer);

        /// <summary>
        /// The packet type of a frame, as logged.
        /// </summary>
        protected abstract byte FrameType(byte[] frame);

        /// <summary>
        /// Sends one IR key command with its number (the digits keyed so far, or a parameter).
        /// </summary>
        protected abstract Task SendIRCommand(byte command, ushort irNum);

        protected virtual bool FrameIsValid(byte[] frame)
        {
            return frame.Length > 1 && irchecksum(frame.Length - 1, frame) == frame[frame.Length - 1];
        }

        /// <summary>
        /// A frame may arrive in pieces or several in one chunk; the rest is kept for the next
        /// chunk.
        /// </summary>
        protected override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
            lock (received)
            {
                received.AddRange(data);
                while (received.Count > 0)
                {
                    int length = FrameLength(received);
                    if (length < 0)
                    {
                        received.RemoveAt(0);
                        continue;
                    }
                    if (length == 0)
                    {
                        break;
                    }

                    byte[] frame = received.GetRange(0, length).ToArray();
                    received.RemoveRange(0, length);
                    if (FrameIsValid(frame))
                    {
                        e.MessageCode = FrameType(frame);
                        e.MessageUnderstood = true;
                        InterpretData(frame);
                    }
                }
            }
        }

        public override void Disconnect(bool stayoffline = false)
        {
            lock (received)
            {
                received.Clear();
            }
            base.Disconnect(stayoffline);
        }

        public override async void SendCommand(byte command, byte param)
        {
            await SendIRCommand(command, param);
        }

        public override void SendCommand(X200_IR command)
        {
            SendIRCommand((byte)command, 0);
        }

        public override void SendCommand(X010_IR command, ushort irNum = 0)
        {
            SendIRCommand((byte)command, irNum);
        }
    }
}
