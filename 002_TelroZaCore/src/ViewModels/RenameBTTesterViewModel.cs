/*
 * Renames a paired Bluetooth tester. It lists the paired devices, lets the user pick one with a
 * tester type and lane, and sends the rename through that device's own RenameDevice call.
 * Refreshes fetch the names on a thread-pool task and hand the rebuilt list back to the dispatcher
 * through UpdateList and RefreshCompleted. After a successful rename, a 5-second timer keeps
 * refreshing until a paired device with the expected new display name appears, or until no device
 * is current. The window type (master, detail or undefined) decides which panes are visible, and
 * choosing a device in master mode navigates to the detail view.
 */
using CommonServiceLocator;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Enums;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class RenameBTTesterViewModel : ViewModelBase, IRenameBTTesterViewModel
    {


        private IDataService dataService;
        private BluetoothDeviceList deviceList;
        private bool renameResult;

        private RenameStatus status;
        private string PendingNewDisplayName = "";
        private bool RefreshNeeded;
        bool isDiscoverable = true;
        private bool renameIsPending;

        private ISettingsMenuHandler settingsMenuHandler;

        bool addedSecurityIsAvailable;

        private IThreadPoolTimerWrapper refreshTimer;
        private ITAppControl appControl;
        private WindowType currentWindowType;

        public RenameBTTesterViewModel(IDataService dataService, ISettingsMenuHandler settingsMenuHandler, ITAppControl appControl, NavigationParameter param)
        {
            this.dataService = dataService;
            this.settingsMenuHandler = settingsMenuHandler;
            this.appControl = appControl;

            // The 5000 ms period is the polling interval for DoOnRefreshTick. The timer is started
            // only from RenameDevice after a successful rename.
            this.refreshTimer = new ThreadPoolTimerWrapper(new TimerCallback(this.DoOnRefreshTick), new TimeSpan(0, 0, 0, 0, 5000));

            // RefreshCompleted is handed to the list as its callback. UpdateList also calls it
            // directly after refilling the list.
            this.deviceList = new BluetoothDeviceList(this.RefreshCompleted);
            this.deviceList.CollectionChanged += this.deviceList_CollectionChanged;

            this.BluetoothSettingsCommand = new RelayCommand(this.ExecuteBluetoothSettingsCommand);
            this.RenameCommand = new RelayCommand(this.ExecuteRenameCommand);
            this.RefreshCommand = new RelayCommand(this.ExecuteRefreshCommand);

            // Only a WindowType parameter sets the window type. Any other parameter leaves
            // currentWindowType at its default value.
            if (param.Param is WindowType)
                CurrentWindowType = (WindowType)param.Param;
            SetPageCaption("", true, false);
        }

        public InspectionTester SelectedDevice
        {
            get => selectedDevice;
            set
            {
                // RenamingEnabled and FullPageTitle are named as dependent properties, because
                // both are read from the selection.
                SetProperty(ref selectedDevice, value, null, nameof(RenamingEnabled), nameof(FullPageTitle));
                // Any change of selection, null included, puts the status icon and text back to
                // idle.
                Status = RenameStatus.idle;
                if (SelectedDevice != null)
                {
                    // Added security is offered only for tester code "CA32". Choosing a non-null
                    // tester also resets the rename options and drops any pending rename.
                    AddedSecurityIsAvailable = SelectedDevice.Code == "CA32";
                    EasyPin = true;
                    IsDiscoverable = true;
                    PendingNewDisplayName = "";
                    RenameIsPending = false;
                }
            }
        }
        public int DeviceIndex { get; set; }


        public bool RenameResult
        {
            get => renameResult;
            private set 
            {
                renameResult = value;
                // Setting the result also moves the status to success or failure, so the icon and
                // text show the last outcome.
                Status = renameResult ? RenameStatus.success : RenameStatus.failure;
                OnPropertyChanged(nameof(RenameResult));
            }
        }
        /// <summary>
        /// An undefined window type shows both panes at once. Master or detail shows only its own
        /// pane.
        /// </summary>
        public bool MasterIsVisible => CurrentWindowType == WindowType.undefined || CurrentWindowType == WindowType.master;

        public bool DetailIsVisible => CurrentWindowType == WindowType.undefined || CurrentWindowType == WindowType.detail;

        protected override string GetPageTitle()
        {
            if (DetailIsVisible && CurrentBluetoothDevice != null) {
                return CurrentBluetoothDevice.DisplayName;
            }
            else {
                return "";
            }
        }

        private void DoOnRefreshTick(object state)
        {
            this.ExecuteRefreshCommand();
            // Outside the detail view, a refresh clears the current device. When that happens,
            // polling stops because there is no device left to wait for.
            if (this.CurrentBluetoothDevice == null)
            {
                this.refreshTimer.Stop();
            }
        }

        public bool RenameIsPending
        {
            get => renameIsPending;
            private set
            {
                this.renameIsPending = value;
                this.OnPropertyChanged(nameof(RenameIsPending));
            }
        }

        /// <summary>
        /// This runs after each list rebuild. While a rename is pending, it looks for a paired
        /// device whose display name equals the expected new name. On a match, that device is
        /// written to the field rather than the property, which skips reselection and navigation,
        /// and polling stops. Example: after renaming to "X", every 5-second tick refreshes again
        /// until the system list reports "X".
        /// </summary>
        public void RefreshCompleted()
        {
            this.Refreshing = false;
            this.RefreshNeeded = false;
            if (this.RenameIsPending)
            {
                PairedDeviceInfo found = this.deviceList.FirstOrDefault((PairedDeviceInfo device) => device.DisplayName == PendingNewDisplayName);
                if (found != null)
                {
                    this.currentBluetoothDevice = found;
                    this.RenameIsPending = false;
                    this.refreshTimer.Stop();
                }
            }
        }

        /// <summary>
        /// OK opens the system Bluetooth settings, and Cancel only closes the dialog.
        /// </summary>
        public virtual async void RequestBluetoothSettings()
        {
            var actions = new Dictionary<string, Action>()
            {
                 { "_OK", async () => { this.settingsMenuHandler.ShowBluetoothSettings(); } },
                 { "_Cancel", () => { return; } }
            };

            await LocatorService.DialogMessage.ShowAsync("Bluetooth device rename has succeded.", 
                "Please, allow the list of paired devices to be reloaded.", actions);
        }



        public string InfoText => "After succesfully renaming a Bluetooth device, please allow the Bluetooth Settings window to remain open for 10-15 sec. while the new name is loaded into the system list of paired devices.";

        /// <summary>
        /// Setting the status notifies StatusIcon and RenameStatusText, since both are computed
        /// from it.
        /// </summary>
        private RenameStatus Status
        {
            get => status;
            set
            {
                status = value;
                OnPropertyChanged(nameof(StatusIcon));
                OnPropertyChanged(nameof(RenameStatusText));
            }
        }

        public string RenameStatusText
        {
            get
            {
                string result = "";
                switch (Status)
                {
                    case RenameStatus.idle:
                        result = "";
                        break;
                    case RenameStatus.working:
                        result = "Renaming Bluetooth device";
                        break;
                    case RenameStatus.failure:
                        result = "Failure";
                        break;
                    case RenameStatus.success:
                        result = "Success";
                        break;
                }
                // The text is always framed with asterisks. For example, success gives "* *
                // Success  * *" and idle gives "* *    * *".
                return "* *  " + result + "  * *";
            }
        }

        enum RenameStatus
        {
            idle, working, failure, success
        }

        public string StatusIcon
        {
            get
            {
                switch (Status)
                {
                    case RenameStatus.idle:
                        return "BluetoothClosed.png";
                    case RenameStatus.working:
                        return "BluetoothOpen.png";
                    case RenameStatus.failure:
                        return "BluetoothFailed.png";
                    case RenameStatus.success:
                        return "BluetoothReceiving.png";
                    default:
                        return "BluetoothClosed.png";
                }
            }
        }

        private bool _renaming;

        /// <summary>
        /// _renaming drops repeated taps while a rename runs. The rename itself runs on an
        /// un-awaited thread-pool task, so this method returns before the outcome is known.
        /// RenameDevice reports the result, and an exception is reported as a failure on the
        /// dispatcher.
        /// </summary>
        public async void ExecuteRenameCommand()
        {
            if (_renaming)
                return;

            this.Renaming = true;
            await Task.Delay(250);

            // Without both a tester type and a current device, nothing is sent and failure is
            // shown at once.
            if (this.SelectedDevice == null || CurrentBluetoothDevice == null)
            {
                this.Renaming = false;
                this.RenameResult = false;
                return;
            }

            bool renamed = false;

            Task.Run(async () =>
            { 
                try
                {
                    renamed = await RenameDevice();
                }
                catch (Exception)
                {
                    this.AppControl.CoreDispatcher.BeginInvoke(() =>
                    {
                        this.Renaming = false;
                        this.RenameResult = false;
                    });
                }
            });
        }



        public bool AddedSecurityIsAvailable
        {
            get => addedSecurityIsAvailable;
            private set
            {
                addedSecurityIsAvailable = value;
                OnPropertyChanged(nameof(AddedSecurityIsAvailable));
            }
        }

        public bool IsDiscoverable
        {
            get => isDiscoverable;
            set
            {
                this.isDiscoverable = value;
                OnPropertyChanged(nameof(IsDiscoverable));
            }
        }

        public bool EasyPin
        {
            get => easyPin;
            set
            {
                this.easyPin = value;
                OnPropertyChanged(nameof(EasyPin));
            }
        }

        private async Task<bool> RenameDevice()
        {
            // The lane string is parsed as a number, so "07" becomes 7. An exception thrown here
            // reaches the catch in ExecuteRenameCommand and is shown as a failure.
            bool result = await this.CurrentBluetoothDevice.RenameDevice(this.SelectedDevice, int.Parse(this.SelectedLane), this.IsDiscoverable, EasyPin);
            bool renameResult = result;
            // This code runs on a thread-pool thread, so the UI-bound state is changed through the
            // dispatcher.
            this.AppControl.CoreDispatcher.BeginInvoke(() =>
            {
                this.Renaming = false;
                this.RenameResult = renameResult;
            });
            if (renameResult)
            {
                // After one second, the step records the expected new name, marks a refresh as
                // needed, starts the polling timer and opens the system Bluetooth settings so the
                // new name can load there.
                await Task.Delay(1000);
                this.AppControl.CoreDispatcher.BeginInvoke(() =>
                {
                    this.PendingNewDisplayName = this.CurrentBluetoothDevice.PendingDisplayName;
                    this.RenameIsPending = true;
                    this.RefreshNeeded = true;
                    this.refreshTimer.Start();
                    settingsMenuHandler.ShowBluetoothSettings();
                });
            }
            else
            {
                // A failed rename refreshes the list once instead of polling.
                this.AppControl.CoreDispatcher.BeginInvoke(() =>
                {
                    this.ExecuteRefreshCommand();
                });
            }
            return renameResult;
        }


        private void deviceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            
        }


        public KnownBluetoothTesters Testers => KnownBluetoothTesters.Instance;

        /// <summary>
        /// Holds twenty-one two-digit lane strings, "00" through "20". RenameDevice parses the
        /// chosen string as an int.
        /// </summary>
        List<string> laneNumbers = Enumerable.Range(0, 21).Select(x => x.ToString("00")).ToList();
        public List<string> LaneNumbers => laneNumbers;


        string selectedLane;

        public string SelectedLane 
          { 
            get => selectedLane;
            set 
            {
                // A null value is ignored. LaneIndex is the value's position in LaneNumbers, or -1
                // for a string not in the list.
                if (value != null)
                {
                    LaneIndex = LaneNumbers.IndexOf(value);
                    selectedLane = value;
                    OnPropertyChanged(nameof(SelectedLane));
                    OnPropertyChanged(nameof(LaneIndex));
                }
            }
        }

        /// <summary>
        /// This property raises no notification of its own. SelectedLane raises it.
        /// </summary>
        public int LaneIndex { get; set; }

        public BluetoothDeviceList DeviceList => deviceList;


        public ICommand BluetoothSettingsCommand
        {
            get;
            internal set;
        }

        public ICommand RenameCommand
        {
            get;
            internal set;
        }

        public ICommand RefreshCommand
        {
            get;
            internal set;
        }

        private PairedDeviceInfo currentBluetoothDevice;

        private bool refreshing;
        private bool easyPin;
        private InspectionTester selectedDevice;

        /// <summary>
        /// Setting a device copies its tester and lane into the selection. In master mode it also
        /// switches to detail and navigates to a detail page for this view model. Null clears the
        /// selection and resets the lane to "00".
        /// </summary>
        public PairedDeviceInfo CurrentBluetoothDevice
        {
            get => currentBluetoothDevice;

            set
            {
                currentBluetoothDevice = value;
                if (currentBluetoothDevice != null) {

                    SelectedDevice = currentBluetoothDevice.InspectionTester;
                    SelectedLane = currentBluetoothDevice.Lane;

                    if (CurrentWindowType == WindowType.master) {
                        CurrentWindowType = WindowType.detail;
                        LocatorService.Navigation.Navigate<IRenameBTTesterViewModel>(WindowType.detail);
                    }
                }
                else {
                    this.SelectedDevice = null;
                    this.SelectedLane = "00";
                }
            }
        }

        /// <summary>
        /// Renaming is allowed only with a selected tester and while neither a refresh nor a rename
        /// is running.
        /// </summary>
        public bool RenamingEnabled => !Refreshing && this.SelectedDevice != null && !Renaming;

        public bool Refreshing
        {
            get => refreshing;
            private set
            {
                SetProperty(ref refreshing, value, null, nameof(RenamingEnabled), nameof(Waiting));
            }
        }
        public bool Waiting => Refreshing || Renaming;

        public bool Renaming
        {
            get => _renaming;
            private set
            {
                _renaming = value;
                OnPropertyChanged(nameof(Renaming));
                OnPropertyChanged(nameof(Waiting));
                OnPropertyChanged(nameof(RenamingEnabled));

                if (Renaming)
                {
                    this.Status = RenameStatus.working;
                }
            }
        }

        /// <summary>
        /// Calls made while a refresh runs are ignored. Outside the detail view, the current device
        /// is cleared before fetching. On success, UpdateList resets Refreshing, while an exception
        /// only resets Refreshing and leaves the list as it was.
        /// </summary>
        public void ExecuteRefreshCommand()
        {
            if (Refreshing)
                return;

            Refreshing = true;
            if( CurrentWindowType != WindowType.detail) {
                CurrentBluetoothDevice = null;
            }
            Task.Run(async () =>
            {
                try
                {
                    await this.RefreshPairedDevicesList();
                }
                catch (Exception)
                {
                    this.AppControl.CoreDispatcher.BeginInvoke(() =>
                    {
                        this.Refreshing = false;
                    });
                }
            });
        }

        public void ExecuteBluetoothSettingsCommand()
        {
            settingsMenuHandler.ShowBluetoothSettings();
        }

        public async Task RefreshPairedDevicesList()
        {
            // A null result leaves the device list empty rather than failing.
            var found = await ServiceLocator.Current.GetInstance<IBluetooth>().RetrieveAvailableDeviceNames(true);
            var devices = new List<PairedDeviceInfo>();
            if (found != null)
            {
                foreach (var dev in found)
                {
                    devices.Add(new PairedDeviceInfo(dev));
                }
            }
            // The bound list is changed only on the dispatcher thread, so the rebuild is sent
            // there.
            this.AppControl.CoreDispatcher.BeginInvoke(() =>
            {
                this.UpdateList(devices);
            });
        }

        /// <summary>
        /// The list's contents are replaced as a whole, by clearing and then adding.
        /// RefreshCompleted then checks for a pending rename.
        /// </summary>
        private void UpdateList(List<PairedDeviceInfo> devices)
        {
            this.Refreshing = false;
            this.deviceList.Clear();
            if (devices != null)
                foreach (var dev in devices)
                {
                    this.deviceList.Add(dev);
                }

            this.RefreshCompleted();
        }

        public override void OnAppearing()
        {
            // Refreshing is forced to false first, so the guard in ExecuteRefreshCommand cannot
            // skip the refresh when the page appears again.
            this.Refreshing = false;
            this.ExecuteRefreshCommand();
        }

        public override void OnSleep()
        {
        }

        /// <summary>
        /// In the detail view, back only returns the state to master. Otherwise it clears the
        /// current device. The method always returns false.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (CurrentWindowType == WindowType.detail)
            {
                CurrentWindowType = WindowType.master;
            } 
            else
            {
                CurrentBluetoothDevice = null;
            }
            return false;
        }

        public ITAppControl AppControl => this.appControl;

        /// <summary>
        /// Setting the window type notifies MasterIsVisible.
        /// </summary>
        private WindowType CurrentWindowType
        {
            get => currentWindowType;
            set
            {
                currentWindowType = value;
                OnPropertyChanged(nameof(MasterIsVisible));
            }
        }
    }
}
