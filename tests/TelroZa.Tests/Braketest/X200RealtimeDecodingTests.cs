using System.Collections.Generic;
using TelroZa.Core;
using TelroZa.Core.Communication;
using TelroZa.Core.InspectionTest.Braketest;
using Xunit;

namespace TelroZa.Tests.Braketest
{
    public class X200RealtimeDecodingTests
    {
        /// <summary>
        /// A realtime packet as the station relays it (UDP: handed on unchanged), extended block
        /// version 5, with the values the test expects. Words are little-endian except the
        /// declared length at bytes 4 and 5, which X200BraketestBase reads high byte first.
        /// </summary>
        private static byte[] BuildPacket()
        {
            byte[] data = new byte[105];
            data[4] = 0;
            data[5] = 99;                       // declared payload length (> 77)
            data[6] = 0x40 | 0x80 | 0x10;       // Status: both wheels in the rollers, left roller running
            data[7] = 5;                        // IrCmd
            Word(data, 8, 42);                  // IrNum
            Word(data, 10, 150);                // brake force left  -> 300 daN
            Word(data, 12, 200);                // brake force right -> 400 daN
            Word(data, 14, 400);                // weight left  -> 800 kg (car)
            Word(data, 16, 350);                // weight right -> 700 kg
            Word(data, 18, 1638);               // pedal force -> 100 daN
            Word(data, 20, 819);                // P1 -> 5 bar (air)
            Word(data, 26, 30);                 // ovality left -> 60 daN
            Word(data, 28, 20);                 // ovality right -> 40 daN
            Word(data, 30, 100);                // average brake force left -> 200 daN
            Word(data, 32, 110);                // average brake force right -> 220 daN
            Word(data, 34, 1234);               // tick
            data[41] = 0x08;                    // Ctrl: B mode (high scale)
            Word(data, 46, 3);                  // sideslip
            Word(data, 50, 17);                 // roller speed left
            Word(data, 52, 18);                 // roller speed right
            Word(data, 54, 0x80);               // PcInfo: numeric mode
            data[56] = 7;                       // ErrNo
            data[80] = 65;                      // deceleration -> 6.5
            data[82] = 2;                       // axle
            data[83] = 5;                       // extended block version
            Word(data, 84, 1234);               // slip left  -> 12
            Word(data, 86, 567);                // slip right -> 5
            Word(data, 93, 50);                 // ovality min left  -> 100 daN
            Word(data, 95, 60);                 // ovality max left  -> 120 daN
            Word(data, 97, 40);                 // ovality min right -> 80 daN
            Word(data, 99, 70);                 // ovality max right -> 140 daN
            return data;
        }

        private static void Word(byte[] data, int index, int value)
        {
            data[index] = (byte)(value & 0xFF);
            data[index + 1] = (byte)((value >> 8) & 0xFF);
        }

        private static X200Braketest CreateX200Braketest()
        {
            BraketestFakes.NewAppControl();
            var communication = new CommunicationBrakeTester(BrakeSystemIdentifier.X200, new BraketestFakes.UdpConnection());
            return new X200Braketest(communication, null, new ImmediateDispatcher(), null);
        }

        [Fact]
        public void X200RealtimePacketIsDecodedIntoTheValuesTheBrakeTestPageShows()
        {
            X200Braketest braketest = CreateX200Braketest();

            braketest.ReceiveRealtimeData(BuildPacket(), true);

            X200RealtimeBase rt = braketest.GetRTX200();
            Assert.Same(rt, braketest.RealTimeData);
            Assert.Equal(300, rt.BfL, 3);
            Assert.Equal(400, rt.BfR, 3);
            Assert.Equal(800, rt.Weight_left, 3);
            Assert.Equal(700, rt.Weight_right, 3);
            Assert.Equal(100, rt.Pedal_force, 3);
            Assert.Equal(100, rt.Pp, 3);
            Assert.Equal(5, rt.P1, 3);
            Assert.Equal(60, rt.OvL, 3);
            Assert.Equal(40, rt.OvR, 3);
            Assert.Equal(200, rt.BfAvgL, 3);
            Assert.Equal(220, rt.BfAvgR, 3);
            Assert.Equal(1234, rt.Tick);
            Assert.Equal(3, rt.Sideslip);
            Assert.Equal(17, rt.SpeedL);
            Assert.Equal(18, rt.SpeedR);
            Assert.Equal(7, rt.ErrNo);
            Assert.Equal(6.5, rt.Decel, 3);
            Assert.Equal(12, rt.Slip100L);
            Assert.Equal(5, rt.Slip100R);
            Assert.Equal(100, rt.MinBFOvalityLeft);
            Assert.Equal(120, rt.MaxBFOvalityLeft);
            Assert.Equal(80, rt.MinBFOvalityRight);
            Assert.Equal(140, rt.MaxBFOvalityRight);

            // What DigestData derives from the status bytes.
            Assert.Equal(2, rt.AxleNo);
            Assert.True(rt.IsRunning());
            Assert.True(rt.BTRunning);
            Assert.True(rt.LeftWheelInRollers);
            Assert.True(rt.RightWheelInRollers);
            Assert.True(rt.VisibleHScale);
            Assert.False(rt.VisibleLScale);
            Assert.True(rt.VisibleNum);
            Assert.Equal(42u, rt.IrNum);
            // While a test runs, Stop leads the guide buttons.
            Assert.Equal(X200_IR.CMD_STOP, rt.GuideCommands[0]);
        }

        [Fact]
        public void X200PacketRepeatingTheTickIsDropped()
        {
            X200Braketest braketest = CreateX200Braketest();
            byte[] first = BuildPacket();
            braketest.ReceiveRealtimeData(first, true);

            byte[] repeat = BuildPacket();
            Word(repeat, 10, 500);
            braketest.ReceiveRealtimeData(repeat, true);

            Assert.Equal(300, braketest.GetRTX200().BfL, 3);
        }

        [Fact]
        public void X200StartsWithTheDefaultGuideAndTheAMode()
        {
            X200RealtimeBase rt = CreateX200Braketest().GetRTX200();

            Assert.Equal(new List<X200_IR> { X200_IR.CMD_LR, X200_IR.CMD_HANDBRAKE, X200_IR.CMD_PRINTAX, X200_IR.CMD_PRINTTOT }, rt.GuideCommands);
            Assert.True(rt.VisibleLScale);
            Assert.False(rt.VisibleHScale);
            Assert.Equal(MyVar.BSX200, MyVar.BrakeSystem);
        }

        [Fact]
        public void GuidePalettesHaveOneButtonPerKeyCode()
        {
            // The palettes key their buttons by command code; a code used twice would throw here.
            Assert.NotEmpty(new X010GuideKeyPad().X010Buttons());
            Assert.NotEmpty(new X200GuideKeyPad().X200Buttons());
        }
    }
}
