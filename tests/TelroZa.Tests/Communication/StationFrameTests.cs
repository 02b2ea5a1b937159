using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TelroZa.Core.Communication;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using Xunit;

namespace TelroZa.Tests.Communication
{
    /// <summary>
    /// The station frame as ConnectionUDPBase writes and reads it: DLE STX, the DLE-stuffed frame
    /// with its CRC (ConnectionBase.BlockCrc), DLE ETX.
    /// </summary>
    public class StationFrameTests
    {
        /// <summary>
        /// Keeps what the link writes instead of sending it.
        /// </summary>
        private class CapturingNetwork : INetworkUDP
        {
            public readonly List<byte[]> Sent = new List<byte[]>();

            public string RemoteIP => "";
            public bool IsConnected { get; set; } = true;
            public event OnConnectionStatusChangedEventHandler OnConnectionStatusChanged;

            public Task<bool> Connect() => Task.FromResult(true);
            public Task<bool> ConnectAny(int localPort, int remotePort) => Task.FromResult(true);
            public void CloseConnection() { }

            public Task Send(byte[] data)
            {
                Sent.Add((byte[])data.Clone());
                return Task.CompletedTask;
            }
        }

        private class StationLink : ConnectionUDPBase
        {
            public readonly CapturingNetwork Network;
            public readonly List<byte[]> Received = new List<byte[]>();

            public StationLink() : this(new CapturingNetwork())
            {
            }

            private StationLink(CapturingNetwork network) : base(new TSettings(new MemorySettings()), network)
            {
                Network = network;
                OnReceive += (sender, e, data) => Received.Add(data);
            }

            public void Feed(byte[] bytes)
            {
                Receivemessage(bytes.Length, bytes);
            }
        }

        /// <summary>
        /// A command frame to the X010 (system 10, type CommandToFlexBox) with a keyed number, as
        /// the link sends it. The Music command is used because it is not written to the
        /// communication log.
        /// </summary>
        private static async Task<byte[]> CommandFrame(ushort irNum)
        {
            StationLink sender = new StationLink();
            await sender.SendCommand(10, (byte)CommRequest.Music, irNum);
            Assert.Single(sender.Network.Sent);
            return sender.Network.Sent[0];
        }

        /// <summary>
        /// The frame type of a reply the link wrote, read back by another link.
        /// </summary>
        private static byte ReplyType(byte[] reply)
        {
            StationLink reader = new StationLink();
            reader.Feed(reply);
            Assert.Single(reader.Received);
            return reader.Received[0][1];
        }

        [Fact]
        public void BlockCrcIsCrc16CcittFalse()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");

            Assert.Equal(0x29B1, ConnectionBase.BlockCrc(check.Length, check));
            Assert.Equal(0xFFFF, ConnectionBase.BlockCrc(0, check));
        }

        [Fact]
        public async Task AFrameBuiltByTheLinkIsAcceptedAndAcknowledgedByTheReceivingSide()
        {
            byte[] frame = await CommandFrame(0x1234);
            StationLink receiver = new StationLink();

            receiver.Feed(frame);

            Assert.Single(receiver.Received);
            byte[] data = receiver.Received[0];
            Assert.Equal(new byte[] { 10, (byte)CommRequest.CommandToFlexBox, 0, 1, 0, 3, (byte)CommRequest.Music, 0x12, 0x34 }, data);
            Assert.Single(receiver.Network.Sent);
            Assert.Equal((byte)CommSend.Acknowledge, ReplyType(receiver.Network.Sent[0]));
        }

        [Fact]
        public async Task TheSameFrameWithOneByteChangedIsRefusedAndNotAcknowledged()
        {
            byte[] frame = await CommandFrame(0x1234);
            // After DLE STX come system, type, run number and length; index 8 is the first data
            // byte (the command). None of these bytes is a DLE.
            Assert.Equal((byte)CommRequest.Music, frame[8]);
            byte[] changed = (byte[])frame.Clone();
            changed[8] ^= 0x01;
            StationLink receiver = new StationLink();

            receiver.Feed(changed);

            Assert.Empty(receiver.Received);
            Assert.Single(receiver.Network.Sent);
            Assert.Equal((byte)CommSend.NotAcknowledge, ReplyType(receiver.Network.Sent[0]));
        }

        [Fact]
        public async Task ADataByteEqualToDleIsSentTwiceAndReadBackOnce()
        {
            byte[] frame = await CommandFrame(0x1010);
            Assert.Equal(new byte[] { 0x10, 0x10, 0x10, 0x10 }, frame[9..13]);
            StationLink receiver = new StationLink();

            receiver.Feed(frame);

            Assert.Single(receiver.Received);
            Assert.Equal(new byte[] { (byte)CommRequest.Music, 0x10, 0x10 }, receiver.Received[0][6..9]);
        }
    }
}
