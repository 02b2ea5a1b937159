using System;
using System.Linq;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.Enums;
using TelroZa.Core.Events;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.ViewModels.OBD;
using TelroZa.Core.ViewModels.TyreTest;
using Xunit;

namespace TelroZa.Tests.InspectionTests
{
    /// <summary>
    /// The tyre tests of a queued vehicle, through their view models as the container builds them,
    /// with the station and the tread scanners behind it played by the station stand-in. A page
    /// the app has no view for is appeared by the test, as its view would.
    /// </summary>
    public class TyreJobTests
    {
        /// <summary>
        /// Limits for tyre class 1, in the summer settings used here: below 1.6 is illegal and
        /// below 3.0 is a warning. The colour expectations in the tests follow from these two
        /// limits.
        /// </summary>
        private const string Class1Limits =
            @"""classes"": [{ ""class"": 1, ""winter"": false, ""summerLegal"": 1.6, ""summerWarning"": 3.0, ""winterLegal"": 3.0, ""winterWarning"": 4.0 }]";

        /// <summary>Logged in with the first vehicle selected; the station's queue gives no axle count, this one has one axle.</summary>
        private static void SelectVehicleWithOneAxle(StationHarness station)
        {
            station.SelectVehicle(StationHarness.FirstVehicle);
            // The axle count is written into the current queue entry after selection, as text,
            // under PreID.Axles.
            station.AppControl.Queue.CurrentQueueObject.Predefined[(int)PreID.Axles] = "1";
        }

        /// <summary>
        /// The command number is the first Int32 of a request frame.
        /// </summary>
        private static int Command(byte[] request) => BitConverter.ToInt32(request, 0);

        /// <summary>
        /// Selects the one-axle vehicle, requests the in-ground scan of axle 1 and runs until the
        /// scan page can be accepted.
        /// </summary>
        private static TyreInGroundScanViewModel ScanTheAxleInGround(StationHarness station, out TyreInGroundMainViewModel main)
        {
            SelectVehicleWithOneAxle(station);
            // The scanner type comes from the station, so the test waits for it before building
            // the in-ground pages.
            Assert.True(station.RunUntil(() => station.AppControl.Settings.ScannerType == TyreScannerType.InGround));

            main = station.Resolve<TyreInGroundMainViewModel>();
            // The main page appears before the scan request is raised, and the scan page appears
            // after it. The helper then waits until the scan can be accepted.
            main.OnAppearing();
            TyreTreadEvent.TyreScanRequestInGround(1);
            var scan = station.Resolve<TyreInGroundScanViewModel>();
            scan.OnAppearing();
            Assert.True(station.RunUntil(() => scan.OkButtonEnabled));
            return scan;
        }

        [Fact]
        public void AHandheldScannerIsConnected_EachTyreScannedAndJudged_AMisreadGrooveLeftOut_AndTheTestAccepted()
        {
            // Two scans are scripted for the left tyre: the first reads 0.0 in its middle groove
            // and the second reads 2.4 there. The right tyre has one scan with two grooves. The
            // battery level is 80.
            using (var station = new StationHarness(@"{ ""scanner"": ""handheld"", ""battery"": 80,
                ""handhelds"": [""SV-1001"", ""SV-1002""], " + Class1Limits + @",
                ""scans"": [
                    { ""axle"": 1, ""side"": 0, ""position"": 1, ""depths"": [6.1, 0.0, 5.8], ""mean"": 4.0, ""sideSlip"": 2 },
                    { ""axle"": 1, ""side"": 0, ""position"": 1, ""depths"": [6.1, 2.4, 5.8], ""mean"": 4.8, ""sideSlip"": 2 },
                    { ""axle"": 1, ""side"": 1, ""position"": 1, ""depths"": [2.9, 3.5], ""mean"": 3.2, ""sideSlip"": -1 } ] }"))
            {
                var scanners = station.Station.Tyres;
                SelectVehicleWithOneAxle(station);
                // The handheld pages are used only once the station reports a handheld scanner.
                Assert.True(station.RunUntil(() => station.AppControl.Settings.ScannerType == TyreScannerType.Handheld));

                var setup = station.Resolve<TyreHandheldSetupViewModel>();
                Assert.True(station.RunUntil(() => setup.ConnectHandheldCommand != null));
                setup.RefreshHandheldScannerCommand.Execute(null);
                Assert.True(station.RunUntil(() => setup.AvailableScanneres?.Count == 2));
                // The second listed scanner is chosen. The connect is confirmed by
                // previousScannerConnected, not by the command returning.
                setup.SelectedScanner = "SV-1002";
                setup.ConnectHandheldCommand.Execute(null);
                var main = station.Resolve<TyreHandheldMainViewModel>();
                Assert.True(station.RunUntil(() => setup.previousScannerConnected == "SV-1002"));
                main.OnAppearing();
                // The battery level of 80 from the station shows up in TyreTreadBase.batteryHack.
                Assert.Equal(80, TyreTreadBase.batteryHack);

                // The left tyre: a groove the scanner could not measure makes the scan unusable
                // until it is scanned again; then a misread groove is deselected.
                TyreTreadEvent.TyreScanRequestHandheld(new TyreTreadHandheldData { AxleNumber = 1, TyreIndexPosition = TyreIndex.LeftOuter });
                var scan = station.Resolve<TyreHandheldScanViewModel>();
                scan.OnAppearing();
                // The 0.0 groove leaves retry enabled, OK disabled and the no-depths status
                // message.
                Assert.True(station.RunUntil(() => scan.RetryButtonEnabled));
                Assert.False(scan.OkButtonEnabled);
                Assert.Equal(ViewModelBase.Translate("_NoScanDepthsFound"), scan.StatusMessage);
                scan.RetryCommand.Execute(null);
                Assert.True(station.RunUntil(() => scan.OkButtonEnabled && scan.scanResult.Count == 3));
                // Groove "2" (2.4) is deselected. The minimum of the remaining 6.1 and 5.8 is 5.8,
                // which is at or above the 3.0 warning limit, so the colour is green.
                scan.SelectCommand.Execute("2");
                Assert.Equal(ColorId.Green, scan.TreadValueColorId);
                scan.OKCommand.Execute(null);

                TyreTreadEvent.TyreScanRequestHandheld(new TyreTreadHandheldData { AxleNumber = 1, TyreIndexPosition = TyreIndex.RightOuter });
                // The same scan view model is appeared again for the right tyre rather than a new
                // one being resolved.
                scan.OnAppearing();
                Assert.True(station.RunUntil(() => scan.OkButtonEnabled && scan.scanResult.Count == 2));
                scan.OKCommand.Execute(null);

                var axle = main.TireTreadModels.Single();
                Assert.Equal(("5.8", TyreTreadData.TireOkColor), (axle.LeftOuterTireText, axle.LeftOuterTireColor));
                // The right tyre's minimum is 2.9, which is at or above 1.6 but below 3.0, so it
                // gets the warning colour.
                Assert.Equal(("2.9", TyreTreadData.TireWarningColor), (axle.RightOuterTireText, axle.RightOuterTireColor));
                main.OkCommand.Execute(null);

                Assert.True(station.RunUntil(() => scanners.Received.Any(r => Command(r.Data) == (int)TyreTreadCommands.TestOkHandheld)));
                var requests = scanners.Received.Select(r => r.Data).ToList();
                // A connect request longer than 42 bytes carries the scanner name as ASCII in
                // bytes 46 to 52.
                Assert.Contains(requests, r => Command(r) == (int)TyreTreadCommands.ConnectRequestPollHandheld && r.Length > 42
                    && new string(r.Skip(46).Take(7).Select(b => (char)b).ToArray()) == "SV-1002");
                // Exactly two scan requests carry 0 in the Int32 eight bytes before their end.
                Assert.Equal(2, requests.Count(r => Command(r) == (int)TyreTreadCommands.ScanRequestHandheld && BitConverter.ToInt32(r, r.Length - 8) == 0));
                // The changed depths of the left tyre: its three grooves, the deselected one unused.
                byte[] changed = requests.Single(r => Command(r) == (int)TyreTreadCommands.TireScanCmdChangedDepths);
                // The last 24 bytes hold three doubles, one per groove. The deselected groove's
                // slot is expected to hold 777.7 instead of 2.4.
                Assert.Equal(new[] { 6.1, 777.7, 5.8 }, Enumerable.Range(0, 3).Select(i => BitConverter.ToDouble(changed, changed.Length - 24 + 8 * i)));
                byte[] done = requests.Last(r => Command(r) == (int)TyreTreadCommands.TestOkHandheld);
                // The 76 bytes after the command number are the vehicle id followed by the
                // operator's Guid, as ASCII.
                Assert.Equal(StationHarness.FirstVehicle + station.AppControl.CurrentOperator.Guid,
                    new string(done.Skip(4).Take(76).Select(b => (char)b).ToArray()));
                // After acceptance, the main page has no axle rows left.
                Assert.Null(main.TireTreadModels.FirstOrDefault());
            }
        }

        [Fact]
        public void AnInGroundScanCollectsEachTyreOfTheAxleWithTheStationsJudgement_AndTheTestIsAccepted()
        {
            // The left minimum is 7.9 and the right is 1.4. With the 1.6 legal limit, the left is
            // judged green and the right red.
            using (var station = new StationHarness(@"{ ""scanner"": ""inground"", " + Class1Limits + @",
                ""masks"": [{ ""axle"": 1, ""mask"": 129 }],
                ""scans"": [
                    { ""axle"": 1, ""side"": 0, ""position"": 1, ""depths"": [8.2, 7.9, 8.0], ""sideSlip"": 1 },
                    { ""axle"": 1, ""side"": 1, ""position"": 1, ""depths"": [2.2, 1.4], ""sideSlip"": 1 } ] }"))
            {
                var scanners = station.Station.Tyres;
                var scan = ScanTheAxleInGround(station, out TyreInGroundMainViewModel main);
                // Each tyre's lowest groove becomes its text, and its colour comes from the
                // station's judgement.
                Assert.Equal(new[] { (TyreIndex.LeftOuter, "7.9", ColorId.Green), (TyreIndex.RightOuter, "1.4", ColorId.Red) },
                    scan.TireTreadAxelInGroundModels.Select(t => (t.Index, t.MinScanValueText, t.ColorIdentifier)));
                scan.OkCommand.Execute(null);

                var axle = main.TireTreadInGroundModels.Single();
                Assert.Equal(("7.9", TyreTreadData.TireOkColor), (axle.LeftOuterTireText, axle.LeftOuterTireColor));
                // The red judgement maps to the main page's error colour. With one tyre per side,
                // the twin-tyre cells stay hidden.
                Assert.Equal(("1.4", TyreTreadData.TireErrorColor), (axle.RightOuterTireText, axle.RightOuterTireColor));
                Assert.False(axle.DoubleTiresVisible);
                main.OkCommand.Execute(null);

                Assert.True(station.RunUntil(() => scanners.Received.Any(r => Command(r.Data) == (int)TyreTreadCommands.CompletedInGroundMeasurment)));
                byte[] done = scanners.Received.Last(r => Command(r.Data) == (int)TyreTreadCommands.CompletedInGroundMeasurment).Data;
                Assert.Equal(StationHarness.FirstVehicle + station.AppControl.CurrentOperator.Guid,
                    new string(done.Skip(4).Take(76).Select(b => (char)b).ToArray()));
            }
        }

        [Fact]
        public void AnInGroundScanOfTheTwinTyresOfOneSideKeepsTheOuterAndTheInnerTyreApart()
        {
            // Both scans are on side 0, at positions 1 and 2, so they must land on the left outer
            // and left inner tyres.
            using (var station = new StationHarness(@"{ ""scanner"": ""inground"", " + Class1Limits + @",
                ""masks"": [{ ""axle"": 1, ""mask"": 192 }],
                ""scans"": [
                    { ""axle"": 1, ""side"": 0, ""position"": 1, ""depths"": [8.2, 7.9, 8.0], ""sideSlip"": 1 },
                    { ""axle"": 1, ""side"": 0, ""position"": 2, ""depths"": [2.2, 1.4], ""sideSlip"": 1 } ] }"))
            {
                var scan = ScanTheAxleInGround(station, out TyreInGroundMainViewModel main);
                Assert.Equal(new[] { (TyreIndex.LeftOuter, "7.9"), (TyreIndex.LeftInner, "1.4") },
                    scan.TireTreadAxelInGroundModels.Select(t => (t.Index, t.MinScanValueText)));
                scan.OkCommand.Execute(null);

                var axle = main.TireTreadInGroundModels.Single();
                Assert.Equal(("7.9", "1.4"), (axle.LeftOuterTireText, axle.LeftInnerTireText));
            }
        }

        [Fact]
        public void EachManualEntryListsOneRowAnAxle_NoneUntilTheVehicleHasAnAxleCount_AndOkGoesBack()
        {
            using (var station = new StationHarness())
            {
                // The vehicle is selected without an axle count. Each loop round sets or removes
                // the count itself.
                station.SelectVehicle(StationHarness.FirstVehicle);
                var navigation = station.Resolve<INavigationService>();
                foreach (var entry in new TyreManualTypeInBaseViewModel[]
                {
                    station.Resolve<TyrePressureManualTypeInViewModel>(),
                    station.Resolve<TyreloadManualTypeInViewModel>(),
                    station.Resolve<TyreTreadWearManualTypeInViewModel>()
                })
                {
                    // Removing the key resets the vehicle, so each entry page is first checked
                    // with no axle count and must list no rows.
                    station.AppControl.Queue.CurrentQueueObject.Predefined.Remove((int)PreID.Axles);
                    entry.OnAppearing();
                    Assert.Empty(entry.TireTreadModels);

                    // With two axles, OnAppearing builds one row per axle, numbered from 1.
                    station.AppControl.Queue.CurrentQueueObject.Predefined[(int)PreID.Axles] = "2";
                    entry.OnAppearing();
                    Assert.Equal(new[] { 1, 2 }, entry.TireTreadModels.Select(m => m.AxleNumber));

                    // The entry page sits on a page it goes back to.
                    navigation.Navigate<OBDBrowseViewModel>();
                    Assert.True(station.RunUntil(() => navigation.CanGoBack));
                    entry.OkCommand.Execute(null);
                    Assert.True(station.RunUntil(() => !navigation.CanGoBack));
                }
            }
        }
    }
}
