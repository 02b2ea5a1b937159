/*
 * Reads a binary message in sequence. A shared cursor, Place, starts past a 6-byte header, and
 * each Extract method reads at the cursor and moves it forward, so fields must be read in the
 * order they were written. The constructor runs Initialize, which reads any leading header fields
 * and then the record count. Callers then loop on NewRecord, call StartRecord, pull each field
 * with the Extract methods and use MoreData to check the remaining length. Header values are kept
 * in globalValues and returned by GetGlobalValue, and FaultFieldValueExtractor replaces Initialize
 * to read a longer fixed header before the count.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TelroZa.Core
{
    public class FieldValueExtractor
    {
        /// <summary>
        /// Records still to read. ReadRecordCount or the subclass header sets it, and NewRecord
        /// counts it down.
        /// </summary>
        protected int Count;
        protected bool ReadTestGUID = false;
        protected byte[] Data;
        public static readonly string TESTGUID_PROPERTY = "TestGUID";

        protected Dictionary<string, object> globalValues = new Dictionary<string, object>();


        public bool DynamicFieldCount = false;
        int recordStart = 0;
        public int FieldCount = 0;
        protected int Place = 6; // Skip CmdCode & Length

        public FieldValueExtractor(byte[] data, int CountBytes, bool readTestGUID = false)
        {
            ReadTestGUID = readTestGUID;
            // Initialize is virtual and called here, so a subclass override runs from this base
            // constructor, before the subclass constructor body.
            Initialize(data, CountBytes);
        }

        protected virtual void Initialize(byte[] data, int CountBytes)
        {
            Data = data;

            if (ReadTestGUID)
            {
                // The optional test GUID is a 38-character fixed field read right after the
                // header, before the count.
                globalValues.Add(TESTGUID_PROPERTY, ExtractString(38));
            }

            ReadRecordCount(CountBytes);
        }

        public void Skip(int positions)
        {
            Place += positions;
        }

        /// <summary>
        /// Reads the count with CountBytes width. A first value of 255 or 254 is a marker. After
        /// 255 come the real count and one byte giving a fixed field count for all records. After
        /// 254 comes the real count, and per-record field counts are then read in StartRecord. Any
        /// other value is the count itself.
        /// </summary>
        public void ReadRecordCount(int CountBytes)
        {
            Count = ExtractInt(CountBytes);

            if (Count == 255)
            {
                Count = ExtractInt(CountBytes);
                FieldCount = ExtractInt(1);
                return;
            }

            // Oxygen BDT File
            if (Count == 254)
            {
                DynamicFieldCount = true;
                Count = ExtractInt(CountBytes);
            }
        }

        /// <summary>
        /// Call once at the start of each record. In dynamic mode it consumes the record's one-byte
        /// field count, then notes where the record's fields begin.
        /// </summary>
        public void StartRecord()
        {
            if (DynamicFieldCount)
            {
                FieldCount = ExtractInt(1);
            }

            recordStart = Place;
        }

        /// <summary>
        /// Maps each byte to the char with the same code, 0 to 255, with no text encoding involved.
        /// </summary>
        protected string ByteArrayToString(Byte[] data, int index, int count)
        {
            StringBuilder returnValue = new StringBuilder(count);
            for (int i = index; i < index + count; i++)
            {
                returnValue.Append((char)(data[i]));
            }


            return returnValue.ToString();
        }

        /// <summary>
        /// Casting each char to byte keeps only its low 8 bits, so only chars up to 0xFF round-trip
        /// through ByteArrayToString.
        /// </summary>
        public Byte[] StringToByteArray(string data)
        {
            Byte[] returnValue = new Byte[data.Length];

            for (int i = 0; i < returnValue.Length; i++)
            {
                returnValue[i] = (Byte)data[i];
            }

            return returnValue;
        }

        /// <summary>
        /// Undoes an escape scheme in byte text. 0xFF becomes char 0, the pair 0xFE 0x01 becomes
        /// 0xFF, and 0xFE followed by any other char becomes 0xFE, with that second char dropped.
        /// For example 'A',0xFE,0x01,'B' gives 'A',0xFF,'B'. A lone 0xFE at the end yields nothing,
        /// and null is treated as empty.
        /// </summary>
        public string StringConvert(string TempString)
        {
            byte SpecialChar = 0x00;

            if (TempString == null) TempString = string.Empty;

            StringBuilder returnValue = new StringBuilder(TempString.Length);
            for (int i = 0; i < TempString.Length; i++)
            {
                switch (SpecialChar)
                {
                    case 0x00:
                        if (TempString[i] == 0xff)
                            returnValue.Append((char)(0x00));
                        else if (TempString[i] == 0xfe)
                            SpecialChar = 0xfe;
                        else
                            returnValue.Append(TempString[i]);

                        break;

                    case 0xfe:
                        if (TempString[i] == 0x01)
                            returnValue.Append((char)(0xff));
                        else // Western String 0xfe02
                            returnValue.Append((char)(0xfe));
                        SpecialChar = 0x00;
                        break;

                    default:
                        break;
                }
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Extracts a byte from current place and Increases the place.
        /// </summary>
        /// <returns>Transmitted field value cast as a byte</returns>
        public Byte ExtractByte()
        {
            Byte Value = Data[Place];
            Place += sizeof(byte);

            return Value;
        }

        /// <summary>
        /// Two-byte values are read high byte first, and four-byte values use BitConverter in the
        /// machine's byte order. Any other width leaves the value 0 but still moves Place by that
        /// width.
        /// </summary>
        public int ExtractInt(int CountBytes = 2)
        {
            int Value = 0;

            if (CountBytes == 4)
            {
                Value = BitConverter.ToInt32(Data, Place);
            }
            else if (CountBytes == 2)
            {
                Value = Data[Place] << 8 | Data[Place + 1];
            }
            else if (CountBytes == 1)
            {
                Value = Convert.ToInt32(Data[Place]);
            }

            Place += CountBytes;

            return Value;
        }

        /// <summary>
        /// Reads an 8-byte double and narrows it to float, so precision beyond float is lost.
        /// </summary>
        public float ExtractFloat()
        {
            double Value = BitConverter.ToDouble(Data, Place);
            Place += 8;

            return Convert.ToSingle(Value);
        }

        public double ExtractDoubleFromString()
        {
            // The value arrives as a one-byte-length string of escaped bytes. It is unescaped,
            // turned back into bytes, and its first 8 bytes are read as a double.
            Byte[] DoubleByteArray = StringToByteArray(StringConvert(ExtractString(false)));

            if (DoubleByteArray.Length > 0)
            {
                return BitConverter.ToDouble(DoubleByteArray, 0);
            }
            else
                return 0;
        }

        /// <summary>
        /// A fixed-length field, read without any length prefix.
        /// </summary>
        public string ExtractString(int length)
        {
            return ExtractFixedLengthString(length);
        }

        public string ExtractString(bool TwoByteLength = false)
        {
            return ExtractDynamicLengthString(TwoByteLength);
        }

        string ExtractFixedLengthString(int length)
        {
            string value = ByteArrayToString(Data, Place, length);
            Place += length;
            return value;
        }

        /// <summary>
        /// The length prefix is one byte, or two bytes high first. For example 03 'a' 'b' 'c'
        /// returns "abc" and moves Place by 4, prefix included.
        /// </summary>
        string ExtractDynamicLengthString(bool TwoByteLength = false)
        {
            int returnLen;
            int extraBytes;

            if (TwoByteLength)
            {
                extraBytes = 2;
                returnLen = Data[Place] << 8 | Data[Place + 1];
            }
            else
            {
                returnLen = Data[Place];
                extraBytes = 1;
            }

            string returnValue = ByteArrayToString(Data, Place + extraBytes, returnLen);
            Place += returnLen + extraBytes;

            return returnValue;
        }

        public string ExtractConvertedString()
        {
            return StringConvert(ExtractString(false));
        }

        /// <summary>
        /// The local Count shadows the record counter, so reading a list leaves the remaining
        /// record count unchanged. The caller's list is cleared and refilled from a two-byte count
        /// followed by that many two-byte values.
        /// </summary>
        public void ExtractIntToList(List<int> IntList)
        {
            int Count = ExtractInt(2);
            int Value;

            IntList.Clear();

            while (Count-- > 0)
            {
                Value = ExtractInt(2);
                IntList.Add(Value);
            }
        }

        public void ExtractByteToStringList(List<string> StringList)
        {
            int Count = ExtractInt(2);

            StringList.Clear();

            while (Count-- > 0)
            {
                // Each byte is stored as its decimal text, so 0x0C becomes "12".
                StringList.Add(ExtractByte().ToString());
            }
        }

        /// <summary>
        /// Values come column by column: after the count come all first-column values, then all
        /// second-column values. With count 2 and values a,b,c,d the rows are {a,c} and {b,d}.
        /// </summary>
        public int[,] ExtractDoubleIntArray()
        {
            int Count = ExtractInt(2);
            int[,] IntArray = new int[Count, 2];

            for (int i = 0; i < Count; i++)
            {
                IntArray[i, 0] = this.ExtractInt(2);
            }

            for (int i = 0; i < Count; i++)
            {
                IntArray[i, 1] = this.ExtractInt(2);
            }

            return IntArray;
        }

        public bool NewRecord()
        {
            // Post-decrement: with Count 2 the calls return true, true, then false. Later calls
            // keep lowering Count below zero and still return false.
            return (0 < Count--);
        }

        public bool MoreData(int minData = 0)
        {
            // True when minData more bytes fit before the end. With Place 10 and length 12 this
            // gives true for minData 2 and false for 3.
            return ((Place + minData) <= Data.Length);
        }

        public object GetGlobalValue(string key)
        {
            // The dictionary indexer throws KeyNotFoundException for a key never added, such as
            // the test GUID when it was not read.
            return globalValues[key];
        }
    }

    /// <summary>
    /// Reads a fixed fault-file header in place of the base logic. The readTestGUID flag and
    /// countBytes go unused, and the count is always two bytes.
    /// </summary>
    public class FaultFieldValueExtractor : FieldValueExtractor
    {
        public static readonly string DATE_PROPERTY = "Date";
        public static readonly string TEMPLATEGUID_PROPERTY = "TemplateGUID";

        public FaultFieldValueExtractor(byte[] data, int countBytes) : base(data, countBytes)
        { 
        }

        /// <summary>
        /// Offsets run from Place 6. The test GUID occupies 6 to 43, the skip moves to 158, the
        /// template GUID occupies 158 to 195, and the next skip moves to 204. The date is read from
        /// data at 204 by a call that does not move Place, and Skip(16) then reaches 220. The count
        /// is read there, and the field count at 222 is discarded, leaving Place at 224.
        /// </summary>
        protected override void Initialize(byte[] data, int countBytes)
        {
            Data = data;

            globalValues.Add(FieldValueExtractor.TESTGUID_PROPERTY, ExtractString(38));
            // Testno
            Skip(114);
            globalValues.Add(TEMPLATEGUID_PROPERTY, ExtractString(38));
            // Template version
            Skip(8);
            globalValues.Add(DATE_PROPERTY, StringLib.ConvertToCSharpTime(data, Place));
            // ExtraFieldCount (2 bytes int), Format (4 bytes int), MainTocHandle (4 bytes int), MainTocOffset (4 bytes int)
            Skip(16);
            Count = ExtractInt(2);
            // TestFieldCount
            ExtractInt(2);
        }
    }
}
