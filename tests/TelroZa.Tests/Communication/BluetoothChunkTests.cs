using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroZa.Core.Communication;
using Xunit;

namespace TelroZa.Tests.Communication
{
    /// <summary>
    /// BluetoothBase's read loop: every reply reaches the handlers as one chunk, however the link
    /// splits it.
    /// </summary>
    public class BluetoothChunkTests
    {
        /// <summary>
        /// A link whose reads return the queued pieces, each after its delay; with nothing queued
        /// a read waits.
        /// </summary>
        private class PieceLink : BluetoothBase
        {
            /// <summary>
            /// Each piece is returned by one read, after its own delay.
            /// </summary>
            private readonly Queue<(int delay, byte[] data)> pieces = new Queue<(int, byte[])>();
            public readonly List<byte[]> Received = new List<byte[]>();
            public readonly SemaphoreSlim ChunkArrived = new SemaphoreSlim(0);

            public PieceLink(params (int delay, byte[] data)[] pieces) : base("BMST4350-01")
            {
                foreach (var piece in pieces)
                {
                    this.pieces.Enqueue(piece);
                }
                UseRequestTimer = false;
                // Called from the read loop, so Received is locked. Every chunk releases the
                // semaphore once.
                OnReceive += (sender, e, data) =>
                {
                    lock (Received)
                    {
                        Received.Add(data);
                    }
                    ChunkArrived.Release();
                };
            }

            public override async Task<bool> Connect(string name)
            {
                await base.Connect(name);
                // Marked connected before the read loop starts.
                ConnectedNow();
                ListenForIncomingMessages();
                return true;
            }

            protected override async Task<byte[]> GetMessage(uint bufferSize = 1)
            {
                (int delay, byte[] data) piece;
                lock (pieces)
                {
                    if (pieces.Count == 0)
                    {
                        // Task.Delay(Timeout.Infinite) never finishes, so with the queue empty the
                        // loop blocks instead of reading null.
                        piece = (Timeout.Infinite, null);
                    }
                    else
                    {
                        piece = pieces.Dequeue();
                    }
                }
                await Task.Delay(piece.delay);
                return piece.data;
            }
        }

        [Fact]
        public async Task AReplySplitByTheLinkArrivesAsOneChunkAndTheNextReplyAsAnother()
        {
            // The first three pieces come 0 and 5 ms apart and must join into one chunk. The
            // fourth comes after a 400 ms pause and must arrive as a separate chunk.
            PieceLink link = new PieceLink(
                (0, new byte[] { 0x46, 0x44 }),
                (5, new byte[] { 0x41, 0x42 }),
                (5, new byte[] { 0x43 }),
                (400, new byte[] { 0x5A, 0x41, 0x00, 0x00, 0x00 }));

            Assert.True(await link.Connect());
            Assert.True(await link.ChunkArrived.WaitAsync(5000));
            Assert.True(await link.ChunkArrived.WaitAsync(5000));
            link.Disconnect();

            // Exactly two chunks: no piece was delivered on its own.
            Assert.Equal(2, link.Received.Count);
            Assert.Equal(new byte[] { 0x46, 0x44, 0x41, 0x42, 0x43 }, link.Received[0]);
            Assert.Equal(new byte[] { 0x5A, 0x41, 0x00, 0x00, 0x00 }, link.Received[1]);
        }
    }
}
