namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Message numbers received from the lane PC; some are shared with other enums, such as 146
    /// with CommSend and 239 with CommRequest.
    /// </summary>
    public enum CommReceive
    {
        Ack = 6,
        Realtime = 10,
        KeyData = 11,
        Start_Setup = 20,
        Setup_Data = 21,
        Stop_Setup = 22,
        BT_Config = 25,
        Current_Queue = 31,
        DB_Version = 41,
        Current_Vehicle = 51,
        VehicleNotInQueue = 57,
        /// <summary>
        /// 60 matches Request_SubProductStatus, so the request and reply use the same number.
        /// </summary>
        SubProductStatus = 60,
        SelectedSubProduct = 61,
        FaultLog = 63,
        Users = 91,
        Classes = 97,
        Process_KeyData = 100,
        TestStatus = 101,
        GuideData = 110,
        Braketester_Control_Granted = 125,
        Braketester_Control_Denied = 126,
        TachografResult = 146,
        CreateNewVehicleStatus = 149,
        HeadlightLog = 175,
        Target_Speed_Distance = 179,
        X200TestDone = 181,
        Current_QueueFast = 182,
        Too_Many_PDAs = 201,
        Setup = 211,
        Equipment = 212,
        Zones = 218,
        Lanes = 219,
        Equipment_Types = 220,
        InspectionWarning = 231,
        LicenseValidation = 239,
        TyreScan = 240,
        FinalizeStatus = 241,
        PassFailStatus = 242,
        /// <summary>
        /// Reply to Request_HeadlightTester (243), under the same number.
        /// </summary>
        HeadlightTester_Request = 243,
        Req_GlobalComparisonPersonally = 245
    }

    /// <summary>
    /// Request numbers sent to the PC; most replies use different numbers in CommReceive.
    /// </summary>
    public enum CommRequest
    {
        Request_VisualDB_Setup = 23,
        Request_BT_Config = 24,
        Request_Queue = 33,
        Request_DB_Version = 43,
        Request_Vehicle = 56,
        Request_SubProductStatus = 60,
        Request_Users = 93,
        Request_Classes = 99,
        Request_Status = 103,
        Request_Braketester_control = 123,
        Request_Drop_Braketester_control = 127,
        Request_Targets = 178,
        Request_Basic_Setup = 213,
        Request_Zones = 214,
        Request_Lanes = 215,
        Request_Equipment_Types = 216,
        Request_Equipment = 217,
        Request_Time = 221,
        Request_InspectionWarningResult = 233,
        RequestPrintSelectedReport = 235,
        Request_LicenseValidation = 238,
        Request_AndroidLicenseValidation = 239,
        Request_HandheldSigmaVision = 240,
        Request_HeadlightTester = 243,
        /// <summary>
        /// Frame types of the link itself: ACK (6), NACK (15) and Done (7, echoing the confirmed
        /// run number) are never acknowledged; the same numbers are in CommSend.
        /// </summary>
        Ack = 6,
        Done = 7,
        Nack = 15,
        ElectricalLockDetected = 12,
        /// <summary>
        /// Frame type of a command to the brake tester's box (SendCommand); logged under this.
        /// </summary>
        CommandToFlexBox = 1,
        /// <summary>
        /// Command byte of SendCommand that is not logged.
        /// </summary>
        Music = 64,
        /// <summary>
        /// The test status slots sent by SetStatus; the same number as CommSend.Set_Status.
        /// </summary>
        Status = 106
    }

    /// <summary>
    /// Message numbers the app sends; FaultLog is 64 here but 63 in CommReceive.
    /// </summary>
    public enum CommSend
    {
        Check_Connected = 4,
        Search_Vehicle = 53,
        Create_Vehicle = 55,
        SelectedSubProduct = 61,
        FaultLog = 64,
        Signature = 84,
        Set_Status = 106,
        X010_BrakeData = 132,
        X010_SuspensionData = 133,
        X200_BrakeData = 140,
        gasLog = 144,
        liquefiedPetroleumGasLog = 145,
        TachografResult = 146,
        TryCreateNewVehicle = 148,
        smokeTestMessageType = 154,
        NOISE_LOG = 164,
        HeadLightLog = 175,
        SpeedLog = 184,
        EOBD = 185,
        Change_Predefined = 194,
        Change_Extra = 195,
        VehicleLogOnTime = 223,
        VehicleSelected = 237,
        TintTestResult = 244,
        Acknowledge = 6,
        Done = 7,
        NotAcknowledge = 15,
        /// <summary>
        /// The gas result for the TB3002 layout: the gas log messages 144 and 145 (LPG).
        /// </summary>
        Cfg_Gas_TB3002 = 144,
        Cfg_Gas_TB3002_LPG = 145
    }
}
