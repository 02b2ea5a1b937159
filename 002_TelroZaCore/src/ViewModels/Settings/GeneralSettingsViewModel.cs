/*
 * Backs the general settings page: its properties read and write the shared TSettings object
 * directly and raise change notifications. Two flags derived from settings, EnableForEdit and
 * ManualNetworkSelected, are recomputed whenever the lane or network name changes and once in the
 * constructor. Commands cover Wi-Fi list refresh, reset to defaults, backup and restore,
 * navigation to other pages and copying the local IP into the lane settings. OBD settings are
 * loaded when the page appears and saved when it disappears.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using TelroZa.Core.Enums;

namespace TelroZa.Core.ViewModels.Settings
{
    public class GeneralSettingsViewModel : SettingsBaseViewModel
    {
        private readonly ILanManager lanManager;
        private bool enableForEdit;
        private bool wifiPasswordEnabled;
        private bool manualNetworkSelected;
        private ISystemManagement systemManagement;

        private IDialogMessageService dialogMessageService;
        private IDataService dataService;

        public ICommand ResetToDefaultCommand { get; set; }
        public ICommand RenameBluetoothTesterCommand { get; set; }
        public ICommand SelectLocalAdminCommand { get; set; }
        public ICommand BackupCreateCommand { get; set; }
        public ICommand BackupRestoreCommand { get; set; }
        public ICommand CopyLocalToHostCommand { get; set; }
        public ICommand RefreshWifiListCommand { get; set; }
        public ICommand CheckAppPermissionsCommand { get; set; }

        public string Icon => "BasicSettings.png";

        public string LocalIPAddress
        {
            get { return lanManager.AssignedIp(); }
        }
        public int Lane
        {
            get { return Settings.Lane; }
            set
            {
                // An equal value is ignored, so neither notification nor flag update happens; a
                // new lane unlocks editing only when it is 0.
                if (value != Settings.Lane)
                {
                    Settings.Lane = value;
                    OnPropertyChanged(nameof(Lane));
                    EnableForEdit = value == 0;
                }
            }
        }
        public string LaneName
        {
            get { return Settings.LaneName; }
            set
            {
                if (value != Settings.LaneName)
                {
                    Settings.LaneName = value;
                    OnPropertyChanged(nameof(LaneName));
                    // EnableForEdit is re-derived from the current lane, so only lane 0 keeps
                    // editing unlocked.
                    EnableForEdit = Settings.Lane == 0;
                }
            }
        }

        public bool EnableForEdit
        {
            get { return enableForEdit; }
            set
            {
                if (value != enableForEdit)
                {
                    enableForEdit = value;
                    OnPropertyChanged(nameof(EnableForEdit));
                }
            }
        }
        public bool WifiPasswordEnabled
        {
            get { return wifiPasswordEnabled; }
            set
            {
                if (wifiPasswordEnabled != value)
                {
                    wifiPasswordEnabled = value;
                    OnPropertyChanged(nameof(WifiPasswordEnabled));
                }
            }
        }
        public string NetworkName
        {
            get { return Settings.NetworkName; }
            set
            {
                if (Settings.NetworkName != value)
                {
                    Settings.NetworkName = value;
                    OnPropertyChanged(nameof(NetworkName));
                    // Only the exact string "Manual" marks a manual network, and the comparison is
                    // case sensitive.
                    ManualNetworkSelected = value == "Manual";
                }
            }
        }
        public bool ManualNetworkSelected
        {
            get { return manualNetworkSelected; }
            set
            {
                if (manualNetworkSelected != value)
                {
                    manualNetworkSelected = value;
                    OnPropertyChanged(nameof(ManualNetworkSelected));
                    // WiFiNetworks is raised too, so the bound list re-reads its source whenever
                    // manual mode toggles.
                    OnPropertyChanged(nameof(WiFiNetworks));
                }
            }
        }
        public List<string> WiFiNetworks
        {
            // Returns the settings object's list itself; changes reach the view only through
            // explicit notifications such as the one in RefreshWifiList.
            get { return Settings.WiFiNetworks; }
        }
        public string WiFiNetworkName
        {
            get { return Settings.WiFiNetworkName; }
            set
            {
                if (Settings.WiFiNetworkName != value)
                {
                    Settings.WiFiNetworkName = value;
                    OnPropertyChanged(nameof(WiFiNetworkName));
                }
            }
        }

        public int SerialNoGridHeight { get; set; }

        public GeneralSettingsViewModel(ILanManager lanManager, TSettings settings, ICommunicationHost commHost,ISystemManagement systemManagement,IDialogMessageService dialogMessageService, IDataService dataService)
            : base(settings, commHost)
        {
            this.lanManager = lanManager;
            this.systemManagement = systemManagement;
            this.dialogMessageService = dialogMessageService;
            this.dataService = dataService;

            ResetToDefaultCommand = new RelayCommand(ResetToDefault);
            RenameBluetoothTesterCommand = new RelayCommand(RenameBluetoothTester);
            CheckAppPermissionsCommand = new RelayCommand(CheckAppPermissions);
            SelectLocalAdminCommand = new RelayCommand(SelectLocalAdmin);
            BackupCreateCommand = new RelayCommand(BackupCreate);
            BackupRestoreCommand = new RelayCommand(BackupRestore);
            CopyLocalToHostCommand = new RelayCommand(CopyLocalToHost);
            RefreshWifiListCommand = new RelayCommand(RefreshWifiList);
            PageTitle = "_General";

            // The Lane and NetworkName setters update these flags only on change, so both are
            // seeded here from the stored values.
            EnableForEdit = this.Settings.Lane == 0;
            ManualNetworkSelected = Settings.NetworkName == "Manual";
        }

        private void RefreshWifiList()
        {
            // Runs on a separate task so the command returns at once; because the lambda is async,
            // the task StartNew returns completes at the first await.
            Task.Factory.StartNew(async () =>
            {
                await Settings.RefreshWifiListAsync();
                // The list is re-announced only after the refresh completes, and the user is told
                // afterwards.
                OnPropertyChanged(nameof(WiFiNetworks));
                await LocatorService.DialogMessage.ShowAsync("", LanguageManager.Translate(key: "_wiFiUpdated"));
            });
        }
        private async void ResetToDefault()
        {
            Dictionary<string, System.Action> optionAndActions = new Dictionary<string, System.Action>();
            // The OK action runs in this order: mark setup as coming from the PC, ask the host for
            // setup, wipe the settings and all databases, tell the user, then close the app; this
            // path never returns to the page.
            optionAndActions.Add("_OK", async () =>
            {
                Settings.SetupFromPC = true;
                CommHost.RequestSetup();
                Settings.ClearSettings();
                dataService.DeleteDatabaseAll();
                await LocatorService.DialogMessage.ShowAsync("", "App will close");
                systemManagement.CloseApp();
            });
            // Cancel does nothing, leaving every setting as it is.
            optionAndActions.Add("_Cancel", () =>
            {
            });
            await dialogMessageService.ShowAsync("Reset settings", "Do you really want to reset ALL settings?", optionAndActions);
        }

        private void CheckAppPermissions()
        {            
            systemManagement.CheckAppPermissions();
        }

        private void RenameBluetoothTester()
        {
            // Tablets open the rename page as a modal window; other devices get a dialog.
            LocatorService.Navigation.Navigate<IRenameBTTesterViewModel>(AppControl.Device==Core.AppControl.DeviceType.Tablet?WindowType.ModalWindow: WindowType.Dialog);
        }
        private void SelectLocalAdmin()
        {
            LocatorService.Navigation.Navigate<UserSelectionViewModel>();
        }
        private async void BackupCreate()
        {
            Settings.CreateBackup();
            await LocatorService.DialogMessage.ShowAsync(PageTitle, LanguageManager.Translate(key: "_BackupSetCreated"));
        }
        private async void BackupRestore()
        {
            // With no backup selected, BackupItem is null and a null name is passed on.
            Settings.RestoreSettingsFromBackup(Settings.BackupItem?.BackupName);
            await LocatorService.DialogMessage.ShowAsync(PageTitle, AppControl.Translate("_ChangeRequiresRestart"));
        }
        private void CopyLocalToHost()
        {
            // Same lane 0 rule as EnableForEdit; on other lanes LaneIP is left unchanged.
            if (Settings.Lane == 0)
            {
                Settings.LaneIP = LocalIPAddress;
            }
        }

        public override async void OnAppearing()
        {
            Settings.LoadOBD();
            // Allows 50 units per serial number pair, e.g. three pairs give 150; the auto property
            // raises nothing itself, hence the explicit notification.
            SerialNoGridHeight = Settings.SerialNoKeyPairs.Count * 50;
            OnPropertyChanged(nameof(SerialNoGridHeight));
            return;
        }

        public override void OnDisappearing()
        {
            // Saves the OBD settings loaded in OnAppearing, so changes made on the page are kept
            // when it is left.
            Settings.SaveOBD();
        }
    }
}
