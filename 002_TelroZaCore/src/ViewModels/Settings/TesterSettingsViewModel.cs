/*
 * Backs the tester settings page: it copies this device's current IP address into the settings for
 * either the X010 or the X200 tester, opens brake tester selection and stores the X010 serial
 * number. All values go straight into the shared TSettings object.
 */
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Settings
{
    public class TesterSettingsViewModel : SettingsBaseViewModel
    {
        private readonly ILanManager lanManager;
        private INavigationService navigationService;

        public ICommand CopyLocalToMoxaTCPCommand { get; set; }
        public ICommand OpenBrakeTesterSelectionCommand { get; set; }

        public string Icon => "BasicSettings.png";

        public TesterSettingsViewModel(INavigationService navigationService,ILanManager lanManager, TSettings settings, ICommunicationHost commHost = null) : base(settings, commHost)
        {
            this.navigationService = navigationService;
            this.lanManager = lanManager;

            CopyLocalToMoxaTCPCommand = new RelayCommand<string>(CopyLocalToMoxaTCP);
            OpenBrakeTesterSelectionCommand = new RelayCommand(OpenBrakeTesterSelection);
            PageTitle = "_Testers";
        }
        /// <summary>
        /// Read from the LAN manager on each access, so a copy takes the address assigned at that
        /// moment.
        /// </summary>
        private string LocalIPAddress
        {
            get { return lanManager.AssignedIp(); }
        }

        public void CopyLocalToMoxaTCP(string param)
        {
            // Only the exact string "X010" selects the X010 address; any other parameter, null
            // included, writes the X200 address.
            if (param == "X010")
                Settings.MoxaX010IP = LocalIPAddress;
            else
                Settings.MoxaX200IP = LocalIPAddress;
        }
        private async void OpenBrakeTesterSelection()
        {
            // The selection page is always opened for the X010 brake system.
            navigationService.Navigate<BrakeTesterSelectionViewModel>(BrakeSystemIdentifier.X010);
        }
        public void SetX010SRNo(uint srNo)
        {
            Settings.SRNoX010 = srNo;
        }
    }
}
