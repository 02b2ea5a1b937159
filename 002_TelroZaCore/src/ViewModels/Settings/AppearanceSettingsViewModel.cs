using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Settings;

namespace TelroZa.Core.ViewModels.Settings
{
    /// <summary>
    /// Appearance settings page; it adds nothing beyond the base view model except its title.
    /// </summary>
    public class AppearanceSettingsViewModel : SettingsBaseViewModel
    {
        public AppearanceSettingsViewModel(TSettings settings, ICommunicationHost commHost = null) : base(settings, commHost)
        {
            PageTitle = "_Appearance";
        }
    }
}
