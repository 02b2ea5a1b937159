using System;

namespace TelroZa.Core
{
    /// <summary>
    /// Integer widths follow the field types (byte 1, ushort 2, uint 4 bytes), and the date and
    /// time are kept as separate byte fields; lenght is a ushort, so at most 65535.
    /// </summary>
    public struct KeydataX010
    {
        public byte rec_id;
        public byte rec_id1;
        public ushort lenght;
        public byte type;
        public byte number;
        public uint testantal;
        public uint serial;
        public ushort version;
        public byte vehi_clas;
        public uint startantal;
        public byte aksel;
        public byte tside;
        public byte brake_type;
        public byte status2;
        public byte status1;
        public byte dd;
        public byte mm;
        public byte y100;
        public byte yy;
        public byte hh;
        public byte min;
        public byte sek;
        public ushort vehi_id;
        public ushort calc_weight;
        public ushort weight_left;
        public ushort weight_right;
        public ushort roll_left;
        public ushort roll_right;
        public ushort oval_left;
        public ushort oval_brake_left;
        public ushort oval_right;
        public ushort oval_brake_right;
        public ushort diff_brake_left;
        public ushort diff_brake_right;
        public ushort bf_max_left;
        public ushort bf_max_right;
        public ushort pf_max_left;
        public ushort pf_max_right;
        public ushort bf_diff_left;
        public ushort bf_diff_right;
        public byte first_lock;
        /// <summary>
        /// The only signed integer field in this record, so sideslip can be negative.
        /// </summary>
        public short sideslip;
        public ushort ss_speed;
        public ushort sus_left;
        public ushort sus_right;
        public ushort sus_min_left;
        public ushort sus_min_right;
        public ushort adhe_left;
        public ushort adhe_right;
        public ushort adhe_diff;
        public ushort empty1;
        public ushort empty2;
        public ushort empty3;
        public ushort empty4;
        public byte Checksum;
    }

    /// <summary>
    /// Pairs scaled double values with raw ushort counterparts, such as Bf_left with
    /// Bf_left_NoScale and Weight_left with ns_Weight_left; Pedal_force_NoScale is a double, unlike
    /// the other unscaled fields.
    /// </summary>
    public struct RealtimeX010
    {
        public byte id;
        public byte status1;
        public byte status2;
        public byte status3;
        public byte status4;
        public byte IrCmd;
        public ushort num_val;
        public byte num_type;
        public double Bf_left;
        public double Bf_right;
        public ushort Bf_left_NoScale;
        public ushort Bf_right_NoScale;
        public double Weight_left;
        public double Weight_right;
        public ushort ns_Weight_left;
        public ushort ns_Weight_right;
        public double Pedal_force;
        public double Pedal_force_NoScale;
        public double Oval_left;
        public double Oval_right;
        public ushort Bf_time_tick;
        public ushort Weight_beregn;
        public byte Corridor;
        public byte Control;
        public ushort Sus_static_left;
        public ushort Sus_static_right;
        public ushort Sus_left;
        public ushort Sus_right;
        public ushort Sus_time_tick;
        /// <summary>
        /// Signed, unlike the other integer fields here, so it can be negative.
        /// </summary>
        public short Sideslip;
        public ushort SS_time_tick;
        public ushort SS_speed;
        public ushort Speed_left;
        public ushort Speed_right;
        public ushort BFDifference;
        public ushort Speed;
        public ushort Distance;
        public ushort Target;
        public double Decel;
    }

    /// <summary>
    /// Same field names and order as the Win32 SYSTEMTIME structure, eight 16-bit fields, 16 bytes
    /// in all.
    /// </summary>
    public struct SystemTime
    {
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;
    }

    public struct TFieldTypeRec
    {
        public int TestItemID;
        public int FieldType;
        public int FieldTypeID;
        public string Data;
        public int LengthCom;
        public string Comments;
        public int DropDownID;
        public string TestGuid;
    }

    /// <summary>
    /// Ten GUIDTESTSKABELON strings, then three byte groups, FPOS_, FREQ_ and ORDER_, each with one
    /// entry for each of 22 tests from BT to OBD. Within each group GAS comes before SMOKE, whereas
    /// TestID has Smoke 2 and Gas 3, so field order is not TestID order; Sideslip, Tint and
    /// Tachograph have no fields.
    /// </summary>
    public struct TProduct
    {
        public string GUIDPRODUCT;
        public string PRODUCTNAME;
        public string GUIDTESTSKABELON1;
        public string GUIDTESTSKABELON2;
        public string GUIDTESTSKABELON3;
        public string GUIDTESTSKABELON4;
        public string GUIDTESTSKABELON5;
        public string GUIDTESTSKABELON6;
        public string GUIDTESTSKABELON7;
        public string GUIDTESTSKABELON8;
        public string GUIDTESTSKABELON9;
        public string GUIDTESTSKABELON10;
        public byte FPOS_BT;
        public byte FPOS_HEADLIGHT;
        public byte FPOS_GAS;
        public byte FPOS_SMOKE;
        public byte FPOS_NOISE;
        public byte FPOS_VISUAL1;
        public byte FPOS_VISUAL2;
        public byte FPOS_VISUAL3;
        public byte FPOS_VISUAL4;
        public byte FPOS_VISUAL5;
        public byte FPOS_VISUAL6;
        public byte FPOS_VISUAL7;
        public byte FPOS_VISUAL8;
        public byte FPOS_VISUAL9;
        public byte FPOS_VISUAL10;
        public byte FPOS_TYRELOADINDEX;
        public byte FPOS_SPEED;
        public byte FPOS_TYREPRESSURES;
        public byte FPOS_TREADWEAR;
        public byte FPOS_WEIGHT;
        public byte FPOS_SUSPENSION;
        public byte FPOS_OBD;
        public byte FREQ_BT;
        public byte FREQ_HEADLIGHT;
        public byte FREQ_GAS;
        public byte FREQ_SMOKE;
        public byte FREQ_NOISE;
        public byte FREQ_VISUAL1;
        public byte FREQ_VISUAL2;
        public byte FREQ_VISUAL3;
        public byte FREQ_VISUAL4;
        public byte FREQ_VISUAL5;
        public byte FREQ_VISUAL6;
        public byte FREQ_VISUAL7;
        public byte FREQ_VISUAL8;
        public byte FREQ_VISUAL9;
        public byte FREQ_VISUAL10;
        public byte FREQ_TYRELOADINDEX;
        public byte FREQ_SPEED;
        public byte FREQ_TYREPRESSURES;
        public byte FREQ_TREADWEAR;
        public byte FREQ_WEIGHT;
        public byte FREQ_SUSPENSION;
        public byte FREQ_OBD;
        public byte ORDER_BT;
        public byte ORDER_HEADLIGHT;
        public byte ORDER_GAS;
        public byte ORDER_SMOKE;
        public byte ORDER_NOISE;
        public byte ORDER_VISUAL1;
        public byte ORDER_VISUAL2;
        public byte ORDER_VISUAL3;
        public byte ORDER_VISUAL4;
        public byte ORDER_VISUAL5;
        public byte ORDER_VISUAL6;
        public byte ORDER_VISUAL7;
        public byte ORDER_VISUAL8;
        public byte ORDER_VISUAL9;
        public byte ORDER_VISUAL10;
        public byte ORDER_TYRELOADINDEX;
        public byte ORDER_SPEED;
        public byte ORDER_TYREPRESSURES;
        public byte ORDER_TREADWEAR;
        public byte ORDER_WEIGHT;
        public byte ORDER_SUSPENSION;
        public byte ORDER_OBD;
    }

    /// <summary>
    /// Mixes int ids with string fields; a default record has every string null and every int 0.
    /// </summary>
    public struct TTestRecord
    {
        public int ID;
        public string Description;
        public string Code;
        public int ExistsInGroup;
        public int Place;
        public string ClassGroup;
        public string WhereOnVehicle;
        public string Reason;
        public string Choice;
        public string Faults;
        public string FieldTypes;
        public int Itemtype;
        public int Predefinedfieldid;
        public int TestMeasurement;
    }

    /// <summary>
    /// One flag for each of six test kinds; a default value has all six false.
    /// </summary>
    public struct TestDoneAutoMan
    {
        public bool Smoke;
        public bool Gas;
        public bool Noise;
        public bool Light;
        public bool Speed;
        public bool OBD;
    }

    /// <summary>
    /// Total has type DateTime rather than TimeSpan; a default TestTime has all three at
    /// DateTime.MinValue.
    /// </summary>
    public struct TestTime
    {
        public DateTime Begin;
        public DateTime End;
        public DateTime Total;
    }

    /// <summary>
    /// Ten TestTime slots copied by value, so changing Brake on a copy of a TimeTable leaves the
    /// original unchanged.
    /// </summary>
    public struct TimeTable
    {
        public TestTime Brake;
        public TestTime Suspension;
        public TestTime Emission;
        public TestTime Visual;
        public TestTime Headlight;
        public TestTime Noise;
        public TestTime OBD;
        public TestTime Speed;
        public TestTime Tyreload;
        public TestTime Weight;
    }

    public struct VI_Axle_t
    {
        public int DAW;
        public byte TransmissionBrake;
        public byte Reverse;
        public byte SingleSided;
        public byte MotDif;
        public byte[] ToDo;
        public byte ParkForceSingleSided;
        public float PGar;
    }

    /// <summary>
    /// The Axles count (a byte, 0 to 255) and Axle.Length are separate values; a default map has
    /// Axles 0 and Axle null.
    /// </summary>
    public struct VI_Map_t
    {
        public byte Axles;
        public VI_Axle_t[] Axle;
    }
}
