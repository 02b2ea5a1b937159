/*
 * Maps vehicle class names to the int codes used for them, gives the motorbike-type classes a
 * subset enum whose values are cast from those codes, and lists three choices for a user control's
 * availability. The codes are written partly in hex and partly in decimal, and some names share a
 * code.
 */
namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// Decimal literals fill in the hex run: 50 is 0x32, 60 is 0x3c, 70 is 0x46, 80 is 0x50, 90 is
    /// 0x5a, 100 is 0x64, 110 is 0x6e, 120 is 0x78 and 130 is 0x82.
    /// </summary>
    internal enum VehicleClassesEnum : int
    {
        VKlasseTruck = 0,
        VKlasseTrailer = 1,
        VKlasseTractor = 2,
        VKlasseSemiTrailor = 3,
        VKlasseX010Quadbike = 4,
        /// <summary>
        /// Codes jump from 4 to 0x14 (20), and 5 to 19 have no name.
        /// </summary>
        VKlasseBuss = 0x14,
        VKlasseBilM1 = 0x15,
        VKlasseVareBilN1 = 0x16,
        VKlasseKnallert = 0x17,
        VKlasseMotorCykel = 0x18,
        VKlasseAgriculturalAndForestryTractor = 0x19,
        VKlasseAgriculturalTrailer = 0x1a,
        VKlasseMotorRedskab = 0x1b,
        VKlasseCampingvogn = 0x1c,
        VKlassePaahaengsRedskab = 0x1d,
        VKlasseCar = 0x1e,
        /// <summary>
        /// VKlasseClassIV shares 0x1e with VKlasseCar. For 30, ToString and Enum.GetName give only
        /// one of the two names, and a switch cannot have case labels for both.
        /// </summary>
        VKlasseClassIV = 0x1e,
        VKlasseThreeWheeler2_1 = 0x1f,
        VKlasseThreeWheeler1_2 = 0x20,
        VKlasseCarTruckBusNoPress = 0x21,
        VKlasseTrailerNoPress = 0x22,
        VKlasseSemiTrailerO1 = 0x23,
        VKlasseSemiTrailerO2 = 0x24,
        VKlasseTrailerO1 = 0x25,
        VKlasseTrailerO2 = 0x26,
        VKlasseBlokvogn = 0x27,
        VKlasseClassV = 0x28,
        VKlasseClassVII = 0x29,
        VKlasseCentreAxleDrawbar = 0x2a,
        /// <summary>
        /// 50 is 0x32, so codes 0x2b to 0x31 have no name.
        /// </summary>
        VKlasseTruckN2 = 50,
        VKlasseTruckN3 = 0x33,
        VKlasseTracktorN2 = 0x34,
        VKlasseTracktorN3 = 0x35,
        VKlasseSemiTrailerO3 = 0x36,
        VKlasseSemiTrailerO4 = 0x37,
        VKlasseTrailerO3 = 0x38,
        VKlasseTrailerO4 = 0x39,
        VKlasseCarM2 = 0x3a,
        VKlasseCarM3 = 0x3b,
        VKlasseClassIII = 60,
        VKlasseClassVL = 0x3d,
        /// <summary>
        /// ClassI shares 0x17 with VKlasseKnallert, and ClassII shares 0x18 with VKlasseMotorCykel,
        /// so both also count as members of MotorBikeEnum.
        /// </summary>
        VKlasseClassI = 0x17,
        VKlasseClassII = 0x18,
        VKlasseLilleKnallert = 70,
        VKlasseStorKnallert = 0x47,
        VKlasseMotorCykelPaahaengsvogn = 0x4c,
        VKlasseBlokPaahaengsvogn = 0x4d,
        VKlasseMotordrevetBlokvogn = 0x4e,
        VKlasseMobilkran = 0x4f,
        VKlasseBlokSaettevogn = 80,
        VKlasseMiniBus = 0x51,
        VKlasseDoubleDeckerBus = 0x52,
        VKlasseTaxi = 0x53,
        VKlasseAmbulance = 0x54,
        VKlasseL1e = 0x55,
        VKlasseL2e = 0x56,
        VKlasseL3e = 0x57,
        VKlasseL4e = 0x58,
        VKlasseL5e = 0x59,
        VKlasseL6e = 90,
        VKlasseL7e = 0x5b,
        VKlasseL1 = 0x5c,
        VKlasseL2 = 0x5d,
        VKlasseL3 = 0x5e,
        VKlasseL4 = 0x5f,
        VKlasseL5 = 0x60,
        VKlasseSemiTrailerNoPress = 0x61,
        VKlasseL6 = 0x62,
        VKlasseL7 = 0x63,
        VKlasseInvalid = 100,
        VKlasseCentreAxleDrawbarO1 = 0x65,
        VKlasseCentreAxleDrawbarO2 = 0x66,
        VKlasseCentreAxleDrawbarO3 = 0x67,
        VKlasseCentreAxleDrawbarO4 = 0x68,
        VKlasseAgriculturalTowedMachine = 0x69,
        VKlasseOther = 0x6a,
        VKlasseMachine = 0x6b,
        VKlasse4wDrive = 0x6c,
        VKlasseBlokvognsDolly = 0x6d,
        VKlasseBlokvognsModul = 110,
        VKlasseAgriculturalVehicle = 0x6f,
        VKlasseTrackedVehicle = 0x70,
        VKlasseQuadBike = 0x71,
        VKlasseHarvester = 0x72,
        VKlasseNotSelected = 0x73,
        VKlasseFuelTanker = 0x74,
        VKlasseThreeWheeler = 0x75,
        VKlasseR1a = 0x76,
        VKlasseR1b = 0x77,
        VKlasseR2a = 120,
        VKlasseR2b = 0x79,
        VKlasseR3a = 0x7a,
        VKlasseR3b = 0x7b,
        VKlasseR4a = 0x7c,
        VKlasseR4b = 0x7d,
        VKlasseS1a = 0x7e,
        VKlasseS1b = 0x7f,
        VKlasseS2a = 0x80,
        VKlasseS2b = 0x81,
        VKlasseDollyO4 = 130,
        VKlasseLinkTrailerO4 = 0x83,
        VKlasseAgriculturalCenterAxle = 0x84,
        VKlasseAgriculturalDrawbarUnbalanced = 0x85
    }

    /// <summary>
    /// Each member is cast from VehicleClassesEnum, so a code changed there changes here too.
    /// Enum.IsDefined(typeof(MotorBikeEnum), code) tests whether a class code is in this set.
    /// </summary>
    internal enum MotorBikeEnum : int
    {
        VklasseKnallert = (int)VehicleClassesEnum.VKlasseKnallert,
        VKlasseMotorCykel = (int)VehicleClassesEnum.VKlasseMotorCykel,
        VklasseLilleKnallert = (int)VehicleClassesEnum.VKlasseLilleKnallert,
        VklasseStorKnallert = (int)VehicleClassesEnum.VKlasseStorKnallert,
        VKlasseL1e = (int)VehicleClassesEnum.VKlasseL1e,
        VKlasseL3e = (int)VehicleClassesEnum.VKlasseL3e,
        VKlasseL4e = (int)VehicleClassesEnum.VKlasseL4e,
        VKlasseL5e = (int)VehicleClassesEnum.VKlasseL5e,
        VKlasseL6e = (int)VehicleClassesEnum.VKlasseL6e,
        VKlasseL7e = (int)VehicleClassesEnum.VKlasseL7e,
        VKlasseL1 = (int)VehicleClassesEnum.VKlasseL1,
        VKlasseL2 = (int)VehicleClassesEnum.VKlasseL2,
        VKlasseL3 = (int)VehicleClassesEnum.VKlasseL3,
        VKlasseL4 = (int)VehicleClassesEnum.VKlasseL4,
        VKlasseL5 = (int)VehicleClassesEnum.VKlasseL5,
        VKlasseSemiTrailerNoPress = (int)VehicleClassesEnum.VKlasseSemiTrailerNoPress,
        VKlasseL6 = (int)VehicleClassesEnum.VKlasseL6,
        VKlasseL7 = (int)VehicleClassesEnum.VKlasseL7
    }

    /// <summary>
    /// Enable is zero, the default value.
    /// </summary>
    public enum UserControlAvailability
    {
        Enable, Disable, Unchange
    }
}
