/*
 * Smoke test contract that extends IEmissionViewModel. It builds and edits a list of SmokeItem
 * tests, tracks the current one, exposes regex patterns for numeric input, and offers zero-K
 * registration flags and a K-to-opacity conversion.
 */
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Base;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface ISmokeViewModel : IEmissionViewModel
    {
        void Initialize();
        SmokeItem AddNewSmokeTest();
        void RemoveLastTest();
        /// <summary>
        /// Returns an item built from explicit integer readings, unlike AddNewSmokeTest, which
        /// takes no arguments.
        /// </summary>
        SmokeItem AddTest(int kValue, int opacity, int oilTemp, int rpmMin, int rpmMax, int accTime);
        bool CanAddNewSmokeTest();
        SmokeItem CurrentTest { get; set; }
        bool HasChanges { get; }
        bool AccelerationReceived { get; set; }
        bool IsEditEnabled { get; set; }
        bool IsTestListVisible { get; }
        string NoDecimalPointRegex { get; }
        string OnlyOneDecimalPointRegex { get; }
        Task SaveAndSendSmoke();
        ObservableCollection<SmokeItem> TestList { get; }
        double TypeSpec { get; set; }
        byte SmokeVersion { get; }
        double InitializationProgress { get; set; }
        bool GuidedMode { get; }
        /// <summary>
        /// Converts a K value to an opacity, both as doubles.
        /// </summary>
        double KToOpacity(double k);
        bool PotentiallyAllowZeroKRegistration { get; set; }
        bool AllowZeroKRegistration { get; set; }
        string RegZeroProgressText { get; set; }
        bool RegisterZeroK { get; set; }  
    }
}
