using System;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels;
using TelroZa.Devices;
using Xunit;

namespace TelroZa.Tests.Braketest
{
    public class SpeedTestJobTests
    {
        /// <summary>The Target table, read off the main thread (its awaits would wait for the main loop).</summary>
        private static Target[] Stored(IDataService data) => Task.Run(() => data.GetTargetsSpeedsAsync()).Result.ToArray();

        /// <summary>
        /// The station's target comes into the Target table; the target page edits it and adds a
        /// second; the speed test holds the speedometer's readings against them and the log goes to
        /// the station.
        /// </summary>
        [Fact]
        public void SpeedTestHoldsTheReadingsAgainstTheStoredTargetsAndSendsTheLogToTheStation()
        {
            var tester = new X05Speedometer(new[] { "--readings", "48.5:97,79:205" });
            // The station supplies one target, number 1 at 40 km/h over 50. The target page then
            // edits this target and adds a second.
            string station = "{ \"targets\": [ { \"no\": 1, \"speed\": 40, \"distance\": 50 } ] }";
            using (var session = new BraketestSession(tester, "BM X05-01", TestType.Speed, station))
            {
                var data = session.App.Resolve<IDataService>();
                Assert.True(session.Until(() => Stored(data).Length == 1));

                var targets = session.App.Resolve<SpeedTestTargetViewModel>();
                targets.OnAppearing();
                Assert.True(session.Until(() => targets.SpeedTestTargetItems.Count == 1));
                // Setting these before Insert edits the existing row, changing 40/50 to 50/100.
                targets.TargetSpeed = 50;
                targets.TargetDistance = 100;
                targets.InsertCommand.Execute(null);
                Assert.True(session.Until(() => targets.SpeedTestTargetItems.Count == 2));
                // After Insert, the new second row is the one these values edit. This is why the
                // stored table becomes (1, 50, 100) and (2, 80, 200).
                targets.TargetSpeed = 80;
                targets.TargetDistance = 200;
                Assert.True(session.Until(() => Stored(data).Select(t => (t.No, t.Speed, t.Distance))
                    .SequenceEqual(new[] { (1, 50f, 100f), (2, 80f, 200f) })));

                var vm = session.App.Resolve<SpeedTestViewModel>();
                // PageLoaded comes before OnAppearing, as the page calls them. The test then waits
                // for both target rows and the first live reading.
                vm.PageLoaded();
                vm.OnAppearing();
                Assert.True(session.Until(() => vm.SpeedTestDataItems?.Count == 2 && vm.SpeedTestData.Data.Speed == 48.5f));
                // Hold stores the current reading in the row and moves the speedometer to its next
                // reading, 79.
                vm.CmdSendCommand.Execute((int)X010_IR.CMD_HOLD);
                Assert.True(session.Until(() => vm.SpeedTestData.Data.Speed == 79f));
                vm.CmdSendCommand.Execute((int)X010_IR.CMD_HOLD);

                SpeedData first = vm.SpeedTestDataItems[0], second = vm.SpeedTestDataItems[1];
                Assert.Equal((48.5f, 97f, 50d, 100d), (first.Speed, first.Distance, first.TargetSpeed, first.TargetDistance));
                // The reading is 1.5 below the 50 target, and 1.5 is 3 % of 50.
                Assert.Equal(3, first.SpeedDiffPct, 3);
                Assert.Equal((79f, 205f, 80d, 200d), (second.Speed, second.Distance, second.TargetSpeed, second.TargetDistance));
                // Both Holds must also reach the speedometer as commands, not only fill the rows.
                Assert.True(session.Until(() => tester.Commands.Count(c => c == (int)X010_IR.CMD_HOLD) == 2));

                vm.SaveAndExitCommand.Execute(null);

                // The speed log: the count at 100, then 57-byte rows after the 105-byte head.
                byte[] log = session.Station.WaitFor(184)?.Data;
                Assert.NotNull(log);
                // The Int32 at offset 100 is the row count, 2.
                Assert.Equal(2, BitConverter.ToInt32(log, 100));
                Assert.Equal(48.5, BitConverter.ToDouble(log, 105 + 16), 3);
                // Offset 105 + 57 + 4 = 166 is the second row's target speed, 80.
                Assert.Equal(80, BitConverter.ToDouble(log, 105 + 57 + 4), 3);
            }
        }

        /// <summary>
        /// Clear last empties the last held row and makes it the current row again, so the next
        /// Hold fills it and the log holds both rows in order.
        /// </summary>
        [Fact]
        public void HoldAfterClearLastFillsTheClearedRow()
        {
            var tester = new X05Speedometer(new[] { "--readings", "31.5:58,68:152,90:300" });
            // Two targets, 30/60 and 70/150, so the log has exactly two rows.
            string station = "{ \"targets\": [ { \"no\": 1, \"speed\": 30, \"distance\": 60 }, { \"no\": 2, \"speed\": 70, \"distance\": 150 } ] }";
            using (var session = new BraketestSession(tester, "BM X05-01", TestType.Speed, station))
            {
                var data = session.App.Resolve<IDataService>();
                Assert.True(session.Until(() => Stored(data).Length == 2));
                var vm = session.App.Resolve<SpeedTestViewModel>();
                vm.PageLoaded();
                vm.OnAppearing();
                Assert.True(session.Until(() => vm.SpeedTestDataItems?.Count == 2 && vm.SpeedTestData.Data.Speed == 31.5f));
                vm.CmdSendCommand.Execute((int)X010_IR.CMD_HOLD);
                Assert.True(session.Until(() => vm.SpeedTestData.Data.Speed == 68f));
                vm.CmdSendCommand.Execute((int)X010_IR.CMD_HOLD);
                // ClearLast empties the row that holds 68. The third reading, 90, then fills that
                // same row.
                vm.ClearLastCommand.Execute(null);
                Assert.True(session.Until(() => vm.SpeedTestData.Data.Speed == 90f));
                vm.CmdSendCommand.Execute((int)X010_IR.CMD_HOLD);

                vm.SaveAndExitCommand.Execute(null);

                // Two 57-byte rows after the 105-byte head: 31.5 km/h, then 90 km/h against 70.
                byte[] log = session.Station.WaitFor(184)?.Data;
                Assert.NotNull(log);
                // The total length of 105 + 2 × 57 = 219 shows that no third row was appended
                // after the clear.
                Assert.Equal(105 + 2 * 57, log.Length);
                Assert.Equal(31.5, BitConverter.ToDouble(log, 105 + 16), 3);
                // The second row keeps its target of 70 but holds the later reading of 90 instead
                // of the cleared 68.
                Assert.Equal(70, BitConverter.ToDouble(log, 105 + 57 + 4), 3);
                Assert.Equal(90, BitConverter.ToDouble(log, 105 + 57 + 16), 3);
            }
        }

        /// <summary>
        /// With the one target row, a single Hold is a measurement, and Save sends it.
        /// </summary>
        [Fact]
        public void ASingleHeldRowIsSentToTheStation()
        {
            // One reading and one target, so a single Hold fills every row.
            var tester = new X05Speedometer(new[] { "--readings", "48.5:97" });
            string station = "{ \"targets\": [ { \"no\": 1, \"speed\": 50, \"distance\": 100 } ] }";
            using (var session = new BraketestSession(tester, "BM X05-01", TestType.Speed, station))
            {
                var data = session.App.Resolve<IDataService>();
                Assert.True(session.Until(() => Stored(data).Length == 1));
                var vm = session.App.Resolve<SpeedTestViewModel>();
                vm.PageLoaded();
                vm.OnAppearing();
                Assert.True(session.Until(() => vm.SpeedTestDataItems?.Count == 1 && vm.SpeedTestData.Data.Speed == 48.5f));
                vm.CmdSendCommand.Execute((int)X010_IR.CMD_HOLD);
                // Saving waits until the Hold has reached the speedometer.
                Assert.True(session.Until(() => tester.Commands.Contains((int)X010_IR.CMD_HOLD)));

                vm.SaveAndExitCommand.Execute(null);

                byte[] log = session.Station.WaitFor(184)?.Data;
                Assert.NotNull(log);
                // The count is 1, and the one row holds 48.5.
                Assert.Equal(1, BitConverter.ToInt32(log, 100));
                Assert.Equal(48.5, BitConverter.ToDouble(log, 105 + 16), 3);
            }
        }
    }
}
