using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.InspectionTest.Braketest;
using Xunit;

namespace TelroZa.Tests.Braketest
{
    /// <summary>
    /// How the brake testers' Bluetooth frames are cut, checked and read: X010 frames carry words
    /// high byte first, X200 frames low byte first, each ended by the XOR of the bytes before it.
    /// </summary>
    public class BraketesterFrameTests : IDisposable
    {
        private readonly BraketestFakes.SerialLink link = new BraketestFakes.SerialLink();

        private readonly CoreControl savedAppControl = CoreControl.appControl;

        public BraketesterFrameTests()
        {
            BraketestFakes.NewAppControl();
        }

        public void Dispose()
        {
            typeof(CoreControl).GetProperty(nameof(CoreControl.appControl)).SetValue(null, savedAppControl);
        }

        private static byte[] X010Frame(byte id, byte number, byte[] payload)
        {
            byte[] frame = new byte[] { 0x0A, 0x0A, (byte)(payload.Length >> 8), (byte)payload.Length, id, number }
                .Concat(payload).Concat(new byte[1]).ToArray();
            frame[frame.Length - 1] = Xor(frame);
            return frame;
        }

        private static byte[] X200Frame(byte type, byte[] payload)
        {
            byte[] frame = new byte[] { type, (byte)payload.Length, (byte)(payload.Length >> 8), 0, 1 }
                .Concat(payload).Concat(new byte[1]).ToArray();
            frame[frame.Length - 1] = Xor(frame);
            return frame;
        }

        private static byte Xor(byte[] frame)
        {
            byte check = 0;
            for (int i = 0; i < frame.Length - 1; i++)
            {
                check ^= frame[i];
            }
            return check;
        }

        /// <summary>An X010 realtime payload: forces, weights (high byte first) and the tick.</summary>
        private static byte[] X010Realtime(int bfLeft, int bfRight, int weightLeft, int weightRight, int tick)
        {
            byte[] data = new byte[57];
            void Word(int at, int value) { data[at] = (byte)(value >> 8); data[at + 1] = (byte)value; }
            data[4] = 3;
            Word(9, bfLeft);
            Word(11, bfRight);
            Word(13, weightLeft);
            Word(15, weightRight);
            Word(23, tick);
            return data;
        }

        [Fact]
        public void X010FramesAreCutFromTheStreamAndOnlyThoseWithAGoodCheckByteAreTakenAndAcknowledged()
        {
            var comm = new CommX010Bluetooth(BrakeSystemIdentifier.X010, link);
            var printed = new List<string>();
            comm.OnPrintData += (data, start, length) => printed.Add(new string(data.Skip(start).Take(length).Select(b => (char)b).ToArray()));
            byte[] first = X010Frame(0x46, 1, "LINE 1\n".Select(c => (byte)c).ToArray());
            byte[] bad = X010Frame(0x46, 2, "LINE 2\n".Select(c => (byte)c).ToArray());
            bad[bad.Length - 1] ^= 0xFF;
            byte[] third = X010Frame(0x46, 3, "LINE 3\n".Select(c => (byte)c).ToArray());

            // Noise before a frame, a frame in two pieces, a spoilt frame and a good one together.
            link.Deliver(new byte[] { 0x00, 0x55 }.Concat(first.Take(5)).ToArray());
            link.Deliver(first.Skip(5).ToArray());
            link.Deliver(bad.Concat(third).ToArray());

            Assert.Equal(new[] { "LINE 1\n", "LINE 3\n" }, printed);
            // Each frame taken is acknowledged: 0A 0A, length 1, Ack, 1.
            Assert.Equal(2, link.Sent.Count(f => f.SequenceEqual(new byte[] { 10, 10, 1, 5, 1 })));
        }

        [Theory]
        [InlineData(0, 0, 250, 4.706)]    // daN; deceleration (250 + 230) * 10 / (520 + 500)
        [InlineData(0, 1, 250, 47.059)]   // the other deceleration unit: * 100
        [InlineData(3, 0, 255, 4.706)]    // kgf, rounded; the deceleration still takes the forces in daN
        public void X010RealtimeFrameIsReadHighByteFirstInTheChosenUnits(int forceUnit, int decelerationUnit, double brakeForceLeft, double deceleration)
        {
            var comm = new CommX010Bluetooth(BrakeSystemIdentifier.X010, link);
            var braketest = new X010Braketest(comm, null, new ImmediateDispatcher(), null);
            braketest.Units.BrakeForce = (ushort)forceUnit;
            braketest.Units.Deceleration = (ushort)decelerationUnit;
            braketest.Start().Wait();

            // The X010 test takes one frame per 200 ms; the first only starts that clock.
            link.Deliver(X010Frame(0x28, 1, X010Realtime(250, 230, 520, 500, 1)));
            Thread.Sleep(220);
            link.Deliver(X010Frame(0x28, 2, X010Realtime(250, 230, 520, 500, 2)));
            braketest.Stop().Wait();

            X010RealtimeBase rt = braketest.GetRTX010();
            Assert.Equal(brakeForceLeft, rt.BfL, 3);
            Assert.Equal(deceleration, rt.Deceleration, 3);
            Assert.Equal(520, rt.Weight_left);
            Assert.Equal(500, rt.Weight_right);
            Assert.Equal(2, rt.Tick);
            Assert.True(rt.LeftWheelInRollers && rt.RightWheelInRollers);
        }

        [Theory]
        [InlineData(50, 60, 12, 12)]
        [InlineData(40, 60, 12, -8000)]   // one side brakes with 40 daN or less: no difference shown
        [InlineData(50, 60, 100, -8000)]  // 100 % or more is not shown
        [InlineData(0, 0, 88, 88)]        // 88 is the paused signal and always shown
        public void X010BrakeForceDifferenceIsShownOnlyWhileBothSidesBrake(double left, double right, int difference, double shown)
        {
            var rt = new X010Realtime(null, new BraketesterUnits(), new ImmediateDispatcher())
            {
                Bf_left_NoScale = left,
                Bf_right_NoScale = right,
                BFDifference = (ushort)difference
            };

            Assert.Equal(shown, rt.BfDiff);
        }

        [Theory]
        [InlineData(new[] { X010_IR.CMD_1, X010_IR.CMD_2, X010_IR.CMD_3 }, 123)]
        [InlineData(new[] { X010_IR.CMD_1, X010_IR.CMD_2, X010_IR.CMD_LR }, 0)]   // a command key clears the number
        [InlineData(new[] { X010_IR.CMD_7, X010_IR.CMD_0, X010_IR.CMD_0, X010_IR.CMD_0, X010_IR.CMD_5 }, 5)] // past 6000 it starts over
        public void X010KeyedDigitsAreSentAsTheNumberWithEachKey(X010_IR[] keys, int lastNumber)
        {
            var comm = new CommX010Bluetooth(BrakeSystemIdentifier.X010, link);
            var braketest = new X010Braketest(comm, null, new ImmediateDispatcher(), null);

            foreach (X010_IR key in keys)
            {
                braketest.SendCommand(key);
            }

            // 0A 0A, length 3, IR command packet, key, number high byte first.
            byte[] last = link.Sent.Last();
            Assert.Equal(new byte[] { 0x0A, 0x0A, 3, 1, (byte)keys.Last(), (byte)(lastNumber >> 8), (byte)lastNumber }, last);
        }

        [Fact]
        public void X200RealtimeFrameOnTheBluetoothLinkIsReadLowByteFirstFromItsPayload()
        {
            var comm = new CommX200Bluetooth(BrakeSystemIdentifier.X200, link);
            var braketest = new X200Braketest(comm, null, new ImmediateDispatcher(), null);
            braketest.Start().Wait();
            byte[] payload = new byte[77];
            payload[0] = 0x40 | 0x80;          // both wheels in the rollers
            payload[4] = 150;                  // brake force left: 150 counts of 2 daN
            payload[6] = 200;                  // right
            payload[8] = 0x90; payload[9] = 1; // weight left: 400 counts of 2 kg
            payload[28] = 7;                   // tick
            payload[76] = 2;                   // axle

            link.Deliver(X200Frame(0x28, payload));
            braketest.Stop().Wait();

            X200RealtimeBase rt = braketest.GetRTX200();
            Assert.Equal(300, rt.BfL, 3);
            Assert.Equal(400, rt.BfR, 3);
            Assert.Equal(800, rt.Weight_left, 3);
            Assert.Equal(7, rt.Tick);
            Assert.Equal(2, rt.AxleNo);
            Assert.True(rt.LeftWheelInRollers && rt.RightWheelInRollers);
        }
    }
}
