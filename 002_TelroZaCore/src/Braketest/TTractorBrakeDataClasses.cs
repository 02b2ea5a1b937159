/*
 * Turns a raw guide telegram byte buffer into a TGuideDataObject, and maps an integer UnitID to a
 * unit enum and its display text. The decoder reads fixed offsets: a little-endian header, a
 * 30-byte headline, a 100-byte information text, a count byte, 31-byte button entries and an
 * optional evaluation pair further on. Each unit class reports NA and "?" when UnitID is negative
 * or past its small valid range.
 */
using System;

namespace TelroZa.Core.Braketest
{
    #region PDA input data objects
    public static class ConvertTlgs
    {
        public static void ByteArrayToGuideDataStruct(
          byte[] Buffer,
          out TGuideDataObject GuideDataObject)
        {
            if (Buffer == null)
                throw new ArgumentNullException(nameof(Buffer));
            // 139 bytes is the fixed part: 8 header bytes, 30 headline bytes, 100 information
            // bytes and the button count byte at offset 138.
            if (Buffer.Length < 139)
                throw new ArgumentException("Guide telegram too short", nameof(Buffer));

            GuideDataObject = new TGuideDataObject();
            GuideDataObject.PDAHeader.System = Buffer[0];
            GuideDataObject.PDAHeader.PdaTlgType = Buffer[1];

            // Little-endian: the high byte is shifted left before the OR, so bytes 0x34, 0x12 give
            // 0x1234.
            GuideDataObject.PDAHeader.ProgressNumber = (ushort)(Buffer[2] | Buffer[3] << 8);
            GuideDataObject.PDAHeader.PdaDataLength = (ushort)(Buffer[4] | Buffer[5] << 8);
            // Read as a signed 16-bit value; bytes 0xC0, 0xE0 give 0xE0C0, which is -8000, so
            // Active on the result is false.
            GuideDataObject.GuideState = (short)(Buffer[6] | Buffer[7] << 8);

            // Zero bytes are skipped rather than ending the text, and each byte becomes one char
            // by its numeric value.
            for (int i = 0; i < 30; i++)
            {
                byte num = Buffer[8 + i];
                if (num > 0)
                    GuideDataObject.HeadLine += (char)num;
            }
            // All 100 bytes are appended, zero bytes included.
            for (int i = 0; i < 100; i++)
            {
                GuideDataObject.Information += (char)Buffer[38 + i];
            }
            // The count is clamped to the five button slots and to the complete 31-byte entries
            // present; a 200-byte buffer allows (200 - 139) / 31 = 1 button even if the count byte
            // says 3.
            int buttonCount = Math.Min(Buffer[138], GuideDataObject.GuideButtons.Length);
            buttonCount = Math.Min(buttonCount, (Buffer.Length - 139) / 31);
            GuideDataObject.ButtonCount = (byte)buttonCount;
            for (int i = 0; i < GuideDataObject.ButtonCount; i++)
            {
                // Entry i starts at 139 + i * 31 with its Id byte, followed by 30 description
                // bytes kept with any zeros.
                GuideDataObject.GuideButtons[i].Id = Buffer[139 + i * 31];
                for (int index = 0; index < 30; index++)
                {
                    GuideDataObject.GuideButtons[i].Description += (char)Buffer[140 + index + i * 31];
                }
            }
            // GuideEval is read only when the declared data length exceeds 294 and the buffer
            // holds at least 296 bytes; otherwise it stays null.
            if (GuideDataObject.PDAHeader.PdaDataLength <= 294 || Buffer.Length <= 295)
                return;
            // Byte 294 flags whether an evaluation is present, and byte 295 gives its result, any
            // nonzero value meaning true.
            if (Buffer[294] > 0)
                GuideDataObject.GuideEval = Buffer[295] > 0;
            else
                GuideDataObject.GuideEval = null;
        }
    }
    #endregion PDA input data objects

    #region Pdalib Units classes
    public class TUnitClass
    {
        public int UnitID;

        protected bool ValidID(int iID)
        {
            return iID >= 0;
        }
    }

    public class TWeightUnitClass : TUnitClass
    {
        public TWeightUnit Unit
        {
            get
            {
                // IDs 0 to 3 are cast to the enum by numeric value; UnitID 5 gives NA, and
                // ToString then returns "?".
                return ValidID(UnitID) & UnitID < 4
                    ? (TWeightUnit)UnitID
                    : TWeightUnit.NA;
            }
        }

        public override string ToString()
        {
            switch (Unit)
            {
                case TWeightUnit.daN:
                    return "daN";
                case TWeightUnit.Kg:
                    return "Kg";
                case TWeightUnit.lb:
                    return "lb";
                case TWeightUnit.ton:
                    return "ton";
                default:
                    return "?";
            }
        }
    }

    public class TBrakeforceUnitClass : TUnitClass
    {
        public TBrakeforceUnit Unit
        {
            get
            {
                return ValidID(UnitID) & UnitID < 4
                    ? (TBrakeforceUnit)UnitID
                    : TBrakeforceUnit.NA;
            }
        }

        public override string ToString()
        {
            switch (Unit)
            {
                case TBrakeforceUnit.daN:
                    return "daN";
                case TBrakeforceUnit.kgf:
                    return "kgf";
                case TBrakeforceUnit.kN:
                    return "kN";
                case TBrakeforceUnit.lbf:
                    return "lbf";
                default:
                    return "?";
            }
        }
    }

    public class TPressureUnitClass : TUnitClass
    {
        public TPressureUnit Unit
        {
            get
            {
                return ValidID(UnitID) & UnitID < 4
                    ? (TPressureUnit)UnitID
                    : TPressureUnit.NA;
            }
        }

        public override string ToString()
        {
            switch (Unit)
            {
                case TPressureUnit.bar:
                    return "bar";
                case TPressureUnit.kPa:
                    return "kPa";
                case TPressureUnit.MPa:
                    return "MPa";
                case TPressureUnit.psi:
                    return "psi";
                default:
                    return "?";
            }
        }
    }

    public class TPedalForceUnitClass : TUnitClass
    {
        public TPedalForceUnit Unit
        {
            get
            {
                return ValidID(UnitID) & UnitID < 4
                    ? (TPedalForceUnit)UnitID
                    : TPedalForceUnit.NA;
            }
        }

        public override string ToString()
        {
            switch (Unit)
            {
                case TPedalForceUnit.daN:
                    return "daN";
                case TPedalForceUnit.kgf:
                    return "kgf";
                case TPedalForceUnit.lbf:
                    return "lbf";
                case TPedalForceUnit.kN:
                    return "kN";
                default:
                    return "?";
            }
        }
    }

    public class TDecelerationUnitClass : TUnitClass
    {
        public TDecelerationUnit Unit
        {
            // Only IDs 0 and 1 are valid for this unit.
            get => ValidID(UnitID) & UnitID < 2 ? (TDecelerationUnit)UnitID : TDecelerationUnit.NA;
        }

        /// <summary>
        /// iWord selects a part of the text: 1 gives the base unit, 2 gives the exponent (empty for
        /// percent), anything else the whole text. Because this is an overload rather than an
        /// override, a plain ToString() call with no argument resolves to object.ToString, so
        /// callers pass iWord.
        /// </summary>
        public string ToString(int iWord = 0)
        {
            switch (Unit)
            {
                case TDecelerationUnit.mps2:
                    switch (iWord)
                    {
                        case 1:
                            return "m/s";
                        case 2:
                            return "2";
                        default:
                            return "m/s2";
                    }
                case TDecelerationUnit.pct:
                    switch (iWord)
                    {
                        case 1:
                            return "%";
                        case 2:
                            return "";
                        default:
                            return "%";
                    }
                default:
                    return "?";
            }
        }
    }

    public class TOvalityUnitClass : TUnitClass
    {
        /// <summary>
        /// Only UnitID 0 is valid, giving pct; every other value is NA.
        /// </summary>
        public TOvalityUnit Unit => ValidID(UnitID) & UnitID < 1 ? (TOvalityUnit)UnitID : TOvalityUnit.NA;

        public override string ToString()
        {
            return Unit == TOvalityUnit.pct ? "%" : "?";
        }
    }
    #endregion Pdalib Units classes
}
