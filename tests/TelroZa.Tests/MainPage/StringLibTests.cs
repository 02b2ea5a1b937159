/*
 * Pins down the StringLib conversions that packets are built from: Delphi date values, the
 * station's byte escaping, two-byte ID lists, culture-aware number extraction, digit reading from
 * device bytes, and Windows-1252 text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TelroZa.Core;
using Xunit;

namespace TelroZa.Tests.MainPage
{
    /// <summary>
    /// The protocol helpers the station and device packets rest on.
    /// </summary>
    public class StringLibTests
    {
        [Fact]
        public void DelphiTimeIsTheDayCountFrom1899AsEightBytes()
        {
            // Delphi counts days from 30 December 1899, so noon one day later is 1.5.
            var noonOn31December1899 = new DateTime(1899, 12, 31, 12, 0, 0);

            var text = StringLib.ConvertToDelphiTime(noonOn31December1899);

            // The text holds the double's eight bytes, one character each.
            Assert.Equal(BitConverter.GetBytes(1.5), text.StringToByteArray());
            Assert.Equal(noonOn31December1899, StringLib.ConvertToCSharpTime(text.StringToByteArray(), 0));
            // A duration is a fraction of a day, so six hours is 0.25.
            Assert.Equal(BitConverter.GetBytes(0.25), StringLib.ConvertToDelphiTime(TimeSpan.FromHours(6)).StringToByteArray());
        }

        [Fact]
        public void StringConvertUnescapesTheStationBytes()
        {
            // FE 01 unescapes to FF, a lone FF to 00, and FE 02 to FE.
            Assert.Equal("\u00ffA\0\u00fe", "\u00fe\u0001A\u00ff\u00fe\u0002".StringConvert());
        }

        [Fact]
        public void AnIdListIsACountFollowedByBigEndianValues()
        {
            var list = StringLib.ReturnTwoByte(2) + StringLib.ReturnTwoByte(7) + StringLib.ReturnTwoByte(300);
            var ids = new List<int>();

            StringLib.StringToIDList(ref ids, list);

            Assert.Equal(new[] { 7, 300 }, ids);
            // Reading at position 0 gives back the leading count, 2.
            Assert.Equal(2, StringLib.StringSearch(list, 0));
            // 300 is 0x012C, sent high byte first.
            Assert.Equal("\u0001\u002c", StringLib.ReturnTwoByte(300));
        }

        [Fact]
        public void AnEscapedQueueIntegerIsReadLittleEndian()
        {
            // 255 is FF 00 00 00, escaped as FE 01 FF FF FF.
            var data = new byte[] { 9, 0xfe, 0x01, 0xff, 0xff, 0xff };

            // The first byte, 9, lies outside the five bytes read. After unescaping, the three FF
            // bytes become zero bytes.
            Assert.Equal(255, data.ByteArrayToInt32Ex(1, 5));
        }

        [Fact]
        public void TheFirstNumberIsTakenWithTheCulturesDecimalMark()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
                // Under da-DK the number comes back with a comma, and the leading text and the
                // unit are cut off.
                Assert.Equal("1,25", "k= 1.25 m-1".GetNumberFromStrFaster());
                // Parsing with the same culture gives the value back.
                Assert.Equal(1.25, Convert.ToDouble(" 1.25".GetNumberFromStrFaster()));
                Assert.Equal("-12", "  -12 rpm".GetNumberFromStrFaster());
                // Signs without any digits give an empty string.
                Assert.Equal(string.Empty, "----".GetNumberFromStrFaster());
            }
            finally
            {
                // The thread culture is restored so that later tests parse as before.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DeviceDigitsAreReadAsNumbers()
        {
            var data = new byte[] { 2, (byte)' ', (byte)'1', (byte)'2', (byte)'3', (byte)'0', (byte)'.', (byte)'5' };

            // The leading space in the four bytes does not stop the read.
            Assert.Equal(123, StringLib.ByteArrayToInt(data, 1, 4));
            Assert.Equal(0.5, StringLib.ByteArrayToDouble(data, 5, 3));
        }

        [Fact]
        public void TheDemoDatabaseNameGetsItsSuffixBeforeTheExtension()
        {
            Assert.Equal("TelroZaDemo.db", StringLib.AppendToFilename("TelroZa.db", "Demo"));
        }

        [Fact]
        public void StationTextIsReadAsWindows1252()
        {
            Assert.Equal("€ÆØÅ", "\u0080\u00c6\u00d8\u00c5".AsciiToUnicode());
        }
    }
}
