/*
 * Two view models for the brake tester pages. The first shows the tester's configuration as rows
 * of ten values and asks the tester for it each time the page appears. It refills the rows when
 * the configuration event arrives. Edits go back by flattening the rows, merging them into the
 * last received configuration, sending the result and reloading four seconds later. The second
 * lists testers found by a LAN scan that repeats while the page is visible, merging replies by IP,
 * and stores the chosen tester's serial number for X010 systems.
 */
using Autofac;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Settings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class BrakeTestConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised through ExecuteRefreshCommand, which Load calls only when it updates existing
        /// rows in place, not when it fills the list the first time.
        /// </summary>
        public event Action DoOnRefresh;
        public ICommand GetConfigCommand { get; internal set; }
        public ICommand SendConfigCommand { get; internal set; }
        public ICommand PrintConfigCommand { get; internal set; }
        public ICommand EditCommand { get; internal set; }
        public ICommand OverviewCommand { get; internal set; }
        public ICommand ClosePanelCommand { get; internal set; }
        public ICommand RefreshCommand { get; internal set; }
        public RelayCommand<object> DoubleTabCommand { get; internal set; }
        public ObservableCollection<BrakeTestConfigRow> ConfigRows { get; } = new ObservableCollection<BrakeTestConfigRow>();
        /// <summary>
        /// A value of -1 means nothing is selected, and CurrentRow is then null. Any value of 0 or
        /// more indexes ConfigRows directly, so it has to stay below the row count.
        /// </summary>
        int selectedRowIndex = -1;

        public BrakeTestConfigRow CurrentRow { get => (SelectedRowIndex >= 0) ? ConfigRows[SelectedRowIndex] : null; }
        public int SelectedRowIndex 
        { 
            get => selectedRowIndex; 
            // CurrentRow has no setter of its own, so its change is announced here together with
            // SelectedRowIndex.
            set => SetProperty(ref selectedRowIndex, value, nameof(SelectedRowIndex), nameof(CurrentRow)); 
        }

        bool isInEditState = false;
        public bool IsInEditState 
        { 
            get => isInEditState; 
            set 
            {
                // Turning one state on first turns the other off, so the edit and overview panels
                // are never both shown. This does not recurse, because the other setter receives
                // false and clears nothing.
                if (value) IsInOverviewState = false;
                SetProperty(ref isInEditState, value);
            }
        }

        bool isInOverviewState = false;
        public bool IsInOverviewState 
        { 
            get => isInOverviewState; 
            set 
            {
                if (value) IsInEditState = false;
                SetProperty(ref isInOverviewState, value);
            }
        }

        bool configPacketReceived = false;
        protected bool ConfigPacketReceived
        {
            get => configPacketReceived;
            // ConnectedImage is announced as well, so the connection icon follows this flag.
            set => SetProperty(ref configPacketReceived, value, nameof(ConfigPacketReceived), nameof(ConnectedImage));
        }
        /// <summary>
        /// Picks an icon by protocol: Bluetooth, MoxaTCP, or the WiFi icons for any other protocol.
        /// Each has a failed and a receiving variant; for example, MoxaTCP before any packet
        /// arrives gives MoxaRed.png.
        /// </summary>
        public string ConnectedImage
        {
            get
            {
                if (AppControl.Braketest.Communication.Connection.Protocol == ConnectionProtocol.Bluetooth)
                {
                    if (!ConfigPacketReceived) return "BluetoothFailed.png";
                    else return "BluetoothReceiving.png";
                }
                else if(AppControl.Braketest.Communication.Connection.Protocol == ConnectionProtocol.MoxaTCP)
                {
                    if (!ConfigPacketReceived) return "MoxaRed.png";
                    else return "MoxaBlue.png";
                }
                else
                {
                    if (!ConfigPacketReceived) return "WiFiFailed.png";
                    else return "WiFiReceiving.png";
                }
            }
        }

        public DateTime ConfigRetrievalTime { get; set; } = DateTime.MinValue;
        public DateTime BrakeTesterTime { get; set; } = DateTime.MinValue;
        public BrakeTestConfigViewModel(BraketestConfig config)
        {
            Initialize(config);
        }
        void Initialize(BraketestConfig config)
        {
            GetConfigCommand = new RelayCommand(ExecuteGetConfigCommand);
            // Send and Edit share one rule. IsEditable is evaluated once, here, from that same
            // rule.
            SendConfigCommand = new RelayCommand(ExecuteSendConfigCommand, CanExecuteEditCommand);
            PrintConfigCommand = new RelayCommand(ExecutePrintConfigCommand);
            EditCommand = new RelayCommand(ExecuteEditCommand, CanExecuteEditCommand);
            IsEditable = CanExecuteEditCommand(null);
            OverviewCommand = new RelayCommand(ExecuteOverviewCommand);
            ClosePanelCommand = new RelayCommand(ExecuteClosePanelCommand);
            RefreshCommand = new RelayCommand(ExecuteRefreshCommand);

            // OnAppearing removes and re-adds this handler, so it stays subscribed once rather
            // than twice.
            AppControl.Braketest.OnConfigDataReceived += DoOnConfigData;

            // Any system other than X200 is captioned X010.
            string configCaption = (AppControl.Braketest.BrakeSystemID == BrakeSystemIdentifier.X200) ? "X200" : "X010";
            configCaption += " " + Translate("_BraketestConfig");
            SetPageCaption(configCaption, true, false);
        }
        bool CanExecuteEditCommand(object arg)
        {
            // Because && binds tighter than ||, editing is allowed for X200 over any protocol
            // except UDP, or for X010 only over LAN.
            return (AppControl.Braketest.BrakeSystemID == BrakeSystemIdentifier.X200 && AppControl.Braketest.Communication.Connection.Protocol != ConnectionProtocol.UDP ||
                    AppControl.Braketest.BrakeSystemID == BrakeSystemIdentifier.X010 && AppControl.Braketest.Communication.Connection.Protocol == ConnectionProtocol.LAN);
        }
        void ExecuteOverviewCommand()
        {
            IsInOverviewState = !IsInOverviewState;
        }
        public void ExecuteRefreshCommand()
        {
            DoOnRefresh?.Invoke();
        }
        public void ExecuteEditCommand()
        {
            if(IsEditable)
            {
                // Editing is allowed when at most one user exists, or when a logged-in operator is
                // an admin or has initials listed in AdmUsers. For example, an install with a
                // single user can edit without logging in.
                if (AppControl.UserList.Count() <= 1 || ((AppControl.UserLoggedIn && (AppControl.CurrentOperator.IsAdm || AppControl.Settings.AdmUsers.Contains(AppControl.CurrentOperator.Initials)))))
                {
                    // Edit mode toggles only when a row is selected.
                    if (CurrentRow == null) LocatorService.DialogMessage.ShowAsync("Edit", "No row selected");
                    else IsInEditState = !IsInEditState;
                }
                else LocatorService.DialogMessage.ShowAsync("Edit", Translate("_AdmRightsRequired"));
            }
        }
        void ExecuteClosePanelCommand()
        {
            IsInEditState = false;
            IsInOverviewState = false;
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
            // GetConfigCommand is null only when Initialize never ran, which happens when the
            // NavigationParameter constructor got no BraketestConfig. Removing before adding keeps
            // exactly one subscription across repeated appearances.
            if (GetConfigCommand != null)
            {
                AppControl.Braketest.OnConfigDataReceived -= DoOnConfigData;
                AppControl.Braketest.OnConfigDataReceived += DoOnConfigData;
            }
            // A fresh config is requested every time the page appears.
            ExecuteGetConfigCommand();
        }
        public override void OnDisappearing()
        {
            // Unsubscribing here means a hidden page no longer reacts to config packets.
            AppControl.Braketest.OnConfigDataReceived -= DoOnConfigData;
            base.OnDisappearing();
        }
        async void ExecuteSendConfigCommand()
        {
            var configMatrix = new BraketestConfigMatrix();
            // Sending stops here until a config has arrived from the tester.
            if (configFromTester == null || ConfigRows.Count * 10 < configMatrix.All.Length) return;
            // Flattens the 27 rows of 10 values back into one array: element i comes from row i /
            // 10, column i % 10, e.g. i = 253 reads row 25, column 3. The check above returns until a
            // config has been received and loaded into all 27 rows.
            for (int i = 0; i < configMatrix.All.Length; i++) configMatrix.All[i] = ConfigRows[i / 10].rowValues[i % 10];

            // The edited matrix is merged into the last config received from the tester.
            var config = configFromTester.ReadEdit(configMatrix);

            // If the send succeeds, the icon returns to the not-received state and ReloadConfig
            // runs after a 4000 ms delay. If it fails, nothing changes.
            if (AppControl.Braketest.Communication.SendBTConfig(config))
            {
                ConfigPacketReceived = false;
                await Task.Delay(4000).ContinueWith((res) => AppControl.Braketest.ReloadConfig());
            }
        }

        private void ExecutePrintConfigCommand()
        {
        }

        void ExecuteGetConfigCommand()
        {
            // The flag is cleared before the request, so the icon shows failure until
            // DoOnConfigData sets it again.
            ConfigPacketReceived = false;
            AppControl.Braketest.Communication.RequestBTConfig();
        }
        BraketestConfig configFromTester;
        /// <summary>
        /// The config is kept for the merge in ExecuteSendConfigCommand. The row load is posted to
        /// the core dispatcher and may run later, while the flag, time and tester fields update at
        /// once on the calling thread. The CurrentRow notification can therefore fire before the
        /// rows are refilled.
        /// </summary>
        void DoOnConfigData(BraketestConfig config)
        {
            configFromTester = config;
            Core.AppControl.CoreControl.appControl.CoreDispatcher.BeginInvoke(() => Load(config));
            OnPropertyChanged(nameof(CurrentRow));

            ConfigPacketReceived = true;
            ConfigRetrievalTime = DateTime.Now;
            OnPropertyChanged(nameof(ConfigRetrievalTime));
            // Only a TX200Config provides the EPROM version, the tester date and the model (read
            // from address 252). For other configs these values keep their previous contents.
            if (config is TX200Config)
            {
                var TX200Config = (TX200Config)config;
                EPromVersion = TX200Config.EPromVer;
                OnPropertyChanged(nameof(EPromVersion));
                BrakeTesterTime = TX200Config.Date;
                OnPropertyChanged(nameof(BrakeTesterTime));
                TesterModel = config.GetValueAtAdr(252);
                OnPropertyChanged(nameof(TesterModel));
            }
        }
        public int EPromVersion { get; set; }
        public int TesterModel { get; set; }

        public BrakeTestConfigViewModel(NavigationParameter param)
        {
            // Commands and the subscription are set up only when the parameter holds a
            // BraketestConfig.
            if (param?.Param is BraketestConfig) Initialize(param.Param as BraketestConfig);
        }
        /// <summary>
        /// On the first call, 27 rows are added, with row i starting at address i * 10 (row 3
        /// starts at 30). On later calls, each new row is copied into the existing one, so the
        /// collection items and their bindings survive, and then the refresh event is raised.
        /// </summary>
        public void Load(BraketestConfig config)
        {
            bool isInit = ConfigRows.Count == 0;
            for (int i = 0; i < 27; i++)
            {
                if (isInit) ConfigRows.Add(new BrakeTestConfigRow(config, i * 10));
                else
                {
                    var row = new BrakeTestConfigRow(config, i * 10);
                    ConfigRows[i].Load(row);
                }
            }
            if (!isInit) ExecuteRefreshCommand();
        }
    }

    public class BrakeTesterSelectionViewModel : ViewModelBase
    {
        readonly IComponentContext componentContext;
        readonly CommBrakeTesterLAN communication;
        ThreadPoolTimerWrapper ScanForTestersTimer;
        BrakeSystemIdentifier brakeSystemIdentifier;
        TSettings settings;
       
        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }

        TesterIdentification selectedTester;
        public TesterIdentification SelectedTester 
        { 
            get => selectedTester; 
            set 
            { 
                selectedTester = value;
                OnPropertyChanged(nameof(SelectedTester));
                OnPropertyChanged(nameof(SelectCommandEnabled));
            } 
        }
        public bool SelectCommandEnabled => SelectedTester != null;
        public BrakeTesterSelectionViewModel(NavigationParameter param, TSettings settings, CommBrakeTesterLAN2 communication)
        {
            this.communication = communication;
            this.settings = settings;
            // Without a BrakeSystemIdentifier parameter, the field keeps the enum's default value.
            if (param?.Param is BrakeSystemIdentifier) brakeSystemIdentifier =(BrakeSystemIdentifier)param.Param;
            // The scan runs every 2.5 seconds, but only between OnAppearing and OnDisappearing.
            ScanForTestersTimer = new ThreadPoolTimerWrapper(ScanForTesters, new TimeSpan(0,0,0,2,500));
            SetPageCaption("Tester Selection", true, false);
            CancelCommand = new RelayCommand(()=>CloseAction());
            SelectCommand = new RelayCommand(ExecuteSelectCommand);
            TesterIdentificationList = new ObservableCollection<TesterIdentification>();

            communication.OnTesterIdentification += OnTesterIdentification;
        }
        void ExecuteSelectCommand()
        {
            // The serial number is saved only for X010; for other systems, selecting just closes
            // the page.
            if (brakeSystemIdentifier == BrakeSystemIdentifier.X010) settings.SRNoX010 = SelectedTester.SRNo;
                
            CloseAction();   
        }
        
        /// <summary>
        /// Timer callback. It always scans for X010 testers, whatever brakeSystemIdentifier holds.
        /// </summary>
        public void ScanForTesters(object state)
        {
            communication.ScanForTesters(brakeSystemIdentifier: BrakeSystemIdentifier.X010);
        }
        public ObservableCollection<TesterIdentification> TesterIdentificationList { get; private set; }
        /// <summary>
        /// Replies are merged by IP: a known IP updates its list entry in place, and a new IP adds
        /// a copy. Through this path, the list therefore never holds two entries with the same IP.
        /// </summary>
        public void OnTesterIdentification(TesterIdentification testerIdentification)
        {
            bool Update(ObservableCollection<TesterIdentification> liste, TesterIdentification testerIdentification)
            {
                foreach (var stringData in liste)
                {
                    if (stringData.IP == testerIdentification.IP)
                    {
                        stringData.Update(testerIdentification);
                        return true;
                    }
                }
                return false;
            }
            if (!Update(TesterIdentificationList, testerIdentification))
            {
                var tester = new TesterIdentification(testerIdentification); // Make a copy as data will currently be updated all the time.
                TesterIdentificationList.Add(tester);
            }
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
            // The connection is opened before the timer starts, so the first scan already has a
            // connection.
            communication.Connect(-1);
            ScanForTestersTimer.Start();
        }
        public override void OnDisappearing()
        {
            // The timer is stopped before disconnecting, so no new scan starts on a closed
            // connection.
            ScanForTestersTimer.Stop();
            base.OnDisappearing();
            communication.Disconnect(false);
        }
    }
}
