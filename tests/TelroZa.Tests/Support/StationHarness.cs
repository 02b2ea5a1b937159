using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.ViewModels;
using TelroZa.Core.VisualInspection;
using TelroZa.Core.Settings;
using TelroZa.Devices.Station;
using TelroZa.Droid.Communication;

namespace TelroZa.Tests
{
    /// <summary>
    /// The app started as the Android host starts it (AppHarness), then taken out of stand-alone
    /// mode into full station control and connected to the station stand-in (stubs/Devices
    /// station, with the example data file shipped beside it): the settings point the station
    /// link at the stand-in (LaneIP, LanePort, LaneLocalPort) and CoreControl.ConnectToPC connects.
    /// The constructor returns once the station's set-up is downloaded. Dispose disconnects, stops
    /// the stand-in and the app, and puts the static state the jobs set back.
    /// </summary>
    public sealed class StationHarness : IDisposable
    {
        public const string FirstVehicle = "{2A000000-0000-0000-0000-000000000001}";
        public const string SecondVehicle = "{2A000000-0000-0000-0000-000000000002}";

        private readonly string savedUserGuid = MyVar.UserGuid;

        /// <param name="tyres">The "tyres" part of the station's data, for the tread scanners behind it.</param>
        /// <param name="btDevices">The paired Bluetooth devices (AppHarness), or null for none.</param>
        public StationHarness(string tyres = null, string btDevices = null)
        {
            int appPort = FreeUdpPort();
            Station = new StationPC(new[] { "--data", DataFile, "--app-port", appPort.ToString() });
            if (tyres != null)
            {
                Station.Tyres = new TyreScanner(System.Text.Json.JsonDocument.Parse(tyres).RootElement);
            }
            int stationPort = Station.Start();
            App = new AppHarness(btDevices);
            try
            {
                Connect(stationPort, appPort);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private void Connect(int stationPort, int appPort)
        {
            AppControl.StandAloneMode = false;
            AppControl.CompleteAppControl = true;
            TSettings settings = AppControl.Settings;
            settings.LaneIP = IPAddress.Loopback.ToString();
            settings.SaveSetting(new TSetting(ConnUDPDroid.StationPortKey, stationPort.ToString()));
            settings.SaveSetting(new TSetting(ConnUDPDroid.LocalPortKey, appPort.ToString()));
            settings.Save();
            var connect = AppControl.ConnectToPC();
            if (!RunUntil(() => connect.IsCompleted) || !RunUntil(() => AppControl.ProductList?.Any() == true && AppControl.UserList?.Any() == true))
            {
                throw new TimeoutException("the station link did not come up or its set-up was not downloaded");
            }
        }

        /// <summary>The example data file of the station stand-in.</summary>
        public static string DataFile
        {
            get
            {
                string folder = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "TelroZa.sln")))
                {
                    folder = Path.GetDirectoryName(folder);
                }
                return Path.Combine(folder, "stubs", "Devices", "Station", "station-data.json");
            }
        }

        public AppHarness App { get; }

        public StationPC Station { get; }

        public CoreControl AppControl => App.AppControl;

        public T Resolve<T>() => App.Resolve<T>();

        /// <summary>
        /// Runs the app's main loop until the condition holds; false when it did not within the
        /// time.
        /// </summary>
        public bool RunUntil(Func<bool> condition, int milliseconds = 8000) => App.Until(condition, milliseconds);

        /// <summary>Logs the operator in on the login page, as the operator does.</summary>
        public LoginViewModel LogIn(string initials = "AB", string password = "1234")
        {
            LoginViewModel login = Resolve<LoginViewModel>();
            login.SelectedUser = login.UserList.Single(u => u.Initials == initials);
            login.Password = password;
            login.LoginCommand.Execute(null);
            return login;
        }

        /// <summary>
        /// Logged in, asks the main page for the station's queue and selects the vehicle; returns
        /// once the station's test status for it is listed.
        /// </summary>
        public MainPageViewModel SelectVehicle(string guid = FirstVehicle)
        {
            if (!AppControl.UserLoggedIn)
            {
                LogIn();
            }
            MainPageViewModel main = Resolve<MainPageViewModel>();
            main.RefreshCommand.Execute(null);
            if (!RunUntil(() => main.Vehicles.Any(v => v.GUID == guid)))
            {
                throw new TimeoutException("the station's queue did not come");
            }
            main.SelectedVehicle = main.Vehicles.Single(v => v.GUID == guid);
            if (!RunUntil(() => main.VehicleTests.Any()))
            {
                throw new TimeoutException("the station's test status did not come");
            }
            return main;
        }

        /// <summary>Selects the vehicle and one of its tests on the main page.</summary>
        public MainPageViewModel SelectTest(TestType test, string guid = FirstVehicle)
        {
            MainPageViewModel main = SelectVehicle(guid);
            main.SelectedTest = main.VehicleTests.Single(t => t.Slot.ID == test);
            return main;
        }

        /// <summary>Waits until the app has sent the station a message of this type.</summary>
        public StationFrame Sent(byte type)
        {
            RunUntil(() => Station.Messages(type).Any(), 5000);
            return Station.Messages(type).LastOrDefault();
        }

        /// <summary>A UDP port on 127.0.0.1 that is free now.</summary>
        internal static int FreeUdpPort()
        {
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        public void Dispose()
        {
            AppControl?.CommHost?.Disconnect();
            Station.Dispose();
            App.Dispose();
            MyVar.UserGuid = savedUserGuid;
            MyVar.ItemList.Clear();
            TVisualInspection.Clear();
        }
    }
}
