using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DroidLib.Communication;
using TelroZa.Core.Communication;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.HeadlightTest;
using TelroZa.Devices.Headlight;
using Xunit;

namespace TelroZa.Tests.InspectionTests
{
    /// <summary>
    /// How a CAP 2500 frame becomes a lamp's record: the tester judges each lamp against its
    /// limits and the app keeps that verdict. The tester is the ca2500 stand-in, reached through
    /// the Android Bluetooth link over the Bluetooth stand-in.
    /// </summary>
    public class HeadlightVerdictTests : IDisposable
    {
        private const string Tester = "BMSTCA25-01";
        private readonly string savedDevices = Environment.GetEnvironmentVariable("TELROZA_BT_DEVICES");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TELROZA_BT_DEVICES", savedDevices);
        }

        /// <summary>
        /// The tester reports the lamps, then the right direction lamp, whose record (second high
        /// beam right) shows when the app has read them all.
        /// </summary>
        private async Task<HeadlightViewModel> Measure(params string[] lamps)
        {
            TestLocator.Set();
            var args = new List<string> { "--gap", "80" };
            foreach (var lamp in lamps.Append("6:0.0:G"))
            {
                args.Add("--lamp");
                args.Add(lamp);
            }
            var tester = new Ca2500Tester(args.ToArray());
            Environment.SetEnvironmentVariable("TELROZA_BT_DEVICES", $"{Tester}=127.0.0.1:{tester.Start()}");
            var model = new HeadlightViewModel(RecordingFake<IDataService>.Create().Proxy, null, null) { SelectedIndexHeightLow = 1 };
            var driver = new CommCA2500(new Bluetooth(Tester, null), model);
            try
            {
                Assert.True(await driver.Start());
                Assert.True(SpinWait.SpinUntil(() => model.SecondHighRight.Glare == -8000, 5000));
            }
            finally
            {
                await driver.Stop();
                tester.Dispose();
            }
            return model;
        }

        private static LightRecord Record(HeadlightViewModel model, int typeOfLight)
        {
            return Array.Find(new[] { model.LowBeamLeft, model.HighBeamLeft, model.FogLeft, model.FogRight }, r => r.TypeOfLight == typeOfLight);
        }

        [Theory]
        [InlineData("1:-1.2:G:0.4", 0x03, 0, -1.2, 0.4)]
        [InlineData("2:0.8:D:1.1", 0x01, 0, 0.8, 1.1)]
        [InlineData("2:0.8:B:1.1", 0x01, 1, 0.8, 1.1)]
        [InlineData("3::G:0.6", 0x05, 0, -8000, 0.6)]
        [InlineData("4::R:0.6", 0x06, 1, -8000, 0.6)]
        public async Task G_Or_D_PassesALamp_AnyOtherLetterFailsIt_AndAFogLampHasNoYaw(string lamp, int typeOfLight, int evaluation, double yaw, double glare)
        {
            var model = await Measure(lamp);

            LightRecord record = Record(model, typeOfLight);
            Assert.Equal(evaluation, record.Evaluation);
            Assert.Equal(yaw, record.YawAngle);
            Assert.Equal(glare, record.Glare);
            Assert.Equal(-8000, record.PitchAngle);
            Assert.Equal(2, record.HeightGroup);
            Assert.Equal(1, record.BulbType);
        }

        /// <summary>
        /// A MAHA LITE 3 reply (0x12, length 96 at byte 3, the light type at 7 and 9, its values,
        /// the XOR of bytes 0 to 94 and the sum of that byte's nibbles): the daytime light (1)
        /// fills the record of code 3 and keeps each record's code; the CB high beam (6) takes
        /// its verdict from byte 85.
        /// </summary>
        [Fact]
        public async Task MahaLite3_FillsTheRecordOfEachLightType_WithItsOwnVerdict()
        {
            TestLocator.Set();
            const string Maha = "BMSTLIT3-01";
            using (var device = new TelroZa.Tests.Emission.ReplyDevice(false, MahaFrame(1, 55, (57, 15)), MahaFrame(6, 85, (93, 12))))
            {
                Environment.SetEnvironmentVariable("TELROZA_BT_DEVICES", $"{Maha}=127.0.0.1:{device.Port}");
                var model = new HeadlightViewModel(RecordingFake<IDataService>.Create().Proxy, null, null);
                var driver = new CommMahaLite3(new Bluetooth(Maha, null), model);
                try
                {
                    Assert.True(await driver.Start());
                    Assert.True(SpinWait.SpinUntil(() => model.FogRight.Glare == 1.2, 5000));
                }
                finally
                {
                    await driver.Stop();
                }

                Assert.Equal(1.5, model.LowBeamLeft.AfterAimX);
                Assert.Equal(1, model.LowBeamLeft.Evaluation);
                Assert.Equal(0, model.HighBeamLeft.AfterAimX);
                Assert.Equal(new[] { 1, 3 }, new[] { model.HighBeamLeft.TypeOfLight, model.LowBeamLeft.TypeOfLight });
                Assert.Equal(1, model.FogRight.Evaluation);
            }
        }

        private static byte[] MahaFrame(byte type, int verdictAt, params (int At, short Value)[] values)
        {
            byte[] frame = new byte[97];
            frame[0] = 0x12;
            frame[3] = 96;
            frame[7] = frame[9] = type;
            frame[verdictAt] = 1;
            foreach (var (at, value) in values)
            {
                BitConverter.GetBytes(value).CopyTo(frame, at);
            }
            byte xor = 0;
            for (int i = 0; i < 95; i++)
            {
                xor ^= frame[i];
            }
            frame[95] = xor;
            frame[96] = (byte)((xor >> 4) + (xor & 0x0F));
            return frame;
        }

        [Theory]
        [InlineData("2:N")]
        [InlineData("2:----")]
        public async Task ALampNotSelectedOrWithoutResult_LeavesItsRecordUnmeasured(string lamp)
        {
            var model = await Measure(lamp);

            Assert.Equal(0, model.HighBeamLeft.YawAngle);
            Assert.Equal(0, model.HighBeamLeft.Evaluation);
            Assert.Equal(0, model.HighBeamLeft.HeightGroup);
        }
    }
}
