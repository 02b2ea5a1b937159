using System;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.Communication;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Devices.AutoLight;
using TelroZa.Devices.Headlight;
using Xunit;

namespace TelroZa.Tests.InspectionTests
{
    /// <summary>
    /// The headlight and tint tests of a queued vehicle, through their view models as the
    /// container builds them, with the station, the CAP 2500 headlight tester and the AutoLight
    /// tint meter played by their stand-ins.
    /// </summary>
    public class HeadlightTintJobTests
    {
        [Fact]
        public void TheTestersJudgementOfEachLampIsSavedAsALightRecordAndSentToTheStation()
        {
            using (var tester = new Ca2500Tester(new[] { "--lamp", "1:-1.2:G:0.4", "--lamp", "2:0.8:B:1.1" }))
            using (var station = new StationHarness(btDevices: $"BMSTCA25-01=127.0.0.1:{tester.Start()}"))
            {
                station.SelectTest(TestType.Headlight, StationHarness.SecondVehicle);
                // The slot offers the paired testers that can run it, as the app listed them.
                Assert.Equal("CA25", station.AppControl.CurrentTestSlot.Tester.Code);

                var headlight = station.Resolve<IHeadlightAngleViewModel>();
                Task start = headlight.StartTest();
                // The start task alone does not show data arrived; waiting for a glare above zero
                // makes sure a lamp reading reached the model before saving.
                Assert.True(station.RunUntil(() => start.IsCompleted && tester.LinksServed > 0 && headlight.HighBeamLeft.Glare > 0));
                headlight.SaveAndExitCommand.Execute(null);

                byte[] log = station.Sent((byte)CommSend.HeadLightLog).Data;
                Assert.Equal(StationHarness.SecondVehicle, new string(log.Take(38).Select(b => (char)b).ToArray()));
                // The log ends with two lamp entries of 5 header bytes and 14 doubles each, with
                // the lamp count as an int just before them: 2 × 117 + 4 = 238 bytes from the end.
                int count = log.Length - 2 * (5 + 14 * 8) - 4;
                Assert.Equal(2, BitConverter.ToInt32(log, count));
                // High beam left (1) failed, low beam left (3) passed, each with its yaw and glare.
                int high = count + 4, low = high + 5 + 14 * 8;
                // Header byte 0 is the lamp code and byte 4 the verdict; lamp 2 read with B fails
                // as code 0x01, lamp 1 read with G passes as 0x03.
                Assert.Equal(new byte[] { 0x01, 1, 1, 0, 1 }, log.Skip(high).Take(5));
                Assert.Equal(new byte[] { 0x03, 1, 1, 0, 0 }, log.Skip(low).Take(5));
                // The sixth double of the low beam entry holds the yaw, -1.2 from the tester's
                // first lamp.
                Assert.Equal(-1.2, BitConverter.ToDouble(log, low + 5 + 6 * 8));
                Assert.Equal(1.1, BitConverter.ToDouble(log, high + 5 + 2 * 8));

                var saved = station.Resolve<IDataService>().GetHeadlightsAsync(StationHarness.SecondVehicle);
                Assert.True(station.RunUntil(() => saved.IsCompleted));
                // Sorting the (code, evaluation) pairs keeps the check independent of the order
                // the data service returns rows in.
                Assert.Equal(new[] { (0x01, 1), (0x03, 0) }, saved.Result.Select(r => (r.TypeOfLight, r.Evaluation)).OrderBy(r => r));
            }
        }

        [Fact]
        public void TheTintMetersReadingsAreShownAndSentToTheStation()
        {
            using (var meter = new AutoLightMeter(new[] { "--readings", "70,72,68" }))
            using (var station = new StationHarness(btDevices: $"AutoLight-0042=127.0.0.1:{meter.Start()}"))
            {
                station.SelectTest(TestType.Tint);

                var tint = station.Resolve<TintViewModel>();
                // Calls what the tint page does when it appears.
                tint.OnAppearing();
                Assert.True(station.RunUntil(() => tint.OpacityMeasurements.Count == 3));
                Assert.True(station.RunUntil(() => tint.Connected));
                tint.SaveAndExitCommand.Execute(null);

                byte[] result = station.Sent((byte)CommSend.TintTestResult).Data;
                Assert.Equal(1, result[0]);
                Assert.Equal(StationHarness.FirstVehicle, new string(result.Skip(1).Take(38).Select(b => (char)b).ToArray()));
                // The frame ends with the reading count, then each reading as one byte.
                Assert.Equal(new byte[] { 3, 70, 72, 68 }, result.Skip(result.Length - 4));
            }
        }
    }
}
