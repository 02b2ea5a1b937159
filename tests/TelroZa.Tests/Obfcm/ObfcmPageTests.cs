using System;
using System.IO;
using TelroZa.Core.Settings;
using TelroZa.Devices.Synsdata;
using Xunit;

namespace TelroZa.Tests.Obfcm
{
    /// <summary>
    /// Saving and sharing on the OBFCM page, before anything is read.
    /// </summary>
    public class ObfcmPageTests
    {
        /// <summary>
        /// Without a serial, VIN, fuel and distance the data is refused for the production upload,
        /// and nothing is sent.
        /// </summary>
        [Fact]
        public void SaveOfIncompleteDataIsRefused()
        {
            using (var h = new ObfcmHarness("--serial", "4350-00000"))
            using (var server = new SynsdataServer(new[] { "--token", "<production-auth-token>" }))
            {
                h.App.AppControl.Settings.SynsdataEndpoint = $"http://localhost:{server.Start()}/api/obfcm.php";
                h.App.Execute("tap Gem");

                Assert.Contains("-- alert: OBFCM DATA LEVER IKKE OP TIL MINIMUMSKRAVET --", h.App.Screen);
                Assert.Empty(server.Received);
            }
        }

        /// <summary>
        /// Sharing incomplete data asks first; on yes the JSON file named after the station and the
        /// VIN is written and the mail intent carries the addresses, the subject and the file.
        /// </summary>
        [Fact]
        public void ShareWritesTheJsonFileAndStartsTheMailIntent()
        {
            using (var h = new ObfcmHarness("--serial", "4350-00000"))
            {
                TSettings settings = h.App.AppControl.Settings;
                settings.StationVAT = "DK12345678";
                settings.ObfcmEMailTo = "obfcm@synsdata.example";
                settings.ObfcmEMailCC = "kontor@station.example";
                h.App.Execute("type VIN WVWZZZ1KZAW123456");
                h.App.Execute("tap Del");
                h.App.Execute("answer Ja");

                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DK12345678-WVWZZZ1KZAW123456.JSON");
                Assert.Contains("\"VIN\": \"WVWZZZ1KZAW123456\"", File.ReadAllText(file));
                Assert.Contains("[start activity] android.intent.action.SEND type=message/rfc822", h.App.Output.ToString());
                Assert.Contains("android.intent.extra.EMAIL=obfcm@synsdata.example android.intent.extra.CC=kontor@station.example "
                    + "android.intent.extra.SUBJECT=DK12345678-WVWZZZ1KZAW123456-N/A-Yes", h.App.Output.ToString());
                Assert.Contains("android.intent.extra.STREAM=content://com.telroza.droid.fileprovider" + file, h.App.Output.ToString());
            }
        }
    }
}
