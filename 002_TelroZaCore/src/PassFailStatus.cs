/*
 * Holds a pass/fail outcome for each test area, each one an enum value decoded from a stored byte.
 */
namespace TelroZa.Core
{
    public struct PassFailResult
    {
        public PassFailResultValue result;

        /// <param name="value">Result stored in database</param>
        public bool TryParse(byte value, PassFailResultValue defvalue = PassFailResultValue.none)
        {
            // Bytes 0 to 6 are cast straight to the enum. Anything higher, such as 7, stores
            // defvalue and returns false. Being a struct method, it changes this instance in
            // place.
            if (value <= 6)
            {
                result = (PassFailResultValue)value;
                return true;
            }

            result = defvalue;
            return false;
        }

        public void Clear()
        {
            result = PassFailResultValue.none;
        }
    }

    public struct PassFailStatus
    {
        public PassFailResult Braketest;
        public PassFailResult Headlight;
        public PassFailResult Emission;
        public PassFailResult Noise;
        public PassFailResult Visual;
        public PassFailResult Speed;
        public PassFailResult TyreLoadIndex;
        public PassFailResult TyrePressure;
        public PassFailResult ThreadWear;
        public PassFailResult Suspension;
        public PassFailResult Sideslip;
        public PassFailResult WT;
        public PassFailResult OBD;
        public PassFailResult Tint;
        public PassFailResult Tacho;

        /// <summary>
        /// Resets each of the 15 results. This works because they are fields, not properties, so
        /// each Clear call changes the stored struct rather than a copy.
        /// </summary>
        public void Clear()
        {
            Braketest.Clear();
            Headlight.Clear();
            Emission.Clear();
            Noise.Clear();
            Visual.Clear();
            Speed.Clear();
            TyreLoadIndex.Clear();
            TyrePressure.Clear();
            ThreadWear.Clear();
            Suspension.Clear();
            Sideslip.Clear();
            WT.Clear();
            OBD.Clear();
            Tint.Clear();
            Tacho.Clear();
        }
    }
}
