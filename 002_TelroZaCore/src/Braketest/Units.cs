/*
 * Unit choices for brake test quantities, plus a text record with byte and ushort fields. Each
 * unit enum ends in NA, but the number of a unit differs between enums, so casting one enum to
 * another changes the unit.
 */
namespace TelroZa.Core.Braketest
{
    public struct TAlpha57
    {
        public byte _Con;
        public byte _Len;
        public byte _Mode;
        public ushort _Time;
        public ushort _Fut;
        public string _Text;
    }

    public enum TBrakeforceUnit
    {
        daN = 0,
        kN = 1,
        lbf = 2,
        kgf = 3,
        NA = 4
    }

    public enum TDecelerationUnit
    {
        mps2 = 0,
        pct = 1,
        NA = 2
    }

    public enum TOvalityUnit
    {
        pct = 0,
        NA = 1
    }

    public enum TPedalForceUnit
    {
        /// <summary>
        /// Same unit names as TBrakeforceUnit, but here kgf is 1 and kN is 3.
        /// </summary>
        daN = 0,
        kgf = 1,
        lbf = 2,
        kN = 3,
        NA = 4
    }

    public enum TPressureUnit
    {
        bar = 0,
        MPa = 1,
        psi = 2,
        kPa = 3,
        NA = 4
    }

    public enum TWeightUnit
    {
        Kg = 0,
        ton = 1,
        daN = 2,
        lb = 3,
        NA = 4
    }
}
