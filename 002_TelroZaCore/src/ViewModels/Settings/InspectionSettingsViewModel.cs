/*
 * Backs the inspection settings page, whose only command asks the communication host for the
 * visual database through RequestVisualDatabase; the host passed to the constructor is the one
 * that command uses.
 */
using TelroZa.Core.Helpers;
using TelroZa.Core.Settings;
using System.Windows.Input;
using TelroZa.Core.Communication.Interfaces;

namespace TelroZa.Core.ViewModels.Settings
{
    public class InspectionSettingsViewModel : SettingsBaseViewModel
    {
        public ICommand DownloadDBCommand { get; set; }

        public string Icon => "_BrakeTest.png";

        public InspectionSettingsViewModel(TSettings settings, ICommunicationHost commHost)
            : base(settings, commHost)
        {
            DownloadDBCommand = new RelayCommand(DownloadDatabase);
            PageTitle = "Inspection";
        }
        private void DownloadDatabase()
        {
            CommHost.RequestVisualDatabase();
        }
    }
}
