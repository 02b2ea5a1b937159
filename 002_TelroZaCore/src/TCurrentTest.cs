/*
 * Holds the state of the test in progress: vehicle data as strings, one status byte per test area
 * and per visual check, and pass/fail results. Reset starts a new test by resetting the GUID and
 * the tachograph state and then calling Clear. Clear alone zeroes only the status bytes, leaving
 * vehicle data, HeadLampType and PassFail as they are.
 */
using System;


namespace TelroZa.Core
{
    public class TCurrentTest
    {
        public string GUID;
        public string REGNO;
        public string HASTURBO;
        public string HASParticulateFilter;
        public string FirstRegPre2003;
        public string HASKATALYSATOR;
        public int LASTIDX;
        public int FUELTYPE;
        private string testskabelon;
        public string Mileage;
        public string Year;
        public byte BTStatus;
        public byte HeadLightStatus;
        public byte SmokeStatus;
        public byte GasStatus;
        public byte VI1Status;
        public byte VI2Status;
        public byte VI3Status;
        public byte VI4Status;
        public byte VI5Status;
        public byte VI6Status;
        public byte VI7Status;
        public byte VI8Status;
        public byte VI9Status;
        public byte VI10Status;
        public byte NoiseStatus;
        public byte TyreLoadIndexStatus;
        public byte SpeedStatus;
        public byte TyrePressuresStatus;
        public byte TreadWearStatus;
        public byte WeightStatus;
        public byte SuspensionStatus;
        public byte OBDStatus;
        public byte SideSlipStatus;
        public byte TintStatus;
        public byte TachoStatus;
        public int HeadLampType;
        public PassFailStatus PassFail;

        // Timestamp from tacho result to allow waiting and recheck how long cal time has left.
        public DateTime TachographNextApprovalDate;
        public bool TachographInspectionCompleted;

        /// <summary>
        /// Plain wrapper over the private template field, with no checks on set.
        /// </summary>
        public string TESTSKABELONID
        {
            get { return this.testskabelon; }
            set { this.testskabelon = value; }
        }

        /// <summary>
        /// A new instance gets the empty GUID and a placeholder registration. Its status bytes
        /// start at 0 without any call to Clear.
        /// </summary>
        public TCurrentTest()
        {
            GUID = MyVar.EmptyGuid;
            REGNO = "Unknown";
        }

        public void Reset()
        {
            GUID = MyVar.EmptyGuid;
            // Sets a fixed early date rather than leaving DateTime's default value.
            TachographNextApprovalDate = new DateTime(1899,12,30);
            TachographInspectionCompleted = false;
            Clear();
        }

        public void Clear()
        {
            BTStatus = 0;
            HeadLightStatus = 0;
            SmokeStatus = 0;
            GasStatus = 0;
            NoiseStatus = 0;
            VI1Status = 0;
            VI2Status = 0;
            VI3Status = 0;
            VI4Status = 0;
            VI5Status = 0;
            VI6Status = 0;
            VI7Status = 0;
            VI8Status = 0;
            VI9Status = 0;
            VI10Status = 0;
            TyreLoadIndexStatus = 0;
            SpeedStatus = 0;
            TyrePressuresStatus = 0;
            TreadWearStatus = 0;
            WeightStatus = 0;
            SuspensionStatus = 0;
            OBDStatus = 0;
            SideSlipStatus = 0;
            TintStatus = 0;
            TachoStatus = 0;
        }

        /// <summary>
        /// Maps Visual1 to Visual10 to their status bytes. Any other test id returns 0, the same
        /// value Clear sets.
        /// </summary>
        public Byte GetVIStatus(TestID testID)
        {
            switch (testID)
            {
                case TestID.Visual1:
                    return VI1Status;
                case TestID.Visual2:
                    return VI2Status;
                case TestID.Visual3:
                    return VI3Status;
                case TestID.Visual4:
                    return VI4Status;
                case TestID.Visual5:
                    return VI5Status;
                case TestID.Visual6:
                    return VI6Status;
                case TestID.Visual7:
                    return VI7Status;
                case TestID.Visual8:
                    return VI8Status;
                case TestID.Visual9:
                    return VI9Status;
                case TestID.Visual10:
                    return VI10Status;
                default:
                    return 0;

            }
        }

        /// <summary>
        /// True unless the text is exactly "F", a single NUL char or "2", so "T" and null both give
        /// true.
        /// </summary>
        public bool HasTurbo => (this.HASTURBO != "F") && (this.HASTURBO != "\0") && (this.HASTURBO != "2");

        /// <summary>
        /// Applies the same rule as HasTurbo to HASKATALYSATOR.
        /// </summary>
        public bool HasCatalysator => (this.HASKATALYSATOR != "F") && (this.HASKATALYSATOR != "\0") && (this.HASKATALYSATOR != "2");
    }
}
