using System;
using System.Linq;
using Autofac;
using TelroZa.Core;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.ViewModels;
using TelroZa.Devices;
using Xunit;

namespace TelroZa.Tests.Braketest
{
    /// <summary>
    /// The brake test jobs through the view models the container builds, against the brake tester
    /// stand-ins on the Bluetooth stand-in's link and the station stand-in.
    /// </summary>
    public class BrakeTestJobTests
    {
        /// <summary>
        /// Shared tester arguments given as pairs: braking force 250 left and 230 right, wheel
        /// weights 520 and 500, pedal 40 and three run frames. The expected numbers in the tests
        /// below are worked from these pairs.
        /// </summary>
        private static readonly string[] TestValues =
        {
            "--bf-left", "250", "--bf-right", "230", "--weight-left", "520", "--weight-right", "500", "--pedal", "40", "--run-frames", "3"
        };

        /// <summary>
        /// Sliding-window search for part inside data. If part is longer than data, the loop never
        /// runs and the result is false. An empty part matches at index 0.
        /// </summary>
        private static bool Contains(byte[] data, params byte[] part)
        {
            // The bound i + part.Length <= data.Length stops the last window from running past the
            // end. For 10 bytes and a 5-byte part, the windows start at 0 through 5.
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                    return true;
            }
            return false;
        }

        [Fact]
        public void X010BrakeTestShowsTheTestersValuesAndSendsItsKeyDataToTheStation()
        {
            using (var session = new BraketestSession(new X010Tester(TestValues), "BM X010-01", TestType.Brake))
            {
                var vm = session.StartBrakeTest<X010BrakeTestViewModel>(BrakeSystemIdentifier.X010);

                // Until returns whether the condition came true while it polled. Waiting on BfL
                // first ensures that a tester frame has arrived before the other values are
                // compared.
                Assert.True(session.Until(() => vm.X010RTBase.BfL == 250));
                Assert.Equal(230, vm.X010RTBase.BfR);
                // Weight is 520 + 500 = 1020.
                Assert.Equal(1020, vm.X010RTBase.Weight);
                // 8 matches (250 − 230) / 250 = 8 %.
                Assert.Equal(8, vm.X010RTBase.BfDiff);
                // Compared to three decimals. This agrees with (250 + 230) / 1020 × 10 ≈ 4.706.
                Assert.Equal(4.706, vm.X010RTBase.Deceleration, 3);
                Assert.True(vm.X010RTBase.LeftWheelInRollers && vm.X010RTBase.RightWheelInRollers);

                // In this test, pressing CMD_LR is what leads to TestCompleted.
                vm.KeyPadPressedCommand.Execute(X010_IR.CMD_LR);

                Assert.True(session.Until(() => vm.TestCompleted));
                // X010 brake data: the axle's and the total key data frames as the tester sent them.
                byte[] upload = session.Station.WaitFor(132)?.Data;
                Assert.NotNull(upload);
                // The two expected byte runs differ only in their last byte, so both key data
                // frames must be present in the one upload.
                Assert.True(Contains(upload, 0x0A, 0x0A, 0, 90, 0x14));
                Assert.True(Contains(upload, 0x0A, 0x0A, 0, 90, 0x1E));
            }
        }

        [Fact]
        public void X010KeypadDigitsAndASavedQuickButtonReachTheTester()
        {
            // The tester is kept in a variable so its link state and received IR commands can be
            // inspected.
            var tester = new X010Tester(TestValues);
            using (var session = new BraketestSession(tester, "BM X010-01", TestType.Brake))
            {
                // The quick-button page keeps its buttons when it is left.
                var buttons = session.App.Resolve<X010ButtonSettingsViewModel>();
                // The button is added before the brake page is created; OnDisappearing is what
                // keeps it. The new page then finds it in QuickCommands.
                buttons.AddButtonToGuide((int)X010_IR.CMD_PRINTGR);
                buttons.OnDisappearing();
                var vm = session.StartBrakeTest<X010BrakeTestViewModel>(BrakeSystemIdentifier.X010);
                Assert.Equal(new[] { X010_IR.CMD_PRINTGR }, vm.X010RTBase.QuickCommands);
                // Waiting for an open link and a first Tick means the key presses below go to a
                // running tester.
                Assert.True(session.Until(() => tester.LinkOpen && vm.X010RTBase.Tick > 0));

                vm.KeyPadPressedCommand.Execute(X010_IR.CMD_1);
                vm.KeyPadPressedCommand.Execute(X010_IR.CMD_2);
                vm.KeyPadPressedCommand.Execute(vm.X010RTBase.QuickCommands[0]);

                // The quick button does not add to KeyPadData; only the two digits build "12".
                Assert.Equal("12", vm.KeyPadData);
                Assert.True(session.Until(() => tester.IrCommands.Count >= 3));
                // Each command reaches the tester paired with a number: 1 and then 12 as the
                // digits build up, and 0 for the quick button.
                Assert.Equal(new[] { ((int)X010_IR.CMD_1, 1), ((int)X010_IR.CMD_2, 12), ((int)X010_IR.CMD_PRINTGR, 0) }, tester.IrCommands.Take(3));
                // The tester shows the key back, so nothing is sent again.
                Assert.True(session.Until(() => !vm.AwaitingKeyAcknowledge));
            }
        }

        private static int Handlers(Delegate handlers, object target)
        {
            // Counts the entries in a multicast delegate whose Target is the given view model. A
            // null delegate counts as 0, so a fully detached event reads as zero.
            return handlers?.GetInvocationList().Count(d => d.Target == target) ?? 0;
        }

        [Fact]
        public void QuickButtonSetupLeftOrPageStoppedLeavesOneHandlerPerTesterEvent()
        {
            var tester = new X010Tester(TestValues);
            using (var session = new BraketestSession(tester, "BM X010-01", TestType.Brake))
            {
                var vm = session.StartBrakeTest<X010BrakeTestViewModel>(BrakeSystemIdentifier.X010);
                Assert.True(session.Until(() => tester.LinkOpen && vm.X010RTBase.Tick > 0));

                // Setup mode entered and left: the handlers are attached once again, not twice.
                Assert.True(vm.EnterSetupMode());
                // If ExitSetupMode attached the handlers without first removing them, these counts
                // would read 2.
                vm.ExitSetupMode(false);
                Assert.Equal(1, Handlers(vm.X010RTBase.OnKeyAcknowledged, vm));
                Assert.Equal(1, Handlers(vm.X010RTBase.OnBraketestActiveChange, vm));
                Assert.Equal(1, Handlers(vm.X010RTBase.OnSideslipChanged, vm));

                // The page stopped while in setup mode: no handler stays attached.
                Assert.True(vm.EnterSetupMode());
                // Stop must both leave setup mode and detach the page's handlers, even though
                // setup mode had its own attach and detach.
                vm.Stop();
                Assert.False(vm.InSetupMode);
                Assert.Equal(0, Handlers(vm.X010RTBase.OnKeyAcknowledged, vm));
                Assert.Equal(0, Handlers(vm.X010RTBase.OnBraketestActiveChange, vm));
            }
        }

        [Fact]
        public void X200TesterConfigIsReadIntoTheTableAndAnEditedValueIsSentBack()
        {
            // Config entries are address=value. Addresses 190, 200 and 250 land in rows 19, 20 and
            // 25 below, which is the address divided by ten. The EPROM version is 14200.
            var tester = new X200Tester(TestValues.Concat(new[] { "--config", "190=3,200=7,250=1234", "--eprom", "14200" }).ToArray());
            using (var session = new BraketestSession(tester, "BM X200-01", TestType.Brake))
            {
                var brakeVm = session.StartBrakeTest<X200BrakeTestViewModel>(BrakeSystemIdentifier.X200);
                Assert.True(session.Until(() => tester.LinkOpen && brakeVm.X200RTBase.Tick > 0));

                // The config page, as the navigator builds it from ShowConfigCommand's parameter.
                var config = session.App.Resolve<IComponentContext>().Resolve<BrakeTestConfigViewModel>(
                    new TypedParameter(typeof(NavigationParameter), new NavigationParameter(brakeVm.Test.TesterConfig)));
                // OnAppearing is what starts reading the tester's config into ConfigRows.
                config.OnAppearing();

                // The table must hold 27 rows before single rows are checked.
                Assert.True(session.Until(() => config.ConfigRows.Count == 27));
                Assert.Equal(7, config.ConfigRows[20].Adr0);
                Assert.Equal(1234, config.ConfigRows[25].Adr0);
                Assert.Equal(3, config.ConfigRows[19].Adr0);
                Assert.Equal(14200, config.EPromVersion);

                // Only row 20 is edited, from 7 to 9; row 25 serves as an untouched control.
                config.ConfigRows[20].Adr0 = 9;
                config.SendConfigCommand.Execute(null);

                Assert.True(session.Until(() => tester.ConfigsSent.Count == 1));
                // The edited value is expected at offset 2 + 20 + 20 = 42 of the first config
                // frame the tester received.
                Assert.Equal(9, tester.ConfigsSent[0][2 + 20 + 20]);
                // Reading back from the tester must return the sent 9 and keep 1234, which shows
                // the tester stored the whole sent table.
                config.GetConfigCommand.Execute(null);
                Assert.True(session.Until(() => config.ConfigRows[20].Adr0 == 9));
                Assert.Equal(1234, config.ConfigRows[25].Adr0);
            }
        }

        [Fact]
        public void X010PrintOutOfAFinishedTestIsBuiltForThePreview()
        {
            using (var session = new BraketestSession(new X010Tester(TestValues), "BM X010-01", TestType.Brake))
            {
                var vm = session.StartBrakeTest<X010BrakeTestViewModel>(BrakeSystemIdentifier.X010);
                Assert.True(session.Until(() => vm.X010RTBase.Tick > 0));
                vm.KeyPadPressedCommand.Execute(X010_IR.CMD_LR);
                Assert.True(session.Until(() => vm.TestCompleted));
                // The print view model is resolved only after the test has completed. Its rows are
                // then waited for.
                var print = session.App.Resolve<PrintViewModelX010>();
                Assert.True(session.Until(() => print.Rows.Count > 5));

                // The preview page appears.
                vm.PrintPreviewCommand.Execute(null);
                // The view's lifecycle is played by hand: the command is executed, then
                // OnAppearing is called, as the shown page would do.
                print.OnAppearing();

                Assert.True(session.Until(() => print.HtmlText.Contains("Bremsekraft")));
                Assert.Contains("RAPPORT TIL BILINSPEKTION", print.HtmlText);
                // The preview repeats the wheel weights 520/500 and the forces 250/230 from
                // TestValues.
                Assert.Contains("Testv&#230;gt        >  520  500", print.HtmlText);
                Assert.Contains("Bremsekraft     >  250  230", print.HtmlText);
            }
        }

        [Fact]
        public void ClockSyncWithoutATesterConnectedTellsTheOperator()
        {
            // The tester is paired but switched off: nothing answers on its link.
            var tester = new X010Tester(TestValues);
            using (var session = new BraketestSession(tester, "BM X010-01", TestType.Brake))
            {
                // The tester is disposed before the page starts, so the session's pairing stays in
                // place but nothing answers on the link.
                tester.Dispose();
                var vm = session.StartBrakeTest<X010BrakeTestViewModel>(BrakeSystemIdentifier.X010);

                vm.SetBraketesterTimeCommand.Execute(null);

                Assert.True(session.Until(() => session.App.Output.ToString().Contains("No connection to tester")));
                // The alert is written to Output as a title line followed by a newline and the
                // message, and the whole text is checked.
                Assert.Contains("-- alert: X010 BRAKE TESTER TIME SYNCHRONIZATION --\nNo connection to tester", session.App.Output.ToString());
            }
        }
    }
}
