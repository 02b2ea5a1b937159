using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels;
using TelroZa.Devices;
using TelroZa.Devices.Station;
using TelroZa.Droid.Communication;
using Xunit;

namespace TelroZa.Tests
{
    /// <summary>
    /// The app started with one tester stand-in (brake tester or speedometer) paired over the
    /// Bluetooth stand-in under its Bluetooth name, the station stand-in on its UDP link, and the
    /// test slot set to that tester, as the test selection leaves it.
    /// </summary>
    public sealed class BraketestSession : IDisposable
    {
        private readonly string stationFile = Path.GetTempFileName();

        /// <param name="tester">The tester stand-in, not started yet.</param>
        /// <param name="deviceName">Its Bluetooth name, e.g. "BM X010-01".</param>
        /// <param name="stationData">The station's data file (JSON), as the station stand-in reads it.</param>
        public BraketestSession(SerialTesterStandIn tester, string deviceName, TestType testType, string stationData = "{}")
        {
            Tester = tester;
            string devices = $"{deviceName}=127.0.0.1:{tester.Start()}";
            File.WriteAllText(stationFile, stationData);
            // The app takes the station's datagrams on its own port (LaneLocalPort).
            int appPort = StationHarness.FreeUdpPort();
            Station = new StationPC(new[] { "--data", stationFile, "--app-port", appPort.ToString(), "--photo-port", "0" });
            int stationPort = Station.Start();
            App = new AppHarness(devices);

            TSettings settings = App.AppControl.Settings;
            settings.LaneIP = "127.0.0.1";
            settings.SaveSetting(new TSetting(ConnUDPDroid.StationPortKey, stationPort.ToString()));
            settings.SaveSetting(new TSetting(ConnUDPDroid.LocalPortKey, appPort.ToString()));
            // Once the station link connects, the app's test slots take the paired testers.
            App.AppControl.ConnectToPC().Wait();
            App.AppControl.CurrentTestSlot = App.AppControl.AvailableTests.Single(slot => slot.ID == testType);
        }

        public AppHarness App { get; }

        public StationPC Station { get; }

        public SerialTesterStandIn Tester { get; }

        /// <summary>
        /// Runs the app's main loop until the condition holds or the time is up.
        /// </summary>
        public bool Until(Func<bool> condition, int milliseconds = 5000) => App.Until(condition, milliseconds);

        /// <summary>
        /// How the app starts a brake test: the helper picks the brake system and the link from the
        /// settings and the chosen tester, CoreControl prepares the test on that link for the test
        /// slot, and the page's view model comes from the container.
        /// </summary>
        public T StartBrakeTest<T>(BrakeSystemIdentifier system) where T : BrakeTestViewModel
        {
            CoreControl app = App.AppControl;
            app.Settings.UseX010Bluetooth = system == BrakeSystemIdentifier.X010;
            app.Settings.UseX200Bluetooth = system == BrakeSystemIdentifier.X200;
            var helper = App.Resolve<BrakeTestHelper>();
            helper.Initialize();
            Assert.Equal(system, helper.BrakeSystem);
            app.CurrentTestSlot.Test = system == BrakeSystemIdentifier.X200
                ? app.PrepareX200Test(helper.Communication)
                : app.PrepareX010Test(helper.Communication);
            return App.Resolve<T>();
        }

        public void Dispose()
        {
            // The tests started here stop as their pages do when they close, so that no link
            // retries and no blink timer runs on into the next test. Off the main thread: their
            // awaits would wait for the main loop.
            // A stop that fails still fails the test, after the app and the stand-ins have ended.
            CoreControl app = App.AppControl;
            try
            {
                foreach (TestBase test in new TestBase[] { app.X010, app.X200, app.CurrentTestSlot?.Test }.Where(t => t != null).Distinct())
                {
                    Task.Run(() => test.Stop()).Wait(2000);
                }
            }
            finally
            {
                // Disconnect(false) also stops the host's connection check, which would go on polling.
                App.AppControl.CommHost?.Disconnect(false);
                App.Dispose();
                Station.Dispose();
                Tester.Dispose();
                File.Delete(stationFile);
            }
        }
    }
}
