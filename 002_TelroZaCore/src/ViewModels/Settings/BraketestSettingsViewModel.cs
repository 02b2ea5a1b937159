/*
 * Brake test settings page, which adds only its title key to the shared settings base; the
 * communication host may be left out.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Settings;

namespace TelroZa.Core.ViewModels.Settings
{
    public class BraketestSettingsViewModel : SettingsBaseViewModel
    {
        public BraketestSettingsViewModel(TSettings settings, ICommunicationHost commHost = null) : base(settings, commHost)
        {
            PageTitle = "_BrakeTest";
        }
    }
}
