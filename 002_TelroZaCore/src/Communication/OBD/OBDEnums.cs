/*
 * Names the OBD command steps, vehicle types, protocol identifiers, OBFCM status codes, command
 * letters, field data formats, bit positions and trouble-code categories, plus shared string
 * constants.
 */
namespace TelroZa.Core.Communication.OBD
{
    public enum OBDCommandType
    {
        Prepare,
        Start,
        DeviceInfo,
        VehicleType,
        ProtocolScan,
        ProtocolScanInProgress,
        ProtocolScanStatus,
        StopCommunication,
        InitCommunication,
        QueryMIL,
        QueryDTC,
        QueryVIN,
        QueryTotal,
        QueryTotalDistance,
        QueryTotalFuel,
        QueryGridEnergy,
        Idle,
        NACK
    }

    /// <summary>
    /// Values start at 0x01, so default(TypeOfVehicle), which is 0, is no named member.
    /// </summary>
    public enum TypeOfVehicle
    {
        Light= 0x01,
        Heavy = 0x02,
        Euro6_Heavy = 0x03
    }

    public enum SupportedProtocolsRequest
    {
        /// <summary>
        /// Scan sets only the top bit, 0x80, and Status is zero.
        /// </summary>
        Scan = 0x80,
        Status = 0x00
    }

    /// <summary>
    /// NONE is zero, the default value, and the protocols follow as 1 to 7.
    /// </summary>
    public enum OBDProtocol
    {
        NONE = 0x00,
        SAE_J1850_PWM = 0x01,
        SAE_J1850_VPW = 0x02,
        ISO9141 = 0x03,
        KEYWORD2000 = 0x04,
        CAN_ISO15765 = 0x05,
        SAE_J1939 = 0x06,
        ISO27145_WWH = 0x07
    }

    public enum OBFCMStatus
    {
        ReqButNo = 0,
        ReqAndYes = 1,
        FirstReg = 2,
        NA = 3,
        NonEU = 4,
        Classic = 5
    }

    /// <summary>
    /// Each value is the ASCII code of the member's letter: A is 0x41, M is 0x4d, Z is 0x5a.
    /// </summary>
    public enum OBDCommandFamily
    {
        A = 0x41,
        F = 0x46,
        M = 0x4d,
        R = 0x52,
        Z = 0x5a,
        T = 0x54
    }

    public enum BaseDataType
    {
        Alphanumeric,
        AlphanumericArray,
        DTCArray,
        DoubleD2,
        DoubleD1,
        Byte4,
        Byte2,
        Octet,
        Bit32,
        SubByte2,
        SubByte,
        Bit
    }

    /// <summary>
    /// Bits are counted from the most significant bit of byte A: value = byte index × 8 + (7 −
    /// bit). So B5 is 1×8+2 = 10 and D0 is 3×8+7 = 31, and NA follows F7 at 41.
    /// </summary>
    public enum BitNumber
    {
        A7 = 0,
        A6 = 1,
        A5 = 2,
        A4 = 3,
        A3 = 4,
        A2 = 5,
        A1 = 6,
        A0 = 7,
        B7 = 8,
        B6 = 9,
        B5 = 10,
        B4 = 11,
        B3 = 12,
        B2 = 13,
        B1 = 14,
        B0 = 15,
        C7 = 16,
        C6 = 17,
        C5 = 18,
        C4 = 19,
        C3 = 20,
        C2 = 21,
        C1 = 22,
        C0 = 23,
        D7 = 24,
        D6 = 25,
        D5 = 26,
        D4 = 27,
        D3 = 28,
        D2 = 29,
        D1 = 30,
        D0 = 31,
        E7 = 32,
        E6 = 33,
        E5 = 34,
        E4 = 35,
        E3 = 36,
        E2 = 37,
        E1 = 38,
        E0 = 39,
        F7 = 40,
        NA = 41
    }

    /// <summary>
    /// The codes 0..3 follow DTCCategory's order (P, C, B, U match Powertrain, Chassis, Body,
    /// Network), so one can be cast to the other.
    /// </summary>
    public enum DTCCategoryCode
    {
        P = 0,
        C = 1,
        B = 2,
        U = 3
    }

    public enum DTCCategory
    {
        Powertrain,
        Chassis,
        Body,
        Network
    }

    public static class OBDConstants
    {
        public const string StringSearchTag = @"{*}";
        public const string StringNotAvailable = "n/a";
        /// <summary>
        /// DebugMode is a const, so its value is fixed at compile time, and every assembly that
        /// reads it must be rebuilt after a change.
        /// </summary>
        public const bool DebugMode = false;
    }
}
