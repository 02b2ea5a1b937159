using System.Buffers.Binary;
using System.Collections.Concurrent;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using Xamarin.Essentials;

namespace TelroZa.Core
{
    /// <summary>
    /// Numbers are assigned explicitly and not in declaration order, so a new state needs an unused
    /// number. The values, not the names, are what other code compares.
    /// </summary>
    public enum GuideStates
    {
        G_SL = 0,       //Start venstre
        G_SR = 1,       //Start højre
        G_SLR = 2,      //Start lige
        G_SBIND = 5,    //Binding under start måling
        G_STOOVAL = 6,    //For stor spredning under start måling
        G_SOVAL = 7,    //For hurtig under start måling
        G_STOLOCK = 8,    //For hård bremsning under startmåling
        G_SREG = 9,     //Registrer målinger
        G_PL = 10,     //Parkering venstre
        G_PR = 11,     //Parkering højre
        G_PLR = 12,     //Parkering lige
        G_PLR_Progress = 13,
        G_PL_Progress = 14,
        G_PR_Progress = 15,
        G_P_RunRollers = 16,
        G_PAPPLY = 17,  //Parkering aktiv bremsning (Afventer pres)
        G_PTOLOCK = 18,  //Hjulene bliver ved med at rotere efter aktiv bremsning
        G_PREG = 19,    //Registrer målinger
        G_EL = 20,
        G_ER = 21,
        G_ELR = 22,
        G_ETOLOCK = 28, //tilspændning til maks
        G_EREG = 29,    //Last < 120 kg => tilspændning registrering
        G_TOTAL = 30,    //Måle status
        G_MOT = 43, // E-bremse forkert montering
        G_DRIVEON = 40, // Disse 3 nødvendig til trailertestmodul
        G_WGHT = 41,
        G_CENTRALIZING = 42,
        G_NONE = 99, // Ingen aktuel

        //Nødvendig for at kunne lave rev - skal ligge på samme placering som i viewer
        G_SLRev = 50, //Start venstre rev
        G_SRRev = 51, //Start højre rev
        G_PLRev = 52, //Parkering venstre rev
        G_PRRev = 53, //Parkering højre rev
        G_ELRev = 54, //E-Bremse venstre rev
        G_ERRev = 55, //E-Bremse højre rev
        //Nye stadier til test med trailermodul

        G_CentralizingAwaitingStart = 75,
        G_DriveForwardOut = 77,
        G_DriveForwardIn = 78,
        G_MOTInCorrect = 79,
        G_RegisterWeight = 80,

        /// <summary>
        /// These states are also not listed in numeric order, for example 81 sits between 58 and
        /// 60. 76 is not used by any state.
        /// </summary>
        G_StartRollers = 56,                    // 56
        G_Centralise = 57,                      // 57
        G_ApplyToMax = 58,                      // 58
        G_WaitFor2ndWheelToLock = 81,           // 81
        G_CheckForBind = 60,                      // 60
        G_ApplyBrake2ndTime = 61,               // 61
        G_RegistrerOrRestart = 59,              // 59
        G_VisualBrakeCheck = 62,                // 62
        G_ReduseBrake = 63,                     // 63
        G_CheckForDecrease = 64,                // 64
        G_DriveOut = 65,                        // 65
        G_RegisterTotal = 66,                   // 66
        G_Restart = 82,                   // 82
        G_RegistrerOrRestart1Time = 83,                   // 83
        G_UserAbortState = 67,                  // 67
        G_UserAbortTest = 68,                   // 68
        G_TestDone = 69,                        // 69
        G_StartLeftRev = 70,                    // 70
        G_StartRightRev = 71,                   // 71
        G_BothNotInRollers = 72,                // 72
        G_OnlyOneWheel = 73,                    // 73
        G_TimeOut = 74,                         // 74
        G_ParkingWaitFor2ndWheelToLock = 84,
        G_ParkingApplyToMax = 85,
        G_ErrorStateDone = 86,



    }
    /// <summary>
    /// Values are explicit and skip 41 and 42. Existing numbers must not be reassigned.
    /// </summary>
    public enum Customers
    {
        AInspektion = 1,
        CYSATIX = 2,
        Vosa = 3,
        XTB = 4,
        NZ = 5,
        DK = 6,
        ATLUK = 7,
        FranceInspection = 8,
        Ireland = 9,
        NZPolice = 10,
        MOTUK = 11,
        UKPrivate = 12,
        Belgium = 13,
        HongKong = 14,
        NZTimeSheets = 15,
        LITHUANIA = 16,
        BrakeTest = 17,
        ASB = 18,
        UKSafetyInspection = 19,
        RBTX010 = 20,
        Vietnam = 21,
        RussianInspection = 22,
        Turkey = 23,
        RBTSweden = 24,
        Switzerland = 25,
        UKPrivateATLX200 = 26,
        GermanyPrivateWorkshops = 27,
        FrancePrivateWorkshop = 28,
        RussiaPrivateWorkshops = 29,
        SwedishCarInspections = 30,
        AustraliaPrivateWorkshops = 31,
        AustraliaInspection = 32,
        EUInspection = 33,
        DubaiGalrebex = 34,
        NorwayPrivateWorkshops = 35,
        PeruInspection = 36,
        PolishInspection = 37,
        GalbeRio = 38,
        LanviLin = 39,
        DubaiInspectionTordazo = 40,
        DubaiInspectionLanvoza = 43,
        DubaiInspectionZENNOZA = 44,
        GhanaInspection = 45,
        AbauDhabiInspectioniCALTEVEX = 46,
        QatarInspection = 47,
        AustInspectionNationalHeavyVehicle = 48,
        LornerenUK = 49,
        FenbeliaTestingCenter = 50,
        EthiopiaInspection = 51,
    }
	/// <summary>
	/// These numbers are Extra keys, the same ids read into QueueObject.Extra.
	/// </summary>
	public enum ExtraID : int
	{
		MinRPM = 762,
		MaxRPM = 761,
		OilTemp = 760
	}
	public enum Emission : int
	{
		HasTurbo = 79,
		HasKatalysator = 80,
		ParticulateFilter = 127,
		FirstRegPre2003 = 128,
		FuelType = 68
	}

	public enum Fueltype
	{
		NONE = 0,
		BENZIN = 1,
		DIESEL = 2,
		GAS = 3,
		EL = 4,
		BENZIN_GAS = 5,
		BRINT = 6,
		BENZIN_EL = 7,
		BENZIN_BRINT = 8,
		DIESEL_GAS = 9,
		DIESEL_EL = 10,
		DIESEL_BRINT = 11,
		GAS_EL = 12,
		GAS_BRINT = 13,
		EL_BRINT = 14,
	}
    public enum Headlight
    {
        HeadLampType = 53,
    }
    /// <summary>
    /// The last three names are aliases with the same values. Enum.ToString on 5, 3 or 7 may return
    /// either name, and a switch cannot list both names of a pair as separate cases.
    /// </summary>
    public enum FieldType
	{
		NumText = 1,
		AlfaText = 2,
		DateField = 3,
		DecimalText = 4,
        CheckBoxField = 5,
		StandardFault = 6,
		DropDown = 7,
        DropDownEdit = 8,
        MemoText = 9,
        // The names the field page uses for the check box, the date picker and the drop-down list.
        Checkbox = CheckBoxField,
        DateTime = DateField,
        DropDownItem = DropDown
	}

	/// <summary>
	/// With default sequential layout, IrNum is aligned to 2 bytes, so the struct takes 4 bytes
	/// rather than 3.
	/// </summary>
	public struct IR_Command
	{
		public byte IrCmd;
		public ushort IrNum;
	}
}
