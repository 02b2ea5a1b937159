/*
 * Base view model for a brake-tester screen. It turns events from the tester connection into
 * screen state: whether a test is running, completed or ended, and whether a printout is ready. It
 * also opens the tester configuration, panel layout and print preview screens, and runs a setup
 * mode for picking quick buttons. The constructor calls Start, which subscribes the handlers on
 * the brake test's communication and real-time data. Stop removes them, and EnterSetupMode and
 * ExitSetupMode put a Stop/Start pair around setup mode. ButtonSettingsViewModel keeps the list of
 * buttons shown in the guide and replaces it with a copy on every change.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Events;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.ViewModels.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// Derived classes supply brakeTest, the tester command handlers and the quick-button setup.
    /// The constructor reaches brakeTest through Start and Test, so brakeTest must already be set
    /// when this constructor body runs.
    /// </summary>
    public abstract class BrakeTestViewModel : ViewModelBaseCommunication, IBrakeTestViewModel
    {
        /// <summary>
        /// Stored in LatestDialog by the command handlers just before they navigate, to record
        /// which dialog was opened last.
        /// </summary>
        public enum DialogType
        {
            None,
            PrintPreview,
            QuickButtonSetup,
            PanelSetup,
            TesterConfig
        }


        protected BrakeTest brakeTest;
        /// <summary>
        /// Static, so one flag is shared by every instance. Each constructor sets it back to false,
        /// so the "not connected" message is shown at most once after each construction.
        /// </summary>
        private static bool onlyShowOnce = false;
        private bool testCompleted;
        public PrintViewModelBrakeTest printViewModel;
        protected INavigationService navigationService;
        protected readonly TSettings settings;
        public bool printOutIsReady = false;
        private bool brakeTestEnded = false;
        private bool _awaitingKeyAcknowledge = false;
        /// <summary>
        /// NotAcknowledgedKey returns 62 when BlinkOff is true and 63 otherwise; _sentKey also
        /// starts at 62.
        /// </summary>
        private const byte defaultCmdConnected = 62; // BTCMD_NORMAL_BLINK_ON
        private const byte defaultCmdNotConnected = 63; // BTCMD_NORMAL_BLINK_OFF;
        private bool BlinkOff;
        private int PanelPosStatus;

        public BrakeSystemIdentifier BrakeSystemID { get => brakeTest.BrakeSystemID; }
        public int LabelFontSize { get => 14; }
        /// <summary>
        /// Values are 28 on any device other than 0 and 23 on device 0.
        /// </summary>
        public int ValueFontSize { get => AppControl.Device != 0 ? 28 : 23; }
        /// <summary>
        /// The icon is only shown when the test talks to the tester over CommBraketestBluetooth.
        /// Otherwise the tap command is cleared as well, so there is neither an icon nor an action.
        /// </summary>
        public override string BluetoothIcon { 
            get {
                if (Test.Communication is CommBraketestBluetooth)
                {
                    return base.BluetoothIcon;
                }
                BluetoothIconPressedCommand = null;
                return string.Empty;
            } 
        }
        public bool FeedbackImageVisible
        {
            get
            {
                // Every brake system except X210 shows the feedback image.
                return BrakeSystemID != BrakeSystemIdentifier.X210;
            }
        }

        public bool HardwareConfigVisible { get => !InSetupMode && brakeTest.Communication.Connection.Protocol == ConnectionProtocol.Bluetooth; }
        private InvertableBool inSetupMode = false;
        /// <summary>
        /// The setter also raises change notices for VehicleLine1, VehicleLine2 and
        /// HardwareConfigVisible, because all three are computed from InSetupMode.
        /// </summary>
        public InvertableBool InSetupMode
        {
            get => inSetupMode;
            set
            {
                inSetupMode = value;
                OnPropertyChanged(nameof(InSetupMode),
                                  nameof(VehicleLine1),
                                  nameof(VehicleLine2),
                                  nameof(HardwareConfigVisible)
                                  );
            }
        }

        /// <summary>
        /// Read live from the real-time data each time, so the view only refreshes it when
        /// BraketestActiveChange raises the notice.
        /// </summary>
        public InvertableBool IsRunning { get => brakeTest.RealTimeData.IsRunning(); }

        public ICommand KeyPadPressedCommand { get; internal set; }        
        public ICommand ShowConfigCommand { get; internal set; }
        public ICommand PanelsCommand { get; internal set; }

        public ICommand QuickButtonSetupCommand { get; internal set; }
        public RelayCommand MovePanelCommand { get; internal set; }

        public ICommand ToggleKeepAliveSignalCommand { get; }
        public ICommand RecordPrintDemoCommand { get; }
        public ICommand LoadPrintDemoCommand { get; }
        public ICommand SetBraketesterTimeCommand { get; }
        public ICommand TestCommand { get; }


        private double scaleMaxValue = 8;
        /// <summary>
        /// Goes through the virtual getRealTimeData, so a derived class can supply other real-time
        /// data.
        /// </summary>
        public BraketestRealtime RealTimeData { get => getRealTimeData(); }

        public double ScaleMaxValue
        {
            get { return scaleMaxValue; }
            set { SetProperty(ref scaleMaxValue, value); }
        }

        public BrakeTest Test { get => brakeTest; } 

        public bool TestCompleted
        {
            get => testCompleted;
            set { SetProperty(ref testCompleted, value); }
        }

        /// <summary>
        /// In setup mode the two vehicle lines become "Setup mode" and an empty string.
        /// </summary>
        public string VehicleLine1 => InSetupMode ? "Setup mode" : VehicleSubTitle;
        public string VehicleLine2 => InSetupMode ? string.Empty : VehicleMake;

        /// <summary>
        /// These panel flags are read from settings on each get; this class raises no change notice
        /// for them.
        /// </summary>
        public bool VisibleChart { get => settings.BraketestShowChart; }
        public bool VisibleDisplay { get => settings.BraketestShowDisplay; }
        public bool VisibleInput { get => settings.BraketestShowInput; }
        public bool VisibleRemoteCtrl { get => settings.BraketestShowRemote; }
        public bool VisibleSideslip { get => settings.BraketestShowSideslip; }
        public bool VisibleSuspension { get => settings.BraketestShowSuspension; }

        public bool MergeQuickButtonsWithGuide
        {
            get
            {
                // Device 0 always merges. On other devices it merges only when neither side panel
                // shows the quick panel. With no PanelManager both comparisons are true, so it
                // merges.
                return CoreControl.appControl.Device == 0 ? true : (PanelManager?.CurrentLeftPanelType != BraketestPanelType.quick && PanelManager?.CurrentRightPanelType != BraketestPanelType.quick);
            }

        }


        public ICommand PrintPreviewCommand { get; }

        public BrakeTestViewModel(INavigationService navigationService, 
                                  ISettingsMenuHandler settingsMenuHandler,
                                  TSettings settings,
                                  PrintViewModelBrakeTest printViewModel) : base(settingsMenuHandler)
        {
            this.navigationService = navigationService;
            this.printViewModel = printViewModel;
            this.settings = settings;
            // Start runs before the print hooks and commands are created, so it resets
            // BrakeTestEnded and PrintOutIsReady and subscribes the tester handlers first.
            Start();
            Test.TesterConfig.OnUnitsUpdated += OnUnitsUpdated;
            onlyShowOnce = false;
            SetPageCaption("_BrakeTest", CoreControl.appControl.Device != 0, true);

            // if brake test connection fails
            CommunicationEvent.BrakeTestConnected += BrakeTestConnected;
            printViewModel.ActualBrakeSystem = BrakeSystemID;
            printViewModel.PrintOutIsReadyEvent += DoOnPrintOutIsReady;
            // Print data from the tester connection goes straight into the print view model. Its
            // end-of-transmission event then opens PrintViewModel through EndOfPrintTransmission.
            Test.Communication.OnPrintData += printViewModel.ReceivePrintData;
            printViewModel.OnEndOfTransmissionEvent += EndOfPrintTransmission;
            // Config, panels and quick-button setup can only be run while no test is running.
            ShowConfigCommand = new RelayCommand<object>(ExecuteShowConfigCommand, () => IsRunning.Invert);
            PrintPreviewCommand = new RelayCommand(ExecutePrintPreviewCommand);
            PanelsCommand = new RelayCommand(ExecutePanelsCommand, () => IsRunning.Invert);
            QuickButtonSetupCommand = new RelayCommand(ExecuteQuickButtonSetupCommand, () => IsRunning.Invert);
            MovePanelCommand = new RelayCommand<string>(ExecutePanelMoveCommand, CanExecutePanelMove);
            ToggleKeepAliveSignalCommand = new RelayCommand(ExecuteToggleKeepAliveSignalCommand);
            RecordPrintDemoCommand = new RelayCommand(ExecuteRecordPrintDemoCommand);
            LoadPrintDemoCommand = new RelayCommand(ExecuteLoadPrintDemoCommand);
            SetBraketesterTimeCommand = new RelayCommand(ExecuteSetBraketesterTimeCommand);
            TestCommand = new RelayCommand(ExecuteTestCommand);
        }

        /// <summary>
        /// Parsing ignores case, so "leftup" gives LeftUp and returns PanelLeftUpCmdEnabled. Text
        /// that is not a PanDirection returns false.
        /// </summary>
        public bool CanExecutePanelMove(object param)
        {
            if (Enum.TryParse(param.ToString(), true, out PanDirection dir))
            {
                return dir switch
                {
                    PanDirection.LeftDn => PanelLeftDnCmdEnabled,
                    PanDirection.LeftUp => PanelLeftUpCmdEnabled,
                    PanDirection.RightDn => PanelRightDnCmdEnabled,
                    PanDirection.RightUp => PanelRightUpCmdEnabled,
                    _ => false,
                };
            }
            else
            {
                return false;
            }
        }
        private void ExecutePanelMoveCommand(string param)
        {
            // A parameter that does not parse is ignored and nothing moves.
            if (Enum.TryParse(param, true, out PanDirection dir))
            {
                PanelManager.MovePanel(dir);
            }
        }

        public bool PrintOutIsReady
        {
            get
            {
                return printOutIsReady;
            }
            private set
            {
                // Also notifies PrintPreviewIconFileName, since the icon depends on this value.
                SetProperty(ref printOutIsReady, value, nameof(PrintOutIsReady), nameof(PrintPreviewIconFileName));
            }
        }

        public string PrintPreviewIconFileName
        {
            get
            {
                // Gray until a printout is ready. After that it is green if the test completed and
                // yellow if not.
                return PrintOutIsReady ? (TestCompleted ? "ReportPreviewGreen72.png" : "ReportPreviewYellow72.png") : "ReportPreviewGray72.png";
            }
        }

        private async Task DoOnPrintOutIsReady()
        {
            PrintOutIsReady = true;
            OnPropertyChanged(nameof(PrintPreviewIconFileName));
        }

        private void BrakeTestConnected()
        {
            // The message is shown only when the command host reports no brake-tester connection
            // and the static flag is still unset.
            if (!CoreControl.appControl.CommHost.BrakeTestConnected && !onlyShowOnce)
            {
                onlyShowOnce = true;
                LocatorService.DialogMessage.ShowAsync("", "Braketester not connected or already in use");
            }
        }

        protected virtual void OnPrintPage()
        {
        }

        public async Task EndOfPrintTransmission()
        {
            navigationService.Navigate<PrintViewModel>();
        }        

        protected virtual void OnUnitsUpdated() { }

        protected virtual void ExecuteBraketestCommand(object command) { }

        protected virtual BraketestRealtime getRealTimeData()
        {
            return Test.RealTimeData;
        }

        protected virtual void BraketestActiveChange(bool running)
        {
            // The change notice is posted through the core dispatcher, presumably because this
            // handler may be called off the UI thread.
            CoreControl.appControl.CoreDispatcher.BeginInvoke(() =>
            {
                OnPropertyChanged(nameof(IsRunning));
            });
            // When a new run starts after a completed test, the local state is reset with
            // completed = false. That marks the test ended again and clears TestCompleted and
            // PrintOutIsReady.
            if (running && TestCompleted)
            {
                // Requires reset when new test starts, but don't send reset to tester.
                BraketestReset(false);
            }
        }

        public bool BrakeTestEnded
        {
            get
            {
                return brakeTestEnded;
            }
            set
            {
                SetProperty(ref brakeTestEnded, value);
                // Each value set here is copied into the print view model.
                printViewModel.BraketestEnded = value;
            }
        }

        public virtual async Task BraketestReset(bool completed)
        {
            // After a reset the test always counts as ended. The completed and print-ready states
            // both take the argument, so false turns the preview icon gray.
            BrakeTestEnded = true;
            TestCompleted = completed;
            PrintOutIsReady = completed;
        }

        public virtual async Task BraketestEnd()
        {
            // Event can be fired more than on time from emulator as well as tester.
            if (!TestCompleted)
            {
                // TestCompleted is set before the delay below, so events that arrive again during
                // the 10-second wait return at once.
                TestCompleted = true;

                // In queue mode, unless a recording is in progress, the screen goes back on its
                // own after 10 seconds. Any exception from GoBack is swallowed.
                if (CoreControl.appControl.QueueMode &&
                    CoreControl.appControl.Recorder.Activity != TestRecorder.RecorderActivity.recording)
                {
                    var navigationService = new LocatorService().NavigationService();
                    await Task.Delay(10000);
                    CoreControl.appControl.CoreDispatcher.BeginInvoke(() =>
                    {
                        try { navigationService.GoBack(); }
                        catch { };
                    });
                }
                // When the queue-mode branch runs, the recorder is stopped only after the
                // 10-second wait.
                CoreControl.appControl.Recorder.Stop();
            }
        }

        public void DataPausedHandler(bool paused)
        {
            brakeTest.RealTimeData.IsDataPaused = paused;
        }

        protected void ExecuteKeyPadPressedCommand(object parameter)
        {
            // In setup mode a key press adds or removes that quick command instead of going to the
            // tester. In demo mode the key is not sent at all.
            if (InSetupMode)
            {
                brakeTest.AddRemoveQuickCommand(parameter);
            }
            else
            {
                if (!CoreControl.appControl.DemoMode)
                {
                    ExecuteBraketestCommand(parameter);
                }
            }
        }

        protected void ExecuteShowConfigCommand(object command)
        {
            LatestDialog = DialogType.TesterConfig;
            navigationService.Navigate<BrakeTestConfigViewModel>(Test.TesterConfig);
        }

        private void SaveQuickButtonSetup()
        {
            // X010 and X210 share one stored quick-button list; every other system uses the X200
            // list. The settings are saved right away.
            if (brakeTest.BrakeSystemID == BrakeSystemIdentifier.X010 || brakeTest.BrakeSystemID == BrakeSystemIdentifier.X210)
            {
                settings.X010QuickButtons = brakeTest.GuideCommandsAsInt;
            }
            else
            {
                settings.X200QuickButtons = brakeTest.GuideCommandsAsInt;
            }
            settings.Save();
        }

        private bool usingHighScale = false;
        public bool UsingHighScale
        {
            get => usingHighScale;
            // Also notifies UsingLowScale, which is always the opposite value.
            set => SetProperty(ref usingHighScale, value, nameof(UsingHighScale), nameof(UsingLowScale));
        }

        public bool UsingLowScale { get { return !usingHighScale; } }

        DateTime awaitingAcknowledgeTime = DateTime.Now;
        DateTime lastKeyAckBlinkTime = DateTime.Now;
        public bool AwaitingKeyAcknowledge 
        { 
            get 
            { 
                return _awaitingKeyAcknowledge; 
            }
            set 
            {
                // Over UDP, or with an X200, key acknowledgement is not tracked. The set is
                // dropped and the old value stays.
                if (Communication.Connection.Protocol == ConnectionProtocol.UDP || BrakeSystemID == BrakeSystemIdentifier.X200) 
                {
                    return; 
                }

                // The start time is stamped only when waiting begins (false to true). Setting true
                // again while already waiting does not extend the 2-second resend window.
                if (value == true && _awaitingKeyAcknowledge == false)
                {
                    awaitingAcknowledgeTime = DateTime.Now;
                }
                SetProperty(ref _awaitingKeyAcknowledge, value);
                // The waiting state is mirrored into the real-time data.
                RealTimeData.AwaitingKeyAcknowledge = value;
            }
        }
        public byte NotAcknowledgedKey 
        {
            get 
            {
                return BlinkOff? defaultCmdConnected : defaultCmdNotConnected;
            }         
        }

        private int _sentKey = defaultCmdConnected;
        /// <summary>
        /// Get sent key, set send key as well as trigger AwaitingKeyAcknowledge
        /// </summary>
        public int SentKey 
        { 
            get 
            { 
                return _sentKey; 
            }
            set
            {
                // Each key sent starts or continues the wait for an acknowledgement and restarts
                // the 500 ms resend interval.
                SetProperty(ref _sentKey, value);
                AwaitingKeyAcknowledge = true;
                lastKeyAckBlinkTime = DateTime.Now;
            }
        }

        private async Task OnKeyAcknowledged(bool success)
        {
            // A successful acknowledgement clears the wait. A failed one leaves the wait as it
            // was.
            AwaitingKeyAcknowledge = AwaitingKeyAcknowledge && !success;
            // A resend happens only when at least 500 ms have passed since the last send and less
            // than 2000 ms since waiting began. Example: key sent at t=0, failed acks at 300, 600,
            // 1200 and 2100 ms. Only the acks at 600 and 1200 trigger a resend. After 2000 ms it
            // stays waiting without resending.
            if (AwaitingKeyAcknowledge && lastKeyAckBlinkTime.AddMilliseconds(500) < DateTime.Now && awaitingAcknowledgeTime.AddMilliseconds(2000) > DateTime.Now)
            {
                lastKeyAckBlinkTime = DateTime.Now;
                // ResendCommand does not go through the SentKey setter, so awaitingAcknowledgeTime
                // is not moved and the 2-second limit still holds.
                ResendCommand(_sentKey);
            }
        }

        protected virtual void ResendCommand(object command) { }

        private bool started = false;
        /// <summary>
        /// Every call clears BrakeTestEnded and PrintOutIsReady. Handlers are subscribed only on
        /// the first call after construction or Stop. The method returns true only for that call.
        /// </summary>
        public virtual bool Start()
        {
            BrakeTestEnded = false;
            PrintOutIsReady = false;
            if (!started)
            {
                started = true;
                // Demo mode only shows the demo guide text and subscribes no tester events.
                if (CoreControl.appControl.DemoMode)
                {
                    brakeTest.RealTimeData.GuideText = Translate("_DemoMode").ToUpper();
                }
                else
                {
                    // Show braketest connection lost.
                    brakeTest.CommunicationHost.OnBraketestEnd += BraketestEnd;
                    brakeTest.Communication.OnTestEnd +=  BraketestEnd;
                    brakeTest.RealTimeData.OnBraketestActiveChange += BraketestActiveChange;
                    // The reset event is subscribed only for connections that are not UDP.
                    if (brakeTest.Communication.Connection.Protocol != ConnectionProtocol.UDP)
                    {
                        brakeTest.RealTimeData.OnBraketestReset += BraketestReset;
                    }
                    brakeTest.Communication.OnDataPause += DataPausedHandler;

                    if (brakeTest.Communication.Connection.Protocol == ConnectionProtocol.UDP)
                    {
                        // Over UDP the command host is told which test is entered and by which
                        // operator; the operator id may be null.
                        CoreControl.appControl.CommHost.EnterBraketest(CoreControl.appControl.CurrentTest.GUID, CoreControl.appControl.CurrentOperator?.Guid);
                    }

                    brakeTest.RealTimeData.OnKeyAcknowledged += OnKeyAcknowledged;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The handlers subscribed in Start are removed here, so Start can add them again once
        /// started is set false below.
        /// </summary>
        public virtual void Stop()
        {
            // Show braketest connection lost.
            brakeTest.CommunicationHost.OnBraketestEnd -= BraketestEnd;
            brakeTest.Communication.OnTestEnd -= BraketestEnd;
            brakeTest.RealTimeData.OnBraketestActiveChange -= BraketestActiveChange;
            brakeTest.RealTimeData.OnBraketestReset -= BraketestReset;
            brakeTest.Communication.OnDataPause -= DataPausedHandler;
            brakeTest.RealTimeData.OnKeyAcknowledged -= OnKeyAcknowledged;
        

#pragma warning disable CS0618 // Type or member is obsolete
            // ExitBraketest is called for every protocol, not only UDP.
            CoreControl.appControl.CommHost.ExitBraketest();
#pragma warning restore CS0618 // Type or member is obsolete
            // Leaving setup mode through Stop puts the quick commands back without saving them.
            if (InSetupMode)
            {
                InSetupMode = false;
                brakeTest.ApplyQuickCommands();
            }
            started = false;
        }

        public virtual async Task UpLoadConfig()
        {
        }

        public bool EnterSetupMode()
        {
            // Setup mode can only be entered while no test runs. Stop comes first so tester events
            // are not handled during setup. The return value tells whether setup mode is active
            // afterwards.
            if (!IsRunning)
            {
                Stop();
                brakeTest.RealTimeData.ResetIrCmd();
                InSetupMode = true;
                brakeTest.ApplyQuickCommands();
            }
            return InSetupMode;
        }

        public void ExitSetupMode(bool save=false)
        {
            // Saving stores the chosen buttons; otherwise ApplyQuickCommands is called again. In
            // both cases Start subscribes the tester handlers again. Outside setup mode nothing
            // happens.
            if (InSetupMode)
            {
                InSetupMode = false;
                if (save)
                {
                    SaveQuickButtonSetup();
                }
                else
                {
                    brakeTest.ApplyQuickCommands();
                }
                // Restore mode of operation after setup mode.
                Start();
            }
        }

        protected abstract void ExecuteQuickButtonSetupCommand();

        public virtual void ChangeScale() { }

        private void ExecutePrintPreviewCommand()
        {
            LatestDialog = DialogType.PrintPreview;

            // X200 has its own print preview; every other system uses the X010 preview.
            if (BrakeSystemID == BrakeSystemIdentifier.X200)
            {
                navigationService.Navigate<PrintViewModelX200>();
            }
            else
            {
                navigationService.Navigate<PrintViewModelX010>();
            }            
        }

        private void ExecuteRecordPrintDemoCommand()
        {
            // Switches between writing demo print data and normal printing; any other mode
            // switches to writedemo.
            if (printViewModel.PrintModus == PrintPacketModus.writedemo)
            {
                printViewModel.PrintModus = PrintPacketModus.normal;
            }
            else
            {
                printViewModel.PrintModus = PrintPacketModus.writedemo;
            }
        }

        protected virtual void ExecuteSetBraketesterTimeCommand()
        {
            var dialogTitle = $"{BrakeSystemID} brake tester time synchronization";
            // Only tried when the tester connection reports FCConnected. The send runs on a pool
            // thread, and the confirmation is shown only after the send completes.
            if (brakeTest.Communication.FCConnected)
            {
                Task.Run(async () =>
                    {
                        await brakeTest.Communication.SendDateTime(DateTime.Now);
                        LocatorService.DialogMessage.ShowAsync(dialogTitle, "Current time has been sent to tester");

                    }
                );
            }
            else
            {
                LocatorService.DialogMessage.ShowAsync(dialogTitle, "No connection to tester");
            }
        }

        protected virtual void ExecuteTestCommand()
        {
        }

        private void ExecuteLoadPrintDemoCommand()
        {
            // Switches the print view model to reading demo data and then loads that data.
            printViewModel.PrintModus = PrintPacketModus.readdemo;
            printViewModel.ReadPrintDemoData();
        }

        private IPanelManager _panelManager;
        public DialogType LatestDialog = DialogType.None;

        private void ExecutePanelsCommand()
        {
            LatestDialog = DialogType.PanelSetup;
            navigationService.Navigate <BraketestPanelSettingsViewModel>(PanelManager.PanelConfiguration);
        }

        public IPanelManager PanelManager
        {
            get
            {
                return _panelManager;
            }
            // Assigning a manager subscribes PanelChange to its events.
            set
            {
                _panelManager = value;
                value.PanelChangeEventHandler += PanelChange;
            }
        }

        public bool PanelLeftUpCmdEnabled { get; private set; }

        public bool PanelLeftDnCmdEnabled { get; private set; }

        public bool PanelRightUpCmdEnabled { get; private set; }

        public bool PanelRightDnCmdEnabled { get; private set; }
        public bool PanelLeftUpOrDnEnabled => PanelLeftUpCmdEnabled || PanelLeftDnCmdEnabled;
        public bool PanelRightUpOrDnEnabled => PanelRightUpCmdEnabled || PanelRightDnCmdEnabled;
        /// <summary>
        /// e.left and e.right are panel positions. Up is allowed above 1, and down is allowed at 1
        /// or 2. Example: left=3 gives up only; left=1 gives down only; left=0 gives neither. Every
        /// derived flag is then notified, and MovePanelCommand is asked to check again whether it
        /// can run.
        /// </summary>
        public void PanelChange(object o, PanelChangeEventHandlerArgs e)
        {
            OnPropertyChanged(nameof(MergeQuickButtonsWithGuide));

            PanelLeftUpCmdEnabled = e.left > 1;
            PanelLeftDnCmdEnabled = e.left < 3 && e.left > 0;
            PanelRightUpCmdEnabled = e.right > 1;
            PanelRightDnCmdEnabled = e.right < 3 && e.right > 0;

            OnPropertyChanged(nameof(PanelLeftUpOrDnEnabled));
            OnPropertyChanged(nameof(PanelRightUpOrDnEnabled));
            OnPropertyChanged(nameof(PanelLeftUpCmdEnabled));
            OnPropertyChanged(nameof(PanelLeftDnCmdEnabled));
            OnPropertyChanged(nameof(PanelRightUpCmdEnabled));
            OnPropertyChanged(nameof(PanelRightDnCmdEnabled));
            MovePanelCommand.RaiseCanExecuteChanged();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void ExecuteBraketestPrintUDFCommand()
        {
        }

        /// <summary>
        /// Called when key data for a new test arrives.
        /// </summary>
        public void KeydataReceivedForNewTest()
        {
            // Reset brake test pages for new data
            printViewModel.Init();
        }

        private bool IsKeepAliveSignalActive
        {
            // Stored directly in settings; toggling does not call settings.Save here.
            get => settings.UseKeepAliveSignal;
            set => settings.UseKeepAliveSignal = value;
        }

        public string IsKeepAliveSignalActiveText =>  IsKeepAliveSignalActive ? "Keep-alive signal (active)" : "Keep-alive signal (inactive)" ;

        public void ExecuteToggleKeepAliveSignalCommand()
        {
            IsKeepAliveSignalActive = !IsKeepAliveSignalActive;
            OnPropertyChanged(nameof(IsKeepAliveSignalActiveText));
        }
    }

    /// <summary>
    /// Base for screens that choose which keypad buttons appear in the guide. Derived classes
    /// provide Buttons and the way the selection is saved.
    /// </summary>
    public abstract class ButtonSettingsViewModel: ViewModelBase
    {
        public List<KeyPadButton> Buttons { get; protected set; }

        protected List<KeyPadButton> buttonsInGuide = new List<KeyPadButton>();
        public List<KeyPadButton> ButtonsInGuide
        {
            get
            {
                return buttonsInGuide;
            }

            set
            {
                // Only a different list reference raises the notice. For this reason the add and
                // remove methods always build a new list instead of changing the old one.
                if (value != buttonsInGuide)
                {
                    buttonsInGuide = value;
                    OnPropertyChanged(nameof(ButtonsInGuide));
                }
            }
        }

        protected readonly TSettings settings;
        protected abstract void SaveQuickButtons();

        protected ButtonSettingsViewModel(TSettings settings)
        {
            this.settings = settings;
            // Changes are saved as soon as the user leaves with the back button.
            SaveImmediatelyOnBackButton = true;            
        }        

        public void AddButtonToGuide(int command)
        {
            // The button is looked up by command in Buttons. SingleOrDefault gives null when none
            // matches and throws when several share the command.
            var b = Buttons.SingleOrDefault((n) => n.Command == command);
            
            // Unknown commands and buttons already in the guide are skipped. Otherwise the button
            // is appended to the end of the copy.
            if ((b != null) && !ButtonsInGuide.Contains(Buttons.SingleOrDefault((n) => n.Command == command)))
            {
                var bCopy = new List<KeyPadButton>();
                bCopy.AddRange(ButtonsInGuide);
                bCopy.Add(b);
                ButtonsInGuide = bCopy;
            }
        }

        public void RemoveButtonFromGuide(int command)
        {
            var b = Buttons.SingleOrDefault((n) => n.Command == command);
            // Any known command produces a new list and a change notice, even when that button was
            // not in the guide.
            if (b != null)
            {
                var bCopy = new List<KeyPadButton>();
                bCopy.AddRange(ButtonsInGuide);
                bCopy.Remove(b);
                ButtonsInGuide = bCopy;
            }
        }

        public override void Save()
        {
            // Saving means only storing the quick-button selection, as the derived class does it.
            SaveQuickButtons();
        }
    }
 
}
