/*
 * Plain data holders for one brake-tester result record and for the tester's unit settings. They
 * have no behaviour, and every field keeps its default until a reader fills it.
 */
using System;

namespace TelroZa.Core
{
    /// <summary>
    /// Fields with L and R suffixes hold separate left and right values. The _A and _B groups
    /// repeat the same set of fields twice.
    /// </summary>
    public class KeydataX200
    {
        public short TestNo;
        public int SRNo;
        public short Vers;
        public Byte Kl;
        public int NoOfStarts;
        // SubData
        public Byte AxleNo;
        public Byte Side;
        public Byte BrakeType;
        public short Status;
        public Byte[] Date; // String, Time/date result is stored.
        public Int16 BilID;
        public Int16 PressX;
        public Int16 WghtX;
        public Double Wl;
        public Double Wr;
        public Double RrL;
        public Double RrR;
        public Double Crack; // Endpoint Braking force / weight = Braking during the last 2 sec
        public Double P0L;
        public Double P0R;
        public Double OvL;
        public Double OvRefL;
        public Double OvR;
        public Double OvRefR;
        public Double BfDiffRefL;
        public Double BfDiffRefR;
        public Int16 ItDif;

        public Byte BrakeSystem; // 0 = Service, 1 = Hand
        public Byte xxB;
        public Double HuLowL; // These properties are, for some reason, not sent with
        public Double HuLowR; // UCD files, so they can be 0, always.
        public Double HuHighL;
        public Double HuHighR;

        public Double AvgBfL;
        public Double AvgBfR;
        public Double AvgPx;
        public Double x1;
        public Double x2;

        //Asbestos
        public Byte AsbFlags;
        public Byte PxNo;

        public Byte First;
        public Byte Full_A;
        public Double Bl_A;
        public Double Br_A;
        public Double Wl_A;
        public Double Wr_A;
        public Double Pp_A;
        public Double P1_A;
        public Double P2_A;
        public Double P3_A;
        public Int16 Time_A;

        public Byte Full_B;
        public Double Bl_B;
        public Double Br_B;
        public Double Wl_B;
        public Double Wr_B;
        public Double Pp_B;
        public Double P1_B;
        public Double P2_B;
        public Double P3_B;
        public Int16 Time_B;

        /// <summary>
        /// Only Date is allocated, as 19 bytes, so it is never null on a new instance. All numeric
        /// fields start at 0.
        /// </summary>
        public KeydataX200()
        {
            Date = new Byte[19];
        }
    }

    /// <summary>
    /// Six unsigned 16-bit settings, each left at 0 by the empty constructor.
    /// </summary>
    public class BraketesterUnits
    {
        public UInt16 Weight; // 6
        public UInt16 BrakeForce; // 7
        public UInt16 Press; // 6
        public UInt16 PedalForce; // 7
        public UInt16 Deceleration; // 7
        public UInt16 Ovality; //7

        public BraketesterUnits()
        {
        }
    }
}
