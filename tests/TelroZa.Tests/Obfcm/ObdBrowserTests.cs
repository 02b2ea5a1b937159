using System.Linq;
using TelroZa.Core;
using TelroZa.Core.Communication.OBD;
using TelroZa.Core.ViewModels.OBD;
using Xunit;

namespace TelroZa.Tests.Obfcm
{
    /// <summary>
    /// The OBD protocol browser, opened from the OBFCM page as its menu item does, and the decode
    /// rules of the replies it loads.
    /// </summary>
    public class ObdBrowserTests
    {
        /// <summary>Opens the browser and waits for the link it takes over to be open again.</summary>
        private static OBDBrowseViewModel OpenBrowser(ObfcmHarness h)
        {
            int links = h.Adapter.Links;
            LocatorService.Navigation.Navigate<OBDBrowseViewModel>();
            Assert.True(h.RunUntil(5, () => h.Adapter.Links > links));
            return h.PageModel<OBDBrowseViewModel>();
        }

        /// <summary>
        /// "Get device info" and a Z service command go to the adapter over the link the OBFCM
        /// page handed over, and their replies are shown decoded.
        /// </summary>
        [Fact]
        public void ExecutedCommandsShowTheirDecodedReplies()
        {
            using (var h = new ObfcmHarness("--serial", "4350-00000", "--mil", "on", "--dtc", "P0133,U0159"))
            {
                OpenBrowser(h);
                h.App.Execute("tap Get device info");
                h.App.Execute("tap Execute");
                Assert.True(h.RunUntilShown(5, "- Serial Number | 4350-00000"));

                h.App.Execute("tap Request current data");
                h.App.Execute("tap Execute");
                Assert.True(h.RunUntilShown(5, "- CEL/MIL | ON | - DTC_CNT | 2 |"));
                Assert.Equal(new[] { "46-44-8A", "5A-01-01-5C" }, h.Adapter.Received);
            }
        }

        /// <summary>
        /// A copied reply, pasted back after Clear, is decoded again by Load.
        /// </summary>
        [Fact]
        public void LoadOfACopiedAndPastedReplyDecodesItAgain()
        {
            using (var h = new ObfcmHarness("--serial", "4350-00000"))
            {
                OpenBrowser(h);
                h.App.Execute("tap Get device info");
                h.App.Execute("tap Execute");
                Assert.True(h.RunUntilShown(5, "- Serial Number | 4350-00000"));
                h.App.Execute("tap Copy");
                h.App.Execute("tap Clear");
                Assert.DoesNotContain("Serial Number", h.App.Screen);

                h.App.Execute("tap Paste");
                h.App.Execute("tap Load");

                Assert.Contains("- Serial Number | 4350-00000", h.App.Screen);
            }
        }

        /// <summary>
        /// An empty, non-hex or cut-off reply loads nothing, and the app goes on.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("ZZ-ZZ-ZZ")]
        [InlineData("5A-43")]
        [InlineData("46-44-43-41")]
        public void LoadOfAnEmptyOrMalformedReplyAddsNothing(string reply)
        {
            using (var h = new ObfcmHarness("--serial", "4350-00000"))
            {
                OBDBrowseViewModel browser = OpenBrowser(h);
                h.App.Execute("type n/a " + reply);
                h.App.Execute("tap Load");

                Assert.Empty(browser.Responses);
                Assert.StartsWith("== OBDBrowsePage ==", h.App.Screen);
            }
        }

        /// <summary>
        /// The two top bits of a fault code's first byte give its letter, the rest its four digits.
        /// </summary>
        [Theory]
        [InlineData("01-33", "P0133")]
        [InlineData("40-35", "C0035")]
        [InlineData("92-34", "B1234")]
        [InlineData("C1-59", "U0159")]
        public void FaultCodeLetterComesFromTheTwoTopBits(string code, string expected)
        {
            // One record: lead byte, three codes (the unused ones 00 00), then the sum byte, which
            // the decoder does not check.
            Assert.Equal(expected, Load("5A-43-01-00-" + code + "-00-00-00-00-00").Items[0].Val);
        }

        /// <summary>
        /// OBFCM distances are tenths and fuel hundredths of the record's big-endian value.
        /// </summary>
        [Fact]
        public void ObfcmTotalsAreScaledFromTenthsAndHundredths()
        {
            // PID 17: records 1 and 3 carry 123450 (0x0001E23A) and 82495 (0x0001423F).
            var items = Load("5A-49-04-00-17-01-00-00-00-00-00-17-02-00-01-E2-3A-00-17-03-00-00-00-00-00-17-04-00-01-42-3F-00").Items;

            Assert.Equal("12345", items.Single(i => i.Name == "Total Distance Travelled").Val);
            Assert.Equal($"{824.95}", items.Single(i => i.Name == "Total Fuel Consumed").Val);
        }

        /// <summary>
        /// A NACK's first byte carries its reasons, its second the emulation state (bits 7-3) and
        /// the active protocol (bits 2-0).
        /// </summary>
        [Theory]
        [InlineData("41-10-05-56", "No OBD answer from last request", "0", "CAN ISO 15765")]
        [InlineData("41-04-FB-40", "Initialization failed. ECU not OBD.", "31", "ISO 9141")]
        public void NackCarriesItsReasonEmulationAndActiveProtocol(string reply, string reason, string emulation, string protocol)
        {
            var items = Load(reply).Items;

            Assert.Equal(new[] { reason }, items.Where(i => i.ValRaw == 1).Select(i => i.Name));
            Assert.Equal(emulation, items.Single(i => i.Name == "Entered CAP851x emulation").Val);
            Assert.Equal(protocol, items.Single(i => i.Name == "OBD communication activated").Val);
        }

        /// <summary>The reply loaded in the browser as the container builds it.</summary>
        private static OBDResponse Load(string reply)
        {
            using (var app = new AppHarness())
            {
                var browser = app.Resolve<OBDBrowseViewModel>();
                browser.DataAsHex = reply;
                browser.LoadResponseCommand.Execute(null);
                return browser.Responses.Single();
            }
        }
    }
}
