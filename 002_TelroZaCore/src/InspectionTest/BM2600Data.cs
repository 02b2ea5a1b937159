namespace TelroZa.Core.InspectionTest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Models;
    using ViewModels;
    using ViewModels.Interfaces;

    /// <summary>
    /// Parses the line-oriented report of a headlight tester into the left and right low, high and
    /// fog records of the view model.
    /// </summary>
    public class BM2600Data
    {
        IHeadlightViewModel headlightViewModel;

        #region Header
        const string CA26_TYPE = "**********";
        const string CA26_SIDE = "----------";
        #endregion

        #region Helper
        /// <summary>
        /// Case-insensitive prefix match over the shorter length, so "Lft" matches "Lft." and "Left
        /// side"; an empty string never matches.
        /// </summary>
        protected bool SameText(string a, string b)
        {
            return ((a.Length > 0)
                && (b.Length > 0)
                && (String.Compare(a, 0, b, 0, Math.Min(a.Length, b.Length), true) == 0));
        }
        #endregion

        public BM2600Data(string rawData, IHeadlightViewModel model)
        {
            // Parse the Raw data
            List<string> data = rawData.Split(new string[] { "\n" }, StringSplitOptions.None).ToList();
            headlightViewModel = model;
            // Clears the model first, so records not present in this report are left empty.
            model.Clear();
            model.RawData = rawData;
            Parse(data);
        }

        /// <summary>
        /// Helper Function
        /// </summary>
        /// <param name="data"> Line To be converted</param>
        /// <returns>DataIn Double</returns>
        private double DoubleFromLine(string data)
        {
            if(StringLib.ContainsNumber(data))
            {
                return Convert.ToDouble(StringLib.GetNumberFromStrFaster(data));
            }
            // -8000 marks a line without a number.
            return -8000;
        }

        /// <summary>
        /// Go through the whole file till there is an part with ********** thrice
        /// </summary>
        /// <param name="buffer"> It is the content of the file in a list of string</param>
        /// <returns>index from where we continue the data extraction</returns>
        private int SkipHeader(List<string> buffer)
        {
            int skipTimeStamps = 0;
            int i;
            // On success i points at the third type marker line, which the first record then
            // starts with.
            for (i = 0; i < buffer.Count; i++)
            {
                if(buffer.ElementAt(i).Contains(CA26_TYPE))
                {
                    skipTimeStamps++;
                }
                if (skipTimeStamps == 3)
                {
                    break;
                }
            }

            if (skipTimeStamps != 3)
            {
                throw new ArgumentException("Invalid data format (invalid header)");
            }
            return i;
        }

        /// <summary>
        /// Helper function 
        /// </summary>
        /// <param name="buffer"> Buffer in which data is filled</param>
        /// <param name="terminator"> To stop reading the record</param>
        /// <param name="startIndex"> From Where and index it should start</param>
        /// <returns>One data type such as head Light or lower head light</returns>
        private List<string> GetNextRecord(List<string> buffer, string terminator, int startIndex)
        {
            List<string> record = new List<string>();
            int skipTimeStamps = 0;
            int idx = startIndex;
            // A record ends before the third terminator line, which begins the next record; the
            // records used here are at least three lines, so idx always advances.
            while (idx < buffer.Count)
            {
                if (buffer.ElementAt(idx).Contains(terminator))
                {
                    skipTimeStamps++;
                    if (skipTimeStamps == 3)
                    {
                        break;
                    }
                }

                record.Add(buffer.ElementAt(idx++).TrimStart());

            }
            return record;
        }

        /// <summary>
        /// Sometimes the data come on the alignment side so we have to get the record from 
        /// where we are concerned about the changes.
        /// </summary>
        /// <param name="buffer"> Buffer Data</param>
        /// <param name="skipStr"></param>
        /// <returns>Under what Left and Right angle to correspond. Is it horizontal or vertical</returns>
        private string GetBufferIdentifier(List<string> buffer, string skipStr)
        {
            // A block starts with a marker line, an identifier line and a second marker line.
            if (buffer.Count < 3)
            {
                throw new ArgumentException("Invalid data format");
            }
            if (!buffer.ElementAt(0).Contains(skipStr))
            {
                throw new ArgumentException("Invalid data format");
            }
            if (!buffer.ElementAt(2).Contains(skipStr))
            {
                throw new ArgumentException("Invalid data format");
            }
            return buffer.ElementAt(1).TrimStart();

        }

        /// <summary>
        /// To get the record of dataSide for <ref name=GetSideRecord>
        /// </summary>
        /// <param name="buffer"> Buffer Data</param>
        /// <param name="kind"> What is HeadlightKind</param>
        /// <returns>LightRecord Class which holds both the left side and right side data values</returns>
        private LightRecord GetSideRecord(List<string> buffer, HeadlightKind kind)
        {
            string line = GetBufferIdentifier(buffer, CA26_SIDE);

            HeadlightSide side = HeadlightSide.Unknown;
            // Accepts abbreviated and truncated spellings plus Swedish words, stored here in their
            // mis-encoded form as received.
            if (SameText(line, "Left") || SameText(line, "Lft")  || SameText(line, "Let") || SameText(line, "VÃ¤nste"))
            {
                side = HeadlightSide.Left;
            }
            else if (SameText(line, "Right") || SameText(line, "HÃ¶ge"))
            {
                side = HeadlightSide.Right;
            }
            else if (SameText(line, "Difference"))
            {
                side = HeadlightSide.Diff;
            }
            else
            {
                side = HeadlightSide.Unknown;
            }

            if (side == HeadlightSide.Unknown)
            {
                throw new ArgumentException("Invalid data format");
            }

            LightRecord record = null;
            // The Difference block maps to no record and is skipped.
            if (side == HeadlightSide.Left || side == HeadlightSide.Right)
            {
                switch (kind)
                {
                    case HeadlightKind.Low:
                        record = (side == HeadlightSide.Left ? headlightViewModel.LowBeamLeft : headlightViewModel.LowBeamRight);
                        break;
                    case HeadlightKind.High:
                        record = (side == HeadlightSide.Left ? headlightViewModel.HighBeamLeft : headlightViewModel.HighBeamRight);
                        break;
                    case HeadlightKind.Fog:
                        record = (side == HeadlightSide.Left ? headlightViewModel.FogLeft : headlightViewModel.FogRight);
                        break;
                }
            }
            else
            {
                record = null;
            }

            return record;
        }

        /// <summary>
        /// To check whether Value is odd
        /// </summary>
        /// <param name="value">Value of type integer</param>
        /// <returns>true if value is odd</returns>
        private bool IsOdd(int value)
        {
            return value % 2 != 0;
        }

        #region Update
        /// <summary>
        /// To update LightRecord to do the second parse of the collected data.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="buffer"></param>
        private void UpdateSideRecord(LightRecord record, List<string> buffer)
        {
            // Drops the marker, side and marker header lines.
            buffer.RemoveRange(0, 3);

            foreach (string line in buffer)
            {
                string[] splitted = line.Split(' ');
                string word = splitted[0];

                // For Swedish language, as the tester gives.
                if (SameText("Cut-off", word) || SameText("Linje", word))
                {
                    // Values still hold -8000 when the line has no number; the angle conversions
                    // would scale that marker.
                    record.PitchAngle = GetAngleInCmPer10m(line);
                }
                else if (SameText("Horizontal", word) || SameText("Horisontell", word))
                {
                    record.YawAngle = GetAngleInCmPer10m(line);
                }
                else if (SameText("Angle", word) || SameText("Vinkel", word))
                {
                    record.RollAngle = GetAngleRaw(line);
                }
                else if (SameText("Intensity", word) || SameText("Intensitet", word))
                {
                    record.Intensity = GetIntensityInKcd(line);
                }
            }
        }

        /// <summary>
        /// To update Record
        /// </summary>
        /// <param name="buffer">Buffer data which is recieved from the device</param>
        private void UpdateRecord(List<string> buffer)
        {
            string line = GetBufferIdentifier(buffer, CA26_TYPE);

            HeadlightKind kind = HeadlightKind.Unknown;
            if (SameText(line, "Low beam") || SameText(line, "Halvljus"))
            {
                kind = HeadlightKind.Low;
            }
            else if (SameText(line, "High beam") || SameText(line, "Helljus"))
            {
                kind = HeadlightKind.High;
            }
            else if (SameText(line, "Fog light") || SameText(line, "Dimljus"))
            {
                kind = HeadlightKind.Fog;
            }
            else
            {
                kind = HeadlightKind.Unknown;
            }

            if (kind == HeadlightKind.Unknown)
            {
                throw new ArgumentException("Invalid data format");
            }

            // The header is three or four lines, depending on whether an extra line precedes the
            // side marker.
            if (buffer[3].Contains(CA26_SIDE))
                buffer.RemoveRange(0, 3);
            else
                buffer.RemoveRange(0, 4);

            int idx = 0;
            while (idx < buffer.Count)
            {
                List<string> subBuffer = GetNextRecord(buffer, CA26_SIDE, idx);
                idx += subBuffer.Count;

                var record = GetSideRecord(subBuffer, kind);
                if (record != null)
                {
                    UpdateSideRecord(record, subBuffer);
                }
            }
        }
        #endregion

        /// <summary>
        /// Inserts a missing side separator before each side line.
        /// </summary>
        /// <param name="buffer"> Buffer Contains Data</param>
        private void FixDataErrors(List<string> buffer)
        {
            int idx = 0;
            var keywords = new List<string> { "left", "right" ,
                "VÃ¤nste" ,
                "HÃ¶ge"};

            while (idx < buffer.Count)
            {
                // Matches whole lines that are exactly a side word, in lower case or as received.
                if (keywords.IndexOf(buffer.ElementAt(idx).ToLower()) < 0 &&
                    keywords.IndexOf(buffer.ElementAt(idx)) < 0)
                {
                    idx++;
                }
                else
                {
                    // A side word on line 0 would make idx - 1 negative and throw.
                    if (buffer.ElementAt(idx - 1).Contains(CA26_SIDE))
                    {
                        idx++;

                    }
                    else
                    {
                        // Inserts one separator and steps past both lines so the same word is not
                        // matched again.
                        buffer.Insert(idx, CA26_SIDE);
                        idx += 2;

                    }
                }
            }
        }

        private void Parse(List<string> buffer)
        {
            // Fix data errors first.
            FixDataErrors(buffer);
            // FixDataErrors must run before SkipHeader, because it inserts lines that change the
            // indices.
            int idx = SkipHeader(buffer);

            // Parse records.
            while (idx < buffer.Count)
            {
                // Fetch next record
                List<string> subBuffer = GetNextRecord(buffer, CA26_TYPE, idx);
                idx += subBuffer.Count;

                //Update Recored.
                UpdateRecord(subBuffer);

            }
        }

        /// <summary>
        /// To get the angle unit of the particular string line
        /// </summary>
        /// <param name="line"> Particular Line to check AngleUnit </param>
        /// <returns> AngleUnit of either cm10m, deg or pct </returns>
        private AngleUnits AngleUnit(string line)
        {
            if (line.Contains("cm/10"))
            {
                return AngleUnits.cm10m;
            }
            if (line.Contains("%"))
            {
                return AngleUnits.pct;
            }
            return AngleUnits.deg;
        }

        /// <summary>
        /// To get the intensity unit of the particular string line
        /// </summary>
        /// <param name="line"> Particular Line to check IntensityUnits </param>
        /// <returns> IntensityUnit of either Lux25 or kcd </returns>
        private IndensityUnits IntensityUnit(string line)
        {
            if (line.Contains("lx"))
            {
                return IndensityUnits.Lux25;
            }
            return IndensityUnits.kcd;
        }

        /// <summary>
        /// To get the Intensity In Kcd for a perticular line
        /// </summary>
        /// <param name="line"> Line from which Data has to be extracted</param>
        /// <returns> The value in double format</returns>
        private double GetIntensityInKcd(string line)
        {
            double value = DoubleFromLine(line);

            // Converts lux at 25 m to kcd: lx × 25² / 1000, e.g. 40 lx gives 25 kcd.
            return (IntensityUnit(line) == IndensityUnits.Lux25 ? value * 25 * 25 / 1000.0 : value);
        }

        /// <summary>
        /// To Convert Angle Unit to cm/10m 
        /// </summary>
        /// <param name="line"> Line From which we have to get value</param>
        /// <returns></returns>
        private double GetAngleInCmPer10m(string line)
        {
            double value = DoubleFromLine(line);
            AngleUnits unit = AngleUnit(line);

            if (unit == AngleUnits.pct)
            {
                // 1 % equals 1 cm per 1 m, i.e. 10 cm per 10 m, e.g. 0.5 % gives 5.
                return (value * 10);
            }
            else if (unit == AngleUnits.deg)
            {
                // Degrees to cm per 10 m: tan(angle) × 1000 cm, e.g. 1° gives about 17.45.
                return (Math.Tan((value * Math.PI / 180)) * 100 * 10);
            }
            return value;
        }

        private double GetAngleRaw(string line)
        {
            return DoubleFromLine(line);
        }

        #region Helper Enum
        private enum AngleUnits
        {
            pct,
            cm10m,
            deg,
        }

        private enum IndensityUnits
        {
            Lux25,
            kcd,
        }
        #endregion
    }
}
