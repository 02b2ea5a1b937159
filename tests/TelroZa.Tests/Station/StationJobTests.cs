/*
 * Drives each station job through a view model taken from the harness's container, then reads back
 * the frame the station received for a given command byte and checks its fields at fixed byte
 * offsets. StationHarness supplies the setup each job needs before its page works: log in, select
 * a vehicle, or select a test. RunUntil pumps the app until an asynchronous answer from the
 * station has arrived. Text decodes frames as Latin-1, which maps one byte to one character, so
 * byte offsets equal string offsets.
 */
using System;
using System.Linq;
using System.Text;
using Autofac;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.OBD;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.ViewModels.OBD;
using Xunit;

namespace TelroZa.Tests.Station
{
    /// <summary>
    /// The jobs of full station control, each through its view model as the container builds
    /// it, with the station played by the station stand-in.
    /// </summary>
    public class StationJobTests
    {
        /// <summary>
        /// Decodes a slice of a frame; a negative length means up to the end, so Text(data, 80) on
        /// a 156-byte frame reads the last 76 bytes.
        /// </summary>
        private static string Text(byte[] data, int start = 0, int length = -1)
        {
            return Encoding.Latin1.GetString(data, start, length < 0 ? data.Length - start : length);
        }

        [Fact]
        public void TheOperatorLogsInWithTheStationsPasswordAndAWrongOneIsRefused()
        {
            using (var station = new StationHarness())
            {
                // The wrong password is tried first, so the refusal is checked while no operator
                // is logged in yet.
                LoginViewModel login = station.LogIn("AB", "9999");

                Assert.False(station.AppControl.UserLoggedIn);
                Assert.True(login.IsPasswordInvalid);

                // A second login on the same harness must still succeed after a refusal.
                station.LogIn("AB", "1234");

                Assert.True(station.AppControl.UserLoggedIn);
                Assert.Equal("AB", station.AppControl.CurrentOperator.Initials);
            }
        }

        [Fact]
        public void TheQueueListsTheStationsVehiclesAndSelectingOneListsTheTestsTheStationGivesIt()
        {
            using (var station = new StationHarness())
            {
                // Selecting a vehicle asks the station for its status, so the Request_Status frame
                // is just the vehicle's 38-character identifier.
                MainPageViewModel main = station.SelectVehicle(StationHarness.FirstVehicle);

                Assert.Equal(new[] { "AB 12 345", "CD 98 765" }, main.Vehicles.Select(v => v.RegNo));
                Assert.Equal(StationHarness.FirstVehicle, Text(station.Sent((byte)CommRequest.Request_Status).Data));
                Assert.Equal(new[] { TestType.OBD, TestType.Visual, TestType.Tint, TestType.Tacho }, main.VehicleTests.Select(t => t.Slot.ID));

                // Choosing a row makes it the app's current test slot, with the status the station
                // gave it.
                main.SelectedTest = main.VehicleTests.Single(t => t.Slot.ID == TestType.Visual);

                Assert.Equal(TestType.Visual, station.AppControl.CurrentTestSlot.ID);
                Assert.Equal(TestStatus.required, station.AppControl.CurrentTestSlot.Status);
            }
        }

        [Fact]
        public void AVehicleAddedOnTheAddPageGoesToTheStationAndItsAnswerIsShown()
        {
            using (var station = new StationHarness())
            {
                station.LogIn();
                var add = (AddVehicleViewModel)station.Resolve<IAddVehicleViewModel>();
                add.OnAppearing();
                // The class index goes out as the first byte of the create frame, as the assertion
                // below checks.
                add.VehicleClassIndex = 1;
                add.RegNo = "EF 55 555";
                add.VinNo = "VF1AAAAA555555555";

                add.SaveAndExitCommand.Execute(null);

                // Fixed-width layout: class byte at 0, registration padded to 20 at 1, VIN padded
                // to 25 at 21, and a 38-character GUID at 86; 1+20+25 = 46, so bytes 46 to 85 are
                // not checked here.
                byte[] sent = station.Sent((byte)CommSend.TryCreateNewVehicle).Data;
                Assert.Equal(2, sent[0]);
                Assert.Equal("EF 55 555".PadRight(20), Text(sent, 1, 20));
                Assert.Equal("VF1AAAAA555555555".PadRight(25), Text(sent, 21, 25));
                Assert.Equal("{0F000000-0000-0000-0000-000000000001}", Text(sent, 86, 38));
                // The station answers asynchronously, so the status text is polled rather than
                // read at once.
                Assert.True(station.RunUntil(() => add.StatusMessageOnCreate.EndsWith(": Vehicle created")));
            }
        }

        [Fact]
        public void TheSubProductsTheStationReportsAreListedAndTheChosenOneIsSentWithItsLane()
        {
            using (var station = new StationHarness())
            {
                station.SelectVehicle();
                var subProducts = station.Resolve<SubProductViewModel>();
                // The list fills from the station's answer, hence the wait for both entries.
                Assert.True(station.RunUntil(() => subProducts.SubProductList.Count == 2));
                Assert.Equal(new[] { "Brakes", "Suspension" }, subProducts.SubProductList.Select(s => s.Name));

                subProducts.SubProductList[1].Selected = true;
                subProducts.SubProductList[1].LaneIndex = 1;
                subProducts.SaveAndExitCommand.Execute(null);

                // Layout: 38-character vehicle id plus 38-character test id (76 bytes), then the
                // lane as an Int32 at 76, then the chosen sub-product's two GUIDs from 80 to the
                // end.
                byte[] sent = station.Sent((byte)CommSend.SelectedSubProduct).Data;
                Assert.Equal(StationHarness.FirstVehicle + "{0A000000-0000-0000-0000-000000000001}", Text(sent, 0, 76));
                Assert.Equal(1, BitConverter.ToInt32(sent, 76));
                Assert.Equal("{1B000000-0000-0000-0000-000000000002}{0B000000-0000-0000-0000-000000000002}", Text(sent, 80));
            }
        }

        [Fact]
        public void TheTachographPageShowsTheStationsRecordAndSendsTheResultBack()
        {
            using (var station = new StationHarness())
            {
                station.SelectTest(TestType.Tacho);
                var tacho = station.Resolve<TachoViewModel>();
                // Loading the station's record sets both the next approval date and the completed
                // flag.
                Assert.True(station.RunUntil(() => tacho.NextApprovalDate == new DateTime(2027, 3, 1)));
                Assert.True(tacho.InspectionCompleted);

                tacho.OnAppearing();
                tacho.InspectionCompleted = false;
                tacho.NextApprovalDate = new DateTime(2028, 1, 31);
                tacho.SaveAndExitCommand.Execute(null);

                byte[] sent = station.Sent((byte)CommSend.TachografResult).Data;
                Assert.Equal(StationHarness.FirstVehicle, Text(sent, 0, 38));
                // Byte 139 is the completed flag, 0 for false; bytes 140 to 147 hold the date as a
                // double counting days from the base date in the code, so the date set above goes
                // out as 46783.0.
                Assert.Equal(0, sent[139]);
                Assert.Equal(new DateTime(2028, 1, 31), new DateTime(1899, 12, 30).AddDays(BitConverter.ToDouble(sent, 140)));
            }
        }

        [Fact]
        public void AFaultRecordedWithItsPhotoInTheVisualInspectionReachesTheStation()
        {
            using (var station = new StationHarness())
            {
                station.SelectTest(TestType.Visual);
                var visual = (VisualInspectionViewModel)station.Resolve<IVisualInspectionViewModel>();
                // The inspection tree comes from the station, so the load task is pumped until it
                // completes.
                var loading = visual.InitializeViewModelAsync(station.AppControl);
                Assert.True(station.RunUntil(() => loading.IsCompleted));
                // The list shows one level at a time: selecting the single top element replaces
                // the list with its children.
                Assert.Equal(new[] { "Brakes" }, visual.VisualInspectionMList.Select(e => e.Name));
                visual.SelectedVIElement = visual.VisualInspectionMList.Single();
                Assert.Equal(new[] { "Brake hose", "Brake disc" }, visual.VisualInspectionMList.Select(e => e.Name));

                visual.SelectedVIElement = visual.VisualInspectionMList.First();
                // The fault page is resolved with a NavigationParameter(true) passed by type, as
                // navigation would supply it.
                var fault = station.Resolve<ILifetimeScope>().Resolve<IVIFaultViewModel>(new TypedParameter(typeof(NavigationParameter), new NavigationParameter(true)));
                var faultPage = (VIFaultViewModel)fault;
                faultPage.SelectedFault = faultPage.PossibleFaults.Single(f => f.FAULTSID == 2);
                faultPage.Comments = "Worn through";
                byte[] photo = Encoding.ASCII.GetBytes("a photo of the worn brake hose");
                // The photo bytes reach the station apart from the fault log, which is why they
                // are checked through Photos.
                faultPage.Cameraimage(photo);
                faultPage.SaveAndExitCommand.Execute(null);

                byte[] log = station.Sent((byte)CommSend.FaultLog).Data;
                Assert.Equal(StationHarness.FirstVehicle, Text(log, 0, 38));
                Assert.Equal("{1A000000-0000-0000-0000-000000000001}", Text(log, 152, 38));
                // The ranges 214..218 and 220..224 are end-exclusive, four bytes each.
                Assert.Equal(new byte[] { 0, 1, 0, 0 }, log[214..218]);
                Assert.Equal(new byte[] { 0, 101, 0, 2 }, log[220..224]);
                // The comment's offset is not pinned; only its presence in the decoded frame is
                // checked.
                Assert.Contains("Worn through", Text(log));
                var received = Assert.Single(station.Station.Photos);
                Assert.Equal(StationHarness.FirstVehicle, received.TestGuid);
                Assert.Equal(photo, received.Image);
            }
        }

        [Fact]
        public void TheInspectionResultShowsTheStationsWarningAndFinalizingTellsTheStation()
        {
            using (var station = new StationHarness())
            {
                station.SelectVehicle();
                var result = (InspectionResultViewModel)station.Resolve<IInspectionResultViewModel>();
                // The warning and result text arrive from the station after the page is created,
                // hence the wait.
                Assert.True(station.RunUntil(() => result.InspectionWarning == "Brake hose worn"));
                Assert.Equal("CONDITIONAL PASS", result.ResultText);
                Assert.True(result.AllowFinalize);

                result.FinalizeCommand.Execute(null);
                // Finalizing asks a question; the pump lets it appear, and the answer uses the
                // translated Yes so the test does not depend on the language.
                station.App.RunUntilIdle(200);
                station.App.Execute("answer " + LanguageManager.Translate("_Yes", ""));

                string test = StationHarness.FirstVehicle + "{0A000000-0000-0000-0000-000000000001}";
                // Both requests begin with the same 76-byte vehicle id plus test id.
                Assert.Equal(test, Text(station.Sent((byte)CommRequest.RequestPrintSelectedReport).Data, 0, 76));
                Assert.Equal(test, Text(station.Sent((byte)CommSend.VehicleLogOnTime).Data, 0, 76));

                // The closed page no longer takes the warnings that a page opened after it asks for.
                result.OnDisappearing();
                result.InspectionWarning = "";
                var next = (InspectionResultViewModel)station.Resolve<IInspectionResultViewModel>();
                Assert.True(station.RunUntil(() => next.InspectionWarning == "Brake hose worn"));
                // This stays empty only if OnDisappearing stopped the closed page from taking the
                // answer.
                Assert.Equal("", result.InspectionWarning);
            }
        }

        [Fact]
        public void InFullStationControlTheObfcmSaveSendsTheEobdRecordToTheStation()
        {
            using (var station = new StationHarness())
            {
                station.SelectTest(TestType.OBD);
                var obfcm = station.Resolve<OBFCMViewModel>();
                // The VIN is filled from the selected vehicle's data without any input here.
                Assert.Equal("YV1SW58D812345678", obfcm.VINInput);
                obfcm.ReasonRegBefore2021 = true;

                obfcm.SaveCommand.Execute(null);

                byte[] eobd = station.Sent((byte)CommSend.EOBD).Data;
                Assert.Equal(StationHarness.FirstVehicle + "{0A000000-0000-0000-0000-000000000001}", Text(eobd, 0, 76));
                // Offset 138 holds an Int32 of 1; the 110 characters at 152 are a 10-wide field
                // holding 1, then the FirstReg status number padded to 100.
                Assert.Equal(1, BitConverter.ToInt32(eobd, 138));
                Assert.Equal("1".PadRight(10) + ((int)OBFCMStatus.FirstReg).ToString().PadRight(100), Text(eobd, 152, 110));
            }
        }

        [Fact]
        public void TheCommunicationLogListsTheStationTrafficAndSharesIt()
        {
            using (var station = new StationHarness())
            {
                var log = station.Resolve<LogViewModel>();
                // OnAppearing is given a push as the last action, as when the page is opened.
                log.LastAction = NavigatorAction.push;
                log.OnAppearing();
                Assert.True(station.RunUntil(() => log.LogEntries.Count > 0));
                // An inbound Setup_Data entry must be among the logged traffic.
                Assert.Contains(log.LogEntries.Cast<CommLogEntry>(), e => e.Command == (int)CommReceive.Setup_Data && e.Direction == CommunicationDirection.In);

                // Sharing asks which log to share; answering "of today" should bring the log file
                // name into the printed output.
                log.ShareLogCommand.Execute(null);
                station.App.RunUntilIdle(200);
                station.App.Execute("answer of today");
                Assert.True(station.RunUntil(() => station.App.Output.ToString().Contains("TelroZa.log")));
            }
        }
    }
}
