/*
 * Settings page for the brake test that adds only its own title to the base settings page.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Settings;

namespace TelroZa.Core.ViewModels.Settings
{
    public class TestSettingsViewModel : SettingsBaseViewModel
    {

        public TestSettingsViewModel(TSettings settings, ICommunicationHost commHost = null) : base(settings, commHost)
        {
            PageTitle = "_BrakeTest";
        }
    }
}
