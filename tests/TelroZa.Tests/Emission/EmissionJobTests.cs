using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Devices;
using TelroZa.Devices.Gas;
using TelroZa.Devices.Smoke;
using TelroZa.Devices.Station;
using Xunit;

namespace TelroZa.Tests.Emission
{
    /// <summary>
    /// The emission jobs as the app runs them: the emission query (the container's view model)
    /// starts the gas or smoke test, whose page reads the CAP 3200 stand-in over the Bluetooth
    /// stand-in, saves the results and sends them to the station stand-in.
    /// </summary>
    public class EmissionJobTests
    {
        private const string Vehicle = "{5F0C3A64-1B7D-4E55-9A20-3C8B7E21D0A1}";
        private const string Analyser = "BMSTCA32-01";
        private const byte GasResult = 144, SmokeResult = 154, TestStatus = 106;

        /// <summary>Test, operator and equipment GUIDs, then start, now and duration (Delphi times).</summary>
        private const int ResultStart = 38 * 3 + 8 * 3;

        [Fact]
        public void GasTest_CopiesTheIdleAndRaisedReadings_SavesThemInTheGasTable_AndSendsThemToTheStation()
        {
            var analyser = new Cap3200GasAnalyser(new[] { "--gap", "60",
                "--reading", "120:0.45:14.2:0.80:15:820:1.012:IDLE",
                "--reading", "60:0.20:14.5:0.50:10:2550:1.008:RAISED IDLE" });
            using (var session = Session(analyser, Customers.EUInspection, Fueltype.BENZIN, turbo: "2", catalyst: "1", new DateTime(2012, 3, 1)))
            {
                AppHarness app = session.App;
                app.Resolve<IEmissionQueryViewModel>().SaveAndExitCommand.Execute(null);
                var gas = (GasViewModel)app.Resolve<IGasViewModel>();

                Assert.True(session.Until(() => gas.HC == 120 && gas.RPM == 820));
                gas.SaveIdleCommand.Execute(null);
                gas.ButtonCommand.Execute("OK");
                Assert.True(session.Until(() => gas.RPM == 2550));
                gas.SaveIncrCommand.Execute(null);
                gas.SaveAndExitCommand.Execute(null);

                StationFrame sent = null;
                Assert.True(session.Until(() => (sent = session.Station.Messages(GasResult).LastOrDefault()) != null));
                Gas saved = null;
                Assert.True(session.Until(() => (saved = Stored(() => app.Resolve<IDataService>().GetGasAsync(Vehicle, 1)).SingleOrDefault()) != null));
                Assert.Contains(4, analyser.Keys);

                Assert.Equal(new[] { "120", "820", "60", "2550" }, new[] { saved.IdleHC, saved.IdleSpeed, saved.IncrHC, saved.IncrSpeed });
                Assert.Equal(new[] { 0.45, 14.2, 0.8, 1.012, 0.2, 14.5, 0.5, 1.008 },
                    new[] { saved.IdleCO, saved.IdleCO2, saved.IdleO2, saved.IdleLambda, saved.IncrCO, saved.IncrCO2, saved.IncrO2, saved.IncrLambda }.Select(double.Parse));

                byte[] data = sent.Data;
                Assert.Equal(Vehicle, Encoding.ASCII.GetString(data, 0, 38));
                // Per step: CO, CO2 (doubles), HC (int), O2 (double), speed, NOX, 0 (ints), lambda.
                Assert.Equal(new object[] { 0.45, 14.2, 120, 0.8, 820, 15, 0, 1.012 }, Step(data, ResultStart));
                Assert.Equal(new object[] { 0.2, 14.5, 60, 0.5, 2550, 10, 0, 1.008 }, Step(data, ResultStart + 48));
            }
        }

        [Fact]
        public void SmokeTest_TakesTheAccelerations_DropsTheOneRemoved_AppliesTheDanishKLimitOfAnOldCar_SavesAndSends()
        {
            var meter = new Cap3200SmokeMeter(new[] { "--gap", "60", "--idle-rpm", "820", "--oil", "85",
                "--acc", "1.21:4400:0.85", "--acc", "1.05:4500:0.80", "--acc", "0.98:4450:0.90" });
            // Denmark, first registered before 1 July 2003, no turbo: k = 2.5.
            using (var session = Session(meter, Customers.DK, Fueltype.DIESEL, turbo: "2", catalyst: "2", new DateTime(2001, 5, 1)))
            {
                AppHarness app = session.App;
                app.Resolve<IEmissionQueryViewModel>().SaveAndExitCommand.Execute(null);
                Assert.True(session.Until(() => app.AppControl.CurrentTestSlot?.Test is SmokeTestHelper));
                app.RunUntilIdle();

                // What the smoke page does when it appears.
                var smoke = (SmokeViewModel)app.Resolve<ISmokeViewModel>();
                smoke.StartTest();
                _ = smoke.StartCommunication();
                Assert.True(session.Until(() => meter.Finished && smoke.TestList.Count == 3, 10000));

                Assert.Equal("2.50 1.75 1 070 0 ---- 0 ----", meter.Limits.Last());
                Assert.Equal(new[] { 0.98, 1.05, 1.21 }, smoke.TestList.Select(row => row.KValue));
                Assert.Equal(new[] { 4450, 4500, 4400 }, smoke.TestList.Select(row => row.RpmMax));
                Assert.Equal(new[] { 0.9, 0.8, 0.85 }, smoke.TestList.Select(row => row.AccTime));
                Assert.All(smoke.TestList, row => Assert.Equal((820, 85.0), (row.RpmMin, row.OilTemperature)));

                smoke.CurrentTest = smoke.TestList[1];
                smoke.RemoveResultCommand.Execute(null);
                Assert.True(session.Until(() => app.Screen.Contains("Are you sure you want to delete this acceleration?")));
                app.Execute("answer Yes");
                Assert.Equal(new[] { 0.98, 1.21 }, smoke.TestList.Select(row => row.KValue));

                smoke.SaveAndExitCommand.Execute(null);
                StationFrame sent = null;
                Assert.True(session.Until(() => (sent = session.Station.Messages(SmokeResult).LastOrDefault()) != null));
                Assert.True(session.Until(() => Stored(() => app.Resolve<IDataService>().GetSmokeAsync(Vehicle)).Count() == 2));

                Assert.Equal(new[] { 0.98, 1.21 }, Stored(() => app.Resolve<IDataService>().GetSmokeAsync(Vehicle)).Select(row => row.KValue).OrderBy(k => k));
                // Version 1 sends the row shown as current: K, then the limit after the maximum rpm.
                byte[] data = sent.Data;
                Assert.Equal(Vehicle, Encoding.ASCII.GetString(data, 0, 38));
                Assert.Equal(smoke.CurrentTest.KValue, BitConverter.ToDouble(data, ResultStart + 8));
                Assert.Equal(2.5, BitConverter.ToDouble(data, ResultStart + 20));
            }
        }

        /// <summary>
        /// The CAP 3200 drops a reading whose check byte does not fit: nothing of it reaches the
        /// page, the analyser is asked again, and the first good reading is shown.
        /// </summary>
        [Fact]
        public void GasReadingsWithAWrongCheckByteAreDropped_AndTheFirstGoodOneIsShown()
        {
            var analyser = new Cap3200GasAnalyser(new[] { "--gap", "60", "--spoil", "2", "--reading", "120:0.45:14.2:0.80:15:820:1.012" });
            using (var session = Session(analyser, Customers.EUInspection, Fueltype.BENZIN, turbo: "2", catalyst: "1", new DateTime(2012, 3, 1)))
            {
                session.App.Resolve<IEmissionQueryViewModel>().SaveAndExitCommand.Execute(null);
                var gas = (GasViewModel)session.App.Resolve<IGasViewModel>();

                Assert.True(session.Until(() => gas.HC == 120));

                Assert.True(analyser.ReadingsSent >= 3);
                Assert.True(analyser.Commands.Count(c => c == "L") >= 3);
            }
        }

        /// <summary>
        /// For a vehicle with two fuels the inspector picks the fuel to test: diesel starts the
        /// smoke test, LPG the gas test, electricity no test. The station hears which test started.
        /// </summary>
        [Theory]
        [InlineData(Fueltype.DIESEL_GAS, 1, TestType.Smoke)]
        [InlineData(Fueltype.DIESEL_GAS, 2, TestType.Gas)]
        [InlineData(Fueltype.DIESEL_EL, 2, TestType.NA)]
        public void EmissionQueryStartsTheTestOfTheFuelChosen(Fueltype fuel, int fuelToTest, TestType started)
        {
            var analyser = new Cap3200GasAnalyser(new[] { "--reading", "120:0.45:14.2:0.80:15:820:1.012" });
            using (var session = Session(analyser, Customers.EUInspection, fuel, turbo: "2", catalyst: "1", new DateTime(2012, 3, 1)))
            {
                AppHarness app = session.App;
                IEmissionQueryViewModel query = app.Resolve<IEmissionQueryViewModel>();
                query.FuelTypeToTestIndex = fuelToTest;
                query.SaveAndExitCommand.Execute(null);

                Assert.True(session.Until(() => app.AppControl.CurrentTestSlot?.ID == started
                    && (app.AppControl.CurrentTestSlot.Test == null) == (started == TestType.NA)));
                session.Until(() => false, 300);
                byte[][] status = session.Station.Messages(TestStatus).Select(frame => frame.Data).ToArray();
                if (started == TestType.NA)
                {
                    Assert.Empty(status);
                    Assert.Null(app.AppControl.CurrentTestSlot.Test);
                    return;
                }
                int slot = 38 + (int)(started == TestType.Gas ? TestID.Gas : TestID.Smoke);
                Assert.Contains(status, data => Encoding.ASCII.GetString(data, 0, 38) == Vehicle && data[slot] == (byte)TestStatusChange.Started);
                Assert.IsType(started == TestType.Gas ? typeof(GasTestHelper) : typeof(SmokeTestHelper), app.AppControl.CurrentTestSlot.Test);
            }
        }

        /// <summary>
        /// The app with the CAP 3200 stand-in paired and the station stand-in on its link
        /// (BraketestSession), which the app lists among its paired testers for the emission query
        /// once the station link connects, the customer set, and the vehicle under test as the
        /// station's queue gives it, selected. Disposing the session stops the emission test as its
        /// page does, which closes the analyser link, and disconnects the station link.
        /// </summary>
        private static BraketestSession Session(SerialTesterStandIn analyser, Customers customer, Fueltype fuel, string turbo, string catalyst, DateTime firstRegistration)
        {
            var session = new BraketestSession(analyser, Analyser, TestType.Gas);
            StartPage.Leave(session.App);
            CoreControl appControl = session.App.AppControl;
            appControl.Settings.Customer = (int)customer;
            var vehicle = new QueueObject();
            vehicle.Predefined[(int)PreID.GUID] = Vehicle;
            vehicle.Predefined[(int)PreID.FuelType] = ((int)fuel).ToString();
            vehicle.Predefined[(int)PreID.HasTurbo] = turbo;
            vehicle.Predefined[(int)PreID.HasKatalysator] = catalyst;
            vehicle.Predefined[(int)PreID.Reg1Date] = firstRegistration.Ticks.ToString();
            appControl.QueueArray[Vehicle] = vehicle;
            appControl.Queue.CurrentQueueObject = vehicle;
            appControl.Queue.UpdateVehicle();
            return session;
        }

        /// <summary>Reads the app's database off the main thread, whose awaits wait for the loop.</summary>
        private static T[] Stored<T>(Func<Task<System.Collections.Generic.IEnumerable<T>>> read)
        {
            return Task.Run(read).Result.ToArray();
        }

        private static object[] Step(byte[] data, int at)
        {
            return new object[]
            {
                BitConverter.ToDouble(data, at), BitConverter.ToDouble(data, at + 8), BitConverter.ToInt32(data, at + 16),
                BitConverter.ToDouble(data, at + 20), BitConverter.ToInt32(data, at + 28), BitConverter.ToInt32(data, at + 32),
                BitConverter.ToInt32(data, at + 36), BitConverter.ToDouble(data, at + 40)
            };
        }
    }
}
