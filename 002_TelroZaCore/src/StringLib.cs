using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TelroZa.Core.Helpers;

namespace TelroZa.Core
{
    /// <summary>
    /// String and byte helpers for the station and device protocols. A protocol string holds one
    /// byte per char (0 to 255), so converting between the two never uses an encoding. Two-byte
    /// integers are big-endian, as in the station's packets. Delphi times are the day count from
    /// 30 December 1899 as an 8-byte double.
    /// </summary>
    public static class StringLib
    {
        private static readonly Encoding Windows1252 = GetWindows1252();

        /// <summary>
        /// Entry pattern that allows digits only.
        /// </summary>
        public static string NoDecimalPointRegex { get; set; } = @"^[0-9]*$";

        /// <summary>
        /// Entry pattern that allows digits with at most one decimal point or comma.
        /// </summary>
        public static string OnlyOneDecimalPointRegex { get; set; } = @"^[0-9]*[.,]?[0-9]*$";

        /// <summary>
        /// Inserts the text before the extension: ("TelroZa.db", "Demo") gives "TelroZaDemo.db". A
        /// directory part is kept.
        /// </summary>
        public static string AppendToFilename(string filename, string append)
        {
            var directory = Path.GetDirectoryName(filename);
            var name = Path.GetFileNameWithoutExtension(filename) + append + Path.GetExtension(filename);
            return string.IsNullOrEmpty(directory) ? name : Path.Combine(directory, name);
        }

        /// <summary>
        /// Reads a protocol string (one char per byte) as Windows-1252 text, the station's
        /// character set, so for example byte 0x80 becomes '€'.
        /// </summary>
        public static string AsciiToUnicode(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;
            return Windows1252.GetString(text.StringToByteArray());
        }

        /// <summary>
        /// Each byte becomes one char, so values 0 to 255 map straight to U+0000 to U+00FF. A
        /// negative length takes the rest of the array.
        /// </summary>
        public static string ByteArrayToString(this byte[] data, int start = 0, int length = -1)
        {
            if (length < 0)
                length = data.Length - start;

            var builder = new StringBuilder(length);
            for (int i = start; i < start + length; i++)
            {
                builder.Append((char)data[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads count ASCII characters from start as a number, e.g. " 1.25" gives 1.25. Throws
        /// FormatException when they hold no number.
        /// </summary>
        public static double ByteArrayToDouble(byte[] data, int start, int count)
        {
            return Convert.ToDouble(GetNumberFromStrFaster(ByteArrayToString(data, start, count)));
        }

        /// <summary>
        /// Reads count ASCII characters from start as a whole number, e.g. "  123" gives 123.
        /// Throws FormatException when they hold no whole number.
        /// </summary>
        public static int ByteArrayToInt(byte[] data, int start, int count)
        {
            return Convert.ToInt32(GetNumberFromStrFaster(ByteArrayToString(data, start, count)));
        }

        /// <summary>
        /// An escaped little-endian integer of count bytes (a value field of the queue): the bytes
        /// are unescaped with StringConvert first, and at most four of them are used. No bytes
        /// give 0.
        /// </summary>
        public static int ByteArrayToInt32Ex(this byte[] data, int start, int count)
        {
            var bytes = data.ByteArrayToString(start, count).StringConvert().StringToByteArray();
            int result = 0;
            for (int i = 0; i < bytes.Length && i < 4; i++)
            {
                result |= bytes[i] << (8 * i);
            }
            return result;
        }

        /// <summary>
        /// For the debug log: printable ASCII is kept, every other byte is written as &lt;XX&gt;.
        /// </summary>
        public static string ByteArrayToReadableString(byte[] data)
        {
            var builder = new StringBuilder(data.Length);
            foreach (var b in data)
            {
                if (b >= 0x20 && b < 0x7f)
                    builder.Append((char)b);
                else
                    builder.Append('<').Append(b.ToString("X2")).Append('>');
            }
            return builder.ToString();
        }

        public static bool ContainsNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            foreach (var c in text)
            {
                if (char.IsDigit(c))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the 8-byte Delphi time at position.
        /// </summary>
        public static DateTime ConvertToCSharpTime(byte[] data, int position)
        {
            return new DateTime(MyVar.DelphiTime).AddDays(BitConverter.ToDouble(data, position));
        }

        /// <summary>
        /// The time as a Delphi time in 8 protocol chars.
        /// </summary>
        public static string ConvertToDelphiTime(DateTime time)
        {
            double days = (double)(time.Ticks - MyVar.DelphiTime) / TimeSpan.TicksPerDay;
            return ByteArrayToString(BitConverter.GetBytes(days));
        }

        /// <summary>
        /// A duration as a Delphi time (days) in 8 protocol chars.
        /// </summary>
        public static string ConvertToDelphiTime(TimeSpan time)
        {
            return ByteArrayToString(BitConverter.GetBytes(time.TotalDays));
        }

        /// <summary>
        /// The bytes without those equal to value.
        /// </summary>
        public static byte[] FilterArray(byte[] data, int value)
        {
            var result = new List<byte>(data.Length);
            foreach (var b in data)
            {
                if (b != value)
                    result.Add(b);
            }
            return result.ToArray();
        }

        public static string FirstCharToUpper(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// True when any of the texts contains search, ignoring case. Null texts are skipped.
        /// </summary>
        public static bool FoundInAny(string search, string[] texts)
        {
            if (search == null || texts == null)
                return false;

            foreach (var text in texts)
            {
                if (text != null && text.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The first number in the text, ready for Convert.ToDouble and friends: leading
        /// characters are skipped, then a sign, digits and one decimal point or comma are taken up
        /// to the first other character. The decimal mark is written as the current culture's, so
        /// "k= 1.25 m-1" gives "1,25" under a Danish culture and "1.25" under English. No number
        /// gives an empty string.
        /// </summary>
        public static string GetNumberFromStrFaster(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var decimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            var builder = new StringBuilder(text.Length);
            bool started = false;
            bool hasDigit = false;
            bool hasDecimal = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                bool nextIsDigit = i + 1 < text.Length && char.IsDigit(text[i + 1]);

                if (c >= '0' && c <= '9')
                {
                    builder.Append(c);
                    started = true;
                    hasDigit = true;
                }
                else if ((c == '.' || c == ',') && !hasDecimal && (hasDigit || nextIsDigit))
                {
                    builder.Append(decimalSeparator);
                    started = true;
                    hasDecimal = true;
                }
                else if ((c == '-' || c == '+') && !started && nextIsDigit)
                {
                    if (c == '-')
                        builder.Append(c);
                    started = true;
                }
                else if (started)
                {
                    break;
                }
            }

            return hasDigit ? builder.ToString() : string.Empty;
        }

        /// <summary>
        /// The text without any occurrence of c.
        /// </summary>
        public static string RemoveAll(this string text, char c)
        {
            return text?.Replace(c.ToString(), string.Empty);
        }

        /// <summary>
        /// A value as two protocol chars, high byte first: 258 gives "\x01\x02".
        /// </summary>
        public static string ReturnTwoByte(int value)
        {
            return new string(new[] { (char)((value >> 8) & 0xff), (char)(value & 0xff) });
        }

        /// <summary>
        /// Unescapes a protocol string: 0xFF becomes NUL, 0xFE 0x01 becomes 0xFF and 0xFE followed
        /// by any other char becomes 0xFE. For example FE 01 41 gives FF 41. A trailing lone 0xFE
        /// is dropped; null gives an empty string.
        /// </summary>
        public static string StringConvert(this string text)
        {
            if (text == null)
                return string.Empty;

            bool escaped = false;
            var builder = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (escaped)
                {
                    builder.Append(c == 0x01 ? (char)0xff : (char)0xfe);
                    escaped = false;
                }
                else if (c == 0xff)
                    builder.Append((char)0x00);
                else if (c == 0xfe)
                    escaped = true;
                else
                    builder.Append(c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads entry index of a list of two-byte integers held in a string (unescaped already).
        /// Entry 0 is the number of entries, entries 1 to that number are the values. An entry
        /// past the end of the string gives 0.
        /// </summary>
        public static int StringSearch(string list, int index)
        {
            int position = index * 2;
            if (list == null || index < 0 || position + 1 >= list.Length)
                return 0;
            return ((list[position] & 0xff) << 8) | (list[position + 1] & 0xff);
        }

        /// <summary>
        /// Each char becomes one byte (its low 8 bits).
        /// </summary>
        public static byte[] StringToByteArray(this string text)
        {
            var result = new byte[text.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)text[i];
            }
            return result;
        }

        /// <summary>
        /// Exactly length bytes: the text from the left, cut when longer and padded with spaces
        /// when shorter. A null text gives spaces only.
        /// </summary>
        public static byte[] StringToByteArrayLeftJustify(string text, int length)
        {
            return StringToByteArray((text ?? string.Empty).PadRight(length).Substring(0, length));
        }

        /// <summary>
        /// Fills ids with the values of an escaped list of two-byte integers as stored by the
        /// station (count first, then the values). An empty text gives an empty list.
        /// </summary>
        public static void StringToIDList(ref List<int> ids, string text)
        {
            if (ids == null)
                ids = new List<int>();
            ids.Clear();

            var list = StringConvert(text);
            var count = StringSearch(list, 0);
            for (int i = 1; i <= count; i++)
            {
                ids.Add(StringSearch(list, i));
            }
        }

        public static string Translate(this string key)
        {
            return LanguageManager.Translate(key);
        }

        private static Encoding GetWindows1252()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1252);
        }
    }
}
