using System;
using System.Linq;
using System.Text;
using TelroZa.Core;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using Xunit;

namespace TelroZa.Tests.Emission
{
    /// <summary>
    /// GasTestHelper and SmokeTestHelper pick the analyser class by the selected tester's code;
    /// each class reads a reply made for it in the framing that its parser reads,
    /// sent over the app's Bluetooth link, into the gas or smoke page. Gas readings: HC 120 ppm,
    /// CO 0.45 %, CO2 14.2 %, 820 rpm, lambda 1.012; smoke: K 1.23.
    /// </summary>
    public class AnalyserReplyTests
    {
        private const double K = 1.23;

        [Theory]
        [InlineData("CA32", "CommCAP3200Gas")]
        [InlineData("OPUS", "CommOpus4050Gas")]
        [InlineData("EG82", "CommEurogas8020")]
        [InlineData("MGA1", "CommSunMGA1500")]
        [InlineData("BEA3", "CommBoschBEA3Gas")]
        [InlineData("BE25", "CommBoschBEAx50Gas")]
        public void GasHelperPicksTheAnalyserOfTheTesterCode_AndItReadsItsReply(string code, string analyser)
        {
            using (var device = new ReplyDevice(code == "OPUS", GasReply(code)))
            using (var app = new AppHarness($"BMST{code}-01=127.0.0.1:{device.Port}"))
            {
                StartPage.Leave(app);
                app.AppControl.CurrentTestSlot = Slot(TestType.Gas, code);
                using (var test = new GasTestHelper(null, null))
                {
                    app.AppControl.CurrentTestSlot.Test = test;
                    var gas = (GasViewModel)app.Resolve<IGasViewModel>();
                    Assert.Equal(analyser, test.Communication.GetType().Name);

                    Connect(app, test);

                    // The BEA 3 prints a report, which goes to the saved idle values; the others
                    // send live readings.
                    if (code == "BEA3")
                    {
                        Assert.True(app.Until(() => gas.Emission.IdleHC == "120"));
                        Assert.Equal(new[] { 0.45, 14.2, 820, 1.012 },
                            new[] { gas.Emission.IdleCO, gas.Emission.IdleCO2, gas.Emission.IdleSpeed, gas.Emission.IdleLambda }.Select(v => Math.Round(double.Parse(v), 3)));
                    }
                    else
                    {
                        Assert.True(app.Until(() => gas.HC == 120));
                        Assert.Equal(new[] { 0.45, 14.2, 820, 1.012 }, new[] { gas.CO, gas.CO2, gas.RPM, gas.Lambd }.Select(v => Math.Round(v, 3)));
                    }
                }
            }
        }

        [Theory]
        [InlineData("CA32", "CommCAP3200Smoke")]
        [InlineData("CA30", "CommCap3030")]
        [InlineData("MDO2", "MDO2Bluetooth")]
        [InlineData("OPUS", "CommOpus4050Smoke")]
        [InlineData("BEA3", "CommBoschBEA3Smoke")]
        [InlineData("BE35", "CommBoschBEAx50Smoke")]
        public void SmokeHelperPicksTheMeterOfTheTesterCode_AndItReadsItsReply(string code, string meter)
        {
            using (var device = new ReplyDevice(code == "OPUS", SmokeReply(code)))
            using (var app = new AppHarness($"BMST{code}-01=127.0.0.1:{device.Port}"))
            {
                using (TestBase test = StartSmoke(app, code, meter, out ISmokeViewModel smoke))
                {
                    Assert.True(UntilK(app, smoke));
                }
            }
        }

        /// <summary>
        /// A BEA 150/250/350 live line may end right after its last value, fewer than ten
        /// characters after that key; the value is read like the others.
        /// </summary>
        [Fact]
        public void BeaLiveLineEndingRightAfterItsLastValue_IsReadWhole()
        {
            byte[] line = Ascii("\"CO\": 0.45 \"CO2\": 14.2 \"HC\": 120 \"O2\": 0.80 \"Lam\": 1.012 \"RPM\": 820\n");
            using (var device = new ReplyDevice(false, line))
            using (var app = new AppHarness($"BMSTBE25-01=127.0.0.1:{device.Port}"))
            {
                StartPage.Leave(app);
                app.AppControl.CurrentTestSlot = Slot(TestType.Gas, "BE25");
                using (var test = new GasTestHelper(null, null))
                {
                    app.AppControl.CurrentTestSlot.Test = test;
                    var gas = (GasViewModel)app.Resolve<IGasViewModel>();
                    Connect(app, test);

                    Assert.True(app.Until(() => gas.RPM == 820));
                    Assert.Equal(new[] { 0.45, 14.2, 120, 1.012 }, new[] { gas.CO, gas.CO2, gas.HC, gas.Lambd }.Select(v => Math.Round(v, 3)));
                }
            }
        }

        /// <summary>
        /// The MDO 2 checks the XOR byte of its report: a report whose byte does not fit is
        /// answered NAK (0x15) and not read, the next good one ACK (0x06) and read.
        /// </summary>
        [Fact]
        public void Mdo2AnswersAReportWithAWrongCheckByteNak_AndReadsOnlyTheGoodOne()
        {
            using (var device = new ReplyDevice(false, Mdo2Report(spoiled: true), Mdo2Report(spoiled: false)))
            using (var app = new AppHarness($"BMSTMDO2-01=127.0.0.1:{device.Port}"))
            {
                using (TestBase test = StartSmoke(app, "MDO2", "MDO2Bluetooth", out ISmokeViewModel smoke))
                {
                    Assert.True(app.Until(() => device.Written.Contains((byte)0x15)));
                    Assert.False(HasK(smoke));
                    Assert.DoesNotContain((byte)0x06, device.Written);

                    Assert.True(UntilK(app, smoke));
                    Assert.Contains((byte)0x06, device.Written);
                    Assert.Equal(41.3, smoke.CurrentTest.Opacity, 3);
                    Assert.Equal(85, smoke.CurrentTest.OilTemperature, 3);
                }
            }
        }

        /// <summary>
        /// The MDO 2's record list ("GB" at 21): records 24 bytes apart from 113, oil temperature
        /// at -16, RPM -8, K -4, opacity 0, ended by "  --"; a blank field has no photocell behind it.
        /// </summary>
        [Fact]
        public void Mdo2ReadsARecordListWhoseSecondRecordHasBlankFields()
        {
            byte[] report = Mdo2Report(false, (21, "GB"), (97, "  85"), (105, "4500"), (133, " 123"), (137, "41.5"), (161, "  --"));
            using (var device = new ReplyDevice(false, report))
            using (var app = new AppHarness($"BMSTMDO2-01=127.0.0.1:{device.Port}"))
            {
                using (TestBase test = StartSmoke(app, "MDO2", "MDO2Bluetooth", out ISmokeViewModel smoke))
                {
                    Assert.True(UntilK(app, smoke));
                    Assert.Equal(41.4, smoke.CurrentTest.Opacity, 3);
                }
            }
        }

        /// <summary>
        /// The tester selected as the emission query leaves it, the smoke helper made as it makes
        /// it, the page started as it shows (a row to fill) and the link opened.
        /// </summary>
        private static TestBase StartSmoke(AppHarness app, string code, string meter, out ISmokeViewModel smoke)
        {
            StartPage.Leave(app);
            app.AppControl.CurrentTestSlot = Slot(TestType.Smoke, code);
            var test = new SmokeTestHelper(app.AppControl.CurrentTestSlot.Tester, null);
            app.AppControl.CurrentTestSlot.Test = test;
            Assert.Equal(meter, test.Communication.GetType().Name);
            smoke = app.Resolve<ISmokeViewModel>();
            smoke.StartTest();
            Connect(app, test);
            return test;
        }

        /// <summary>
        /// Runs the app until the k value is shown, then until it is quiet, so the meter ends its
        /// handling of that reply (the next row) before the test ends the app.
        /// </summary>
        private static bool UntilK(AppHarness app, ISmokeViewModel smoke)
        {
            bool shown = app.Until(() => HasK(smoke));
            app.RunUntilIdle();
            return shown;
        }

        private static bool HasK(ISmokeViewModel smoke)
        {
            return smoke.TestList.Append(smoke.CurrentTest).Any(row => Math.Abs(row.KValue - K) < 0.001);
        }

        private static TestSlot Slot(TestType type, string code)
        {
            return new TestSlot(type) { Tester = KnownBluetoothTesters.Instance.First(t => t.Code == code) };
        }

        /// <summary>Opens the link from the main thread, as the test pages do.</summary>
        private static void Connect(AppHarness app, TestBase test)
        {
            var connect = test.Communication.Connect();
            Assert.True(app.Until(() => connect.IsCompleted) && connect.Result);
        }

        private static byte[] GasReply(string code)
        {
            switch (code)
            {
                case "CA32":
                    // L: HC, CO, CO2, O2, NOX, RPM, (5), lambda, (5), five error bytes (pump on).
                    return Cap3200Frame('L', Ascii("  120 0.45 14.2 0.80    0  820     1.012     \0\0\0\0\0"));
                case "OPUS":
                    // Continuous gas data 0x24: mask (CO, CO2, HC, O2, RPM, lambda) at 8, then
                    // the values high byte first: CO/100 at 9, CO2/10 at 11, HC 13, O2/100 15,
                    // RPM 19, lambda/1000 23.
                    return OpusFrame(0x24, 25, 0xAF, (9, 45), (11, 142), (13, 120), (15, 80), (19, 820), (23, 1012));
                case "EG82":
                    return EurogasFrame(49);
                case "MGA1":
                    return EurogasFrame(44);
                case "BEA3":
                    string separator = new string('-', 70) + "\r\n";
                    return Ascii("BEA 3 EMISSION REPORT\r\n" + separator
                        + "[1/min]  Speed          820\r\n"
                        + "[-]      Lambda       1.012\r\n"
                        + "[%vol]   CO            0.45\r\n"
                        + "[%vol]   CO2           14.2\r\n"
                        + "[ppm]    HC             120\r\n"
                        + "[%vol]   O2            0.80\r\n"
                        + "RAISED IDLE\r\n"
                        + "[1/min]  Speed         2550\r\n"
                        + "[-]      Lambda       1.008\r\n"
                        + "[%vol]   CO            0.20\r\n"
                        + "[%vol]   CO2           14.5\r\n"
                        + "[ppm]    HC              60\r\n"
                        + "[%vol]   O2            0.50\r\n\f");
                default:
                    // BEA 150/250/350: one line of live readings, each in the 10 characters after
                    // its quoted key.
                    return Ascii("\"CO\": 0.45 \"CO2\": 14.2 \"HC\": 120 \"O2\": 0.80 \"Lam\": 1.012 \"RPM\": 820       \n");
            }
        }

        private static byte[] SmokeReply(string code)
        {
            switch (code)
            {
                case "CA32":
                    // T: the K value of the acceleration in the last 5 characters.
                    return Cap3200Frame('T', Ascii(" 1.23"));
                case "CA30":
                    // Peak value 0x62: K in thousandths, high byte first; the frame ends with the
                    // byte that makes the sum 0.
                    return Cap3030Frame(0x62, 1230 >> 8, 1230 & 0xFF);
                case "MDO2":
                    return Mdo2Report(spoiled: false);
                case "OPUS":
                    // Continuous smoke data 0x94: mask (opacity, K, RPM) at 8, opacity/10 at 9,
                    // K/100 at 11, maximum RPM at 13, high byte first.
                    return OpusFrame(0x94, 19, 0x07, (9, 413), (11, 123), (13, 4500));
                case "BEA3":
                    string border = " " + new string('-', 54) + "\r\n";
                    return Ascii("BEA 3 OPACITY\r\n" + border
                        + "  1. acceleration   K   1.20\r\n"
                        + "  2. acceleration   K   1.26\r\n"
                        + border + "\f");
                default:
                    return Ascii("<RESULTS><SECTION OBJECT=\"SMOKE\"><MEAS OBJECT=\"K\"><VALUE>1.20</VALUE></MEAS>"
                        + "<MEAS OBJECT=\"K\"><VALUE>1.26</VALUE></MEAS></SECTION></RESULTS>");
            }
        }

        /// <summary>
        /// The MDO 2 report: STX, the text (fixed-slot layout: no "GB" at 21, type-specific limit
        /// at 53, oil temperature 73, RPM 81, K with an implied point at 109, opacity 113, "  --"
        /// in the summary field at 625), ETB at 1201 and the XOR of all bytes before it.
        /// </summary>
        private static byte[] Mdo2Report(bool spoiled, params (int At, string Text)[] fields)
        {
            byte[] frame = Enumerable.Repeat((byte)' ', 1203).ToArray();
            frame[0] = 0x02;
            Put(frame, 21, "EU");
            Put(frame, 53, " 150");
            Put(frame, 73, "  85");
            Put(frame, 81, "4500");
            Put(frame, 109, " 123");
            Put(frame, 113, "41.3");
            Put(frame, 625, "  --");
            foreach (var (at, text) in fields)
            {
                Put(frame, at, text);
            }
            frame[1201] = 0x17;
            byte xor = 0;
            for (int i = 0; i < 1202; i++)
            {
                xor ^= frame[i];
            }
            // The app drops zero bytes before it reads, so neither check byte may be 0.
            frame[1202] = (byte)(spoiled ? xor ^ 0x40 : xor);
            return frame;
        }

        /// <summary>CAP 3200: letter, length, data, and the byte that makes the sum 0.</summary>
        private static byte[] Cap3200Frame(char letter, byte[] data)
        {
            byte[] frame = new byte[data.Length + 3];
            frame[0] = (byte)letter;
            frame[1] = (byte)data.Length;
            data.CopyTo(frame, 2);
            frame[frame.Length - 1] = (byte)(256 - frame.Take(frame.Length - 1).Sum(b => b));
            return frame;
        }

        private static byte[] Cap3030Frame(params int[] bytes)
        {
            byte sum = 0;
            var frame = bytes.Select(b => (byte)b).ToList();
            foreach (byte b in frame)
            {
                sum += b;
            }
            frame.Add((byte)(256 - sum));
            return frame.ToArray();
        }

        /// <summary>Opus: length (2 bytes, high first), the data from the command byte on, their sum.</summary>
        private static byte[] OpusFrame(byte command, int size, byte mask, params (int At, int Value)[] values)
        {
            byte[] frame = new byte[size + 1];
            frame[0] = (byte)((size - 2) >> 8);
            frame[1] = (byte)(size - 2);
            frame[2] = command;
            frame[8] = mask;
            foreach (var (at, value) in values)
            {
                frame[at] = (byte)(value >> 8);
                frame[at + 1] = (byte)value;
            }
            frame[size] = (byte)frame.Skip(2).Take(size - 2).Sum(b => b);
            return frame;
        }

        /// <summary>
        /// Eurogas 8020 (49 data bytes) and Sun MGA 1500 (44): STX, the fields with their
        /// characters in reverse order (HC at 1, CO 6, CO2 11, O2 16, RPM 25, lambda 34), the XOR
        /// of the data as two characters (high nibble + '0', low nibble as a hex digit), ETX.
        /// </summary>
        private static byte[] EurogasFrame(int length)
        {
            byte[] data = Enumerable.Repeat((byte)' ', length).ToArray();
            data[0] = (byte)'M';
            Put(data, 1, Reverse("  120"));
            Put(data, 6, Reverse(" 0.45"));
            Put(data, 11, Reverse(" 14.2"));
            Put(data, 16, Reverse(" 0.80"));
            Put(data, 25, Reverse(" 820"));
            Put(data, 34, Reverse("1.012"));
            byte xor = 0;
            foreach (byte b in data)
            {
                xor ^= b;
            }
            int low = xor & 0x0F;
            return new byte[] { 0x02 }.Concat(data)
                .Concat(new[] { (byte)(xor / 16 + '0'), (byte)(low > 9 ? low + 'A' - 10 : low + '0'), (byte)0x03 }).ToArray();
        }

        private static string Reverse(string text)
        {
            return new string(text.Reverse().ToArray());
        }

        private static void Put(byte[] data, int at, string text)
        {
            Encoding.ASCII.GetBytes(text).CopyTo(data, at);
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }
    }
}
