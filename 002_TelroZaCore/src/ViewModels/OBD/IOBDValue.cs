using System.ComponentModel;

namespace TelroZa.Core.ViewModels.OBD
{
    /// <summary>
    /// The values do not run in sequence. MIL, SerialNo, Protocol and DTC take 101 to 104, while
    /// the rest use 0 and 2 to 9. Values must stay as they are if stored.
    /// </summary>
    public enum OBDValueEnum
    {
        Vin = 0,
        MIL = 101,
        TotalFuel = 2,
        TotalDistance = 3,
        TotalFuelChargeDepleting = 4,
        TotalFuelChargeIncreasing = 5,
        TotalDistanceEngineOff = 6,
        TotalDistanceEngineOn = 7,
        TotalDistanceChargeIncreasing = 8,
        TotalGridEnergy = 9,
        SerialNo = 102,
        Protocol = 103,
        DTC = 104,
    }

    /// <summary>
    /// undefined is 0, so a default instance means no answer has been given.
    /// </summary>
    public enum YesNoEnum
    {
        undefined = 0,
        yes = 1,
        no = 2
    }

    // Built once, in TelroZa.Core.Communication.OBD (OBDEnums.cs.cs).
#if DTC_ENUMS_IN_VIEWMODELS_OBD
    public enum DTCCategory
    {
        Powertrain = 0,
        Chassis = 1,
        Body = 2,
        Network = 3
    }
    
    /// <summary>
    /// Each letter has the same number as its DTCCategory, so casting between the two enums keeps
    /// the category.
    /// </summary>
    public enum DTCCategoryCode
    {
        P = 0,
        C = 1,
        B = 2,
        U = 3
    }
#endif

    /// <summary>
    /// A single OBD reading that notifies bindings when it changes.
    /// </summary>
    public interface IOBDValue : INotifyPropertyChanged
    {
        OBDValueEnum Id { get; }
        bool IsVisible { get; set; }
        string Unit { get; set; }
        string DisplayValue { get; }
        /// <summary>
        /// Takes an untyped value, so each implementation has to handle the types it expects.
        /// </summary>
        void SetValue(object val);
        string ToString();
    }
}
