/*
 * Adds nothing to X200BrakeTestViewModel; it reuses the base view model's behaviour under the
 * IX200BrakeTestViewModel2 interface.
 */
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Settings;

namespace TelroZa.Core.ViewModels
{
    public class X200BrakeTestViewModel2 : X200BrakeTestViewModel, IX200BrakeTestViewModel2
    {
        /// <summary>
        /// Passes all five dependencies unchanged and in the same order to the base constructor.
        /// </summary>
        public X200BrakeTestViewModel2(IDataService dataService, INavigationService navigationService, ISettingsMenuHandler settingsMenuHandler, TSettings settings, PrintViewModelX200 printViewModel)
            : base(dataService, navigationService, settingsMenuHandler, settings, printViewModel)
        {
        }
    }
}
