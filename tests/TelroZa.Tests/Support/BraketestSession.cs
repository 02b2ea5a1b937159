using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Settings;
using TelroZa.Devices;
using TelroZa.Devices.Station;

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

        /// <param name="tester">The tester stand-in, not started yet; null for none paired.</param>
        /// <param name="deviceName">Its Bluetooth name, e.g. "BM X010-01".</param>
        /// <param name="stationData">The station's data file (JSON), as the station stand-in reads it.</param>
        public BraketestSession(SerialTesterStandIn tester, string deviceName, TestType testType, string stationData = "{}")
        {
            Tester = tester;
            string devices = tester == null ? null : $"{deviceName}=127.0.0.1:{tester.Start()}";
            File.WriteAllText(stationFile, stationData);
            // The app takes the station's datagrams on its own port (LaneLocalPort).
            int appPort = FreeUdpPort();
            Station = new StationPC(new[] { "--data", stationFile, "--app-port", appPort.ToString(), "--photo-port", "0" });
            int stationPort = Station.Start();
            App = new AppHarness(devices);

            TSettings settings = App.AppControl.Settings;
            settings.LaneIP = "127.0.0.1";
            settings.SaveSetting(new TSetting("LanePort", stationPort.ToString()));
            settings.SaveSetting(new TSetting("LaneLocalPort", appPort.ToString()));
            App.AppControl.ConnectToPC().Wait();
            App.AppControl.CurrentTestSlot = new TestSlot(testType)
            {
                Tester = KnownBluetoothTesters.Instance.GetBluetoothTester(deviceName)
            };
        }

        public AppHarness App { get; }

        public StationPC Station { get; }

        public SerialTesterStandIn Tester { get; }

        /// <summary>
        /// Runs the app's main loop until the condition holds or the time is up.
        /// </summary>
        public bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                App.RunUntilIdle(50);
            }
            return true;
        }

        private static int FreeUdpPort()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            }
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
                Tester?.Dispose();
                File.Delete(stationFile);
            }
        }
    }
}
