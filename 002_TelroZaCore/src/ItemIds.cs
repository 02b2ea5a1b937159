/*
 * Numeric ids for item fields, tests, item types and menu pages. PreID copies the four
 * PredefinedIndex values, then lays field ids out in blocks: vehicle fields from 1065, customer
 * fields 2065 to 2075, test fields from 3065. Most vehicle ids are chained as the previous member
 * plus one, so inserting a member into the chain shifts every later id.
 */
using System;
using TelroZa.Core.Helpers;

namespace TelroZa.Core
{
    public enum PredefinedIndex
    {
        GUID = 1,
        VehicleClass = 2,
        TestTemplateID = 3,
        LastIdx = 4
    }

    /// <summary>
    /// This are all predefined index
    /// </summary>
    public enum PreID
    {
        /// <summary>
        /// Each of the first four copies a PredefinedIndex value, so PreID.GUID is 1 and the two
        /// enums convert by a plain cast.
        /// </summary>
        GUID = PredefinedIndex.GUID,	//1
        VehicleClass = PredefinedIndex.VehicleClass,
        TestTemplateID = PredefinedIndex.TestTemplateID,
        LastIdx = PredefinedIndex.LastIdx,
        /// <summary>
        /// Start of the chained vehicle block: Make 1066, Model 1067, FuelType 1068, VIN 1069.
        /// </summary>
        RegNo = 1065,
        Make = RegNo + 1,
        Model = Make + 1,
        FuelType = Model + 1,
        VIN = FuelType + 1,
        Year = VIN + 1,
        Colour = Year + 1,
        MVA = Colour + 1,
        MATY = MVA + 1,
        EMERGENCYSYS = MATY + 1,
        PARKINGSYS = EMERGENCYSYS + 1,
        SERVICESYS = PARKINGSYS + 1,
        Reg1Date = SERVICESYS + 1,
        Nationality = Reg1Date + 1,
        HasTurbo = Nationality + 1,
        HasKatalysator = HasTurbo + 1,
        StamNo = HasKatalysator + 1,
        /// <summary>
        /// DAW1 to DAW6 take 1082 to 1087.
        /// </summary>
        DAW1 = StamNo + 1,
        DAW2 = DAW1 + 1,
        DAW3 = DAW2 + 1,
        DAW4 = DAW3 + 1,
        DAW5 = DAW4 + 1,
        DAW6 = DAW5 + 1,
        ABS = DAW6 + 1,
        ALB = ABS + 1,
        EBS = ALB + 1,
        LiftedAxles = EBS + 1,
        BodyType = LiftedAxles + 1,
        VehicleCat = BodyType + 1,
        Axles = VehicleCat + 1,
        Fleet = Axles + 1,
        TypeApproval = Fleet + 1,
        /// <summary>
        /// Adds 2, so TypeApproval is 1096, Type is 1098, and 1097 has no member.
        /// </summary>
        Type = TypeApproval + 2,
        StiffSuspension = Type + 1,
        EngineNo = StiffSuspension + 1,
        GVW = EngineNo + 1,
        TAW = GVW + 1,
        ULW = TAW + 1,
        ContryReg1Date = ULW + 1,
        NewVehicle = ContryReg1Date + 1,
        Origin = NewVehicle + 1,
        BrakeType = Origin + 1,
        GTW = BrakeType + 1,
        CatalystType = GTW + 1,
        MotorVolume = CatalystType + 1,
        FrameNo = MotorVolume + 1,
        BodyNo = FrameNo + 1,
        GearMotorNo = BodyNo + 1,
        ServiceShouldBeTested = GearMotorNo + 1,
        TTW = ServiceShouldBeTested + 1,
        /// <summary>
        /// AxleGroup1 to AxleGroup5 take 1116 to 1120.
        /// </summary>
        AxleGroup1 = TTW + 1,
        AxleGroup2 = AxleGroup1 + 1,
        AxleGroup3 = AxleGroup2 + 1,
        AxleGroup4 = AxleGroup3 + 1,
        AxleGroup5 = AxleGroup4 + 1,
        EquipmentModel = AxleGroup5 + 1,
        PlateCode = EquipmentModel + 1,
        ServicePassFail = PlateCode + 1,
        ParkingPassFail = ServicePassFail + 1,

        AECS = ParkingPassFail + 1,
        AbsorptionCoefficientThreshold = AECS + 1,
        /// <summary>
        /// A fixed 1053, below RegNo; ParticulateFilter chains from AbsorptionCoefficientThreshold
        /// (1126), not from this member, so it is 1127 and the chain is unbroken.
        /// </summary>
        HeadLampType = 1053,

        ParticulateFilter = AbsorptionCoefficientThreshold + 1,
        /// <summary>
        /// Last chained id, 1128; a field chained after it would get 1129.
        /// </summary>
        FirstRegPre2003 = ParticulateFilter + 1,

        /// <summary>
        /// Customer block with fixed values 2065 to 2075, exactly 1000 above RegNo.
        /// </summary>
        FName = 2065,
        LName = 2066,
        Company = 2067,
        Address = 2068,
        Zip = 2069,
        City = 2070,
        Tel = 2071,
        Fax = 2072,
        Email = 2073,
        Insurance = 2074,
        Address2 = 2075,

        /// <summary>
        /// Test fields use fixed values from 3065; PRE_Mainteinance takes 3081 and TestMap jumps
        /// to 3084, leaving 3082 and 3083 unused.
        /// </summary>
        Mileage = 3065,
        FuelLevel = 3066,
        Operator = 3067,
        ProtocolNo = 3068,
        BookingNo = 3069,
        Prints = 3070,
        BookingDate = 3071,
        BookingTime = 3072,
        GuidProduct = 3073,
        GuidLane = 3074,
        Paid = 3075,
        SerialNo = 3076,
        TestType = 3077,
        TestSubType = 3078,
        TestResult = 3079,
        Conditions = 3080,
        /// <summary>
        /// The maintenance field, whose value is an extra value of the test item.
        /// </summary>
        PRE_Mainteinance = 3081,

        TestMap = 3084,

        /// <summary>
        /// The fuel type and lane fields by the names the visual inspection uses for them.
        /// </summary>
        PRE_FUELTYPE = FuelType,
        /// <summary>
        /// Aliases share values (PRE_FUELTYPE is 1068, PRE_LANE is 3074), so ToString on such a
        /// value may return either name.
        /// </summary>
        PRE_LANE = GuidLane
    }

    /// <summary>
    /// Test ids 0 to 24 in order, with Visual1 to Visual10 at 5 to 14.
    /// </summary>
    public enum TestID
    {
        BT = 0,
        HeadLight = 1,
        Smoke = 2,
        Gas = 3,
        Noise = 4,
        Visual1 = 5,
        Visual2 = 6,
        Visual3 = 7,
        Visual4 = 8,
        Visual5 = 9,
        Visual6 = 10,
        Visual7 = 11,
        Visual8 = 12,
        Visual9 = 13,
        Visual10 = 14,
        TyreLoadIndex = 15,
        Speed = 16,
        TyrePressures = 17,
        TreadWear = 18,
        Weight = 19,
        Suspension = 20,
        OBD = 21,
        Sideslip = 22,
        Tint = 23,
        Tachograph = 24,
    }

    public enum ItemType
    {
        VehicleInfo = 101, 
        CostumerInfo = 102,
        TestInfo = 103,
        VehicleAccessories = 104,
        FaultItem = 105,
        /// <summary>
        /// Text items, plain and checked by a regular expression, follow the fault item, so the
        /// range TextItem to RegextTextItem holds no fault item.
        /// </summary>
        TextItem = 106,
        RegextTextItem = 107
    }

    /// <summary>
    /// Only the first value is explicit, so StartPage is 1, QueuePage 2 and SubProductPage 38;
    /// reordering members changes their numbers.
    /// </summary>
    public enum MenuPage
    {
        MenuPage=0,
        StartPage,
        QueuePage,
        SelectTestPage,
        GuideTreePage,
        NormTreePage,
        EditItemPage,
        FaultPage,
        WhereTextPage,
        WhereGraphicPage,
        ReasonPage,
        CommentsPage,
        ItemInputPage,
        ResultPage,
        BasicSetupPage,
        BTSelectPage,
        GasPage,
        SmokePage,
        NoisePage,
        LightPage,
        SearchPage,
        EndtestPage,
        InfoPage,
        BTSetupPage,
        TyreLoadIndexPage,
        PicturePage,
        ToolsPage,
        PrintPage,
        SpeedPage,
        OBDPage,
        RemotePage,
        InputPage,
        DisplayPage,
        GraphPage,
        SuspensionPage,
        SideslipPage,
        BFResultPage,
        HWConfigPage,
        SubProductPage
    }
}
