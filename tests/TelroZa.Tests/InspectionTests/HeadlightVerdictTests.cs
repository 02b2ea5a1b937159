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
        /// <summary>
        /// The variable is process-wide, so each test restores the value it found.
        /// </summary>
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
            // A field left empty in a lamp argument comes through as -8000. The direction lamp has
            // no glare, so a glare of -8000 marks it as read.
            foreach (var lamp in lamps.Append("6:0.0:G"))
            {
                args.Add("--lamp");
                args.Add(lamp);
            }
            var tester = new Ca2500Tester(args.ToArray());
            Environment.SetEnvironmentVariable("TELROZA_BT_DEVICES", $"{Tester}=127.0.0.1:{tester.Start()}");
            // Height index 1 is recorded as HeightGroup 2.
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
            // Only these four records are searched; a lamp type outside them makes Find return
            // null.
            return Array.Find(new[] { model.LowBeamLeft, model.HighBeamLeft, model.FogLeft, model.FogRight }, r => r.TypeOfLight == typeOfLight);
        }

        /// <summary>
        /// Lamps 1 to 4 map to 0x03, 0x01, 0x05 and 0x06. The fog lamps (3, 4) leave yaw empty, so
        /// it reads -8000.
        /// </summary>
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
        /// N marks a lamp as not selected, and ---- means no result; either way the record stays at
        /// its zero values.
        /// </summary>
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
