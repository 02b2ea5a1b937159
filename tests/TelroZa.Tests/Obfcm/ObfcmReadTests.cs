using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TelroZa.Core.ViewModels.OBD;
using TelroZa.Devices.Synsdata;
using Xunit;

namespace TelroZa.Tests.Obfcm
{
    /// <summary>
    /// The read-out on the OBFCM page against the OBD adapter stand-in. Each read runs on the
    /// page's 4 s timer, whose ticks the harness makes due as soon as the app is quiet.
    /// </summary>
    public class ObfcmReadTests
    {
        private const string Vin = "WVWZZZ1KZAW123456";

        /// <summary>
        /// Without consent the read shows the MIL, one numbered row per fault code and the VIN put
        /// together without the NUL padding of its first record, and ends with its dialog; "new
        /// vehicle" then empties what was read.
        /// </summary>
        [Fact]
        public void ReadWithoutConsentShowsMilFaultCodesAndVinAndNewVehicleEmptiesThem()
        {
            using (var h = new ObfcmHarness("--serial", "4350-00000", "--vin", Vin, "--mil", "on", "--dtc", "P0133,U0159"))
            {
                h.App.Execute("tap Læs");

                Assert.True(h.RunUntilShown(20, "-- alert: OBD DATA --\nUdlæsningssekvens afsluttet"));
                string screen = h.App.Screen;
                Assert.Contains("- Stelnummer (VIN) | " + Vin + "\n", screen);
                Assert.Contains("- Fejlindikator (MIL) | ON\n", screen);
                // Each code's row is added when its own lookup in the code database ends, so the
                // rows may come in either order; each keeps its place in the reply as its number.
                Assert.Contains("- 1 | P0133\n", screen);
                Assert.Contains("- 2 | U0159\n", screen);
                Assert.DoesNotContain(h.Adapter.Received, r => r.StartsWith("5A-09-17"));

                // A second read shows each fault code once.
                h.App.Execute("answer OK");
                h.App.Execute("tap Læs");
                Assert.True(h.RunUntilShown(20, "-- alert: OBD DATA --\nUdlæsningssekvens afsluttet"));
                Assert.Single(Regex.Matches(h.App.Screen, "- \\d \\| P0133\n"));

                h.App.Execute("answer OK");
                h.App.Execute("tap Nyt køretøj");

                Assert.EndsWith("- Serienummer | 0000-00000\n- Protokol\n- Stelnummer (VIN)\n- Fejlindikator (MIL)", h.App.Screen);
            }
        }

        /// <summary>
        /// With consent the OBFCM totals appear with their units (distances from tenths, fuel from
        /// hundredths), and saving uploads them to the Synsdata server, whose "OK" is confirmed.
        /// </summary>
        [Fact]
        public void ReadWithConsentShowsTheTotalsWithUnitsAndSaveUploadsThem()
        {
            using (var h = new ObfcmHarness("--serial", "4350-00000", "--vin", Vin, "--distance", "12345.6",
                "--fuel", "824.95", "--distance-engine-off", "6486", "--distance-engine-on", "1547",
                "--distance-charge-increasing", "152.9", "--fuel-charge-depleting", "115",
                "--fuel-charge-increasing", "13.8", "--grid-energy", "123.4"))
            using (var server = new SynsdataServer(new[] { "--token", "<production-auth-token>" }))
            {
                h.App.AppControl.Settings.SynsdataEndpoint = $"http://localhost:{server.Start()}/api/obfcm.php";
                h.App.Execute("toggle OBFCM-udlæsning påkrævet");
                h.App.Execute("toggle Ejeren giver tilladelse til udlæsning");
                h.App.Execute("tap Læs");

                Assert.True(h.RunUntilShown(30, "-- alert: OBFCM DATA --\nUdlæsningssekvens afsluttet"));
                string screen = h.App.Screen;
                Assert.Contains($"- Samlet brændstofforbrug | {824.95} | L\n", screen);
                Assert.Contains("- Samlet kørt distance | 12345 | km\n", screen);
                Assert.Contains($"- Energi fra elnettet | {123.4} | kWh\n", screen);

                h.App.Execute("answer OK");
                h.App.Execute("tap Gem");

                Assert.True(h.RunUntilShown(5, "-- alert: SYNSDATA KOMMUNIKATION --\nSynsdata har modtaget det fremsendte OBFCM-data"));
                string body = server.Received.Single().Body;
                Assert.Contains($"\"totalFuelConsumed\":824.95,\"totalDistanceTravelled\":12345.0,", body);
                Assert.Contains($"\"deviceSerialNumber\":\"4350-00000\",\"VehicleIdentificationNumber\":\"{Vin}\"", body);

                // Shared on a device set to Danish, whose decimal comma the totals are shown with,
                // the file holds their whole parts.
                h.App.Execute("answer OK");
                h.App.AppControl.Settings.StationVAT = "DK12345678";
                var culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("da-DK");
                try
                {
                    h.App.Execute("tap Del");
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"DK12345678-{Vin}.JSON");
                Assert.Contains("\"FuelToDate\": 824,\n", File.ReadAllText(file).Replace("\r", ""));
            }
        }

        /// <summary>
        /// A vehicle that does not speak CAN is found by the protocol scan, whose status bit 3
        /// gives protocol 3, and is read on it.
        /// </summary>
        [Fact]
        public void ReadOfAVehicleOnAnotherProtocolScansForItAndReadsOnIt()
        {
            using (var h = new ObfcmHarness("--serial", "4350-00000", "--protocols", "ISO9141", "--vin", Vin, "--mil", "off"))
            {
                h.App.Execute("tap Læs");

                Assert.True(h.RunUntilShown(40, "-- alert: OBD DATA --\nUdlæsningssekvens afsluttet"));
                Assert.Contains(h.Adapter.Received, r => r.StartsWith("46-49-03"));
                Assert.Contains("- Stelnummer (VIN) | " + Vin + "\n", h.App.Screen);
            }
        }

        /// <summary>
        /// An adapter whose serial carries a licence lock that no kept key pair opens is refused:
        /// the "not licensed" dialog, and no vehicle data is asked for or shown.
        /// </summary>
        [Fact]
        public void ReadFromAnAdapterWithALockedSerialIsRefused()
        {
            using (var h = new ObfcmHarness("--serial", "4350-01234", "--vin", Vin, "--mil", "on", "--dtc", "P0133"))
            {
                h.App.Execute("tap Læs");

                Assert.True(h.RunUntilShown(10, "-- alert: APPEN ER IKKE KORREKT LICENSERET --"));
                h.App.Execute("answer OK");
                var page = h.PageModel<OBFCMViewModel>();
                Assert.True(h.RunUntil(20, () => !page.ActivityRunning));
                Assert.EndsWith("- Stelnummer (VIN)\n- Fejlindikator (MIL)", h.App.Screen);
                Assert.DoesNotContain(h.Adapter.Received, r => r.StartsWith("5A-"));
            }
        }
    }
}
