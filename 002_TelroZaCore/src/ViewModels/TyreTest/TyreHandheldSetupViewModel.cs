/*
 * Lets the user pick a handheld tread scanner, ask the server for the current list of handhelds,
 * connect to or disconnect from one, and restart the scan server. Each request is a byte array
 * sent through CommHost.SendVehicleTyreData that starts with a four-byte command code followed by
 * the current test GUID. After a list or connect request, PollServerForRequestResult resends the
 * command until a reply arrives through TyreTreadEvent.DataFromHandheldSigmaVision or 60 rounds
 * pass. The reply handler clears the shared pollServer flag, which ends the loop, and uses the
 * inConnecting and updateOnceOnRequestDone flags so each request takes one reply. A successful
 * connect stores the scanner in the settings and navigates to TyreHandheldMainViewModel.
 */
using TelroZa.Core.Helpers;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Enums;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Events;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;

namespace TelroZa.Core.ViewModels.TyreTest
{
    public class TyreHandheldSetupViewModel : TyreTreadBase
    {
        #region Fields

        /// <summary>
        /// Counts poll rounds for the current request; it is set to 0 before each poll loop starts
        /// and compared against 60.
        /// </summary>
        private int pollCounter;

        /// <summary>
        /// Keeps the poll loop running; cleared by any incoming reply, by the 60-round timeout, or
        /// never set again until the next request.
        /// </summary>
        private bool pollServer;

        private bool waitbarActive;

        /// <summary>
        /// Set false when a connect starts and true on the first successful connect reply, so a
        /// repeated success reply cannot navigate a second time.
        /// </summary>
        private bool TyreHandheldMainViewVisible;

        private string waitbarText;

        private List<string> availableScanneres;

        /// <summary>
        /// True only from ConnectHandheld until the first connect reply; connect replies arriving
        /// outside that window are ignored.
        /// </summary>
        private bool inConnecting;

        /// <summary>
        /// Cleared by RefreshHandheldScanner and set by the first successful list reply, so further
        /// list replies for the same request are ignored.
        /// </summary>
        private bool updateOnceOnRequestDone;

        private IDataService dataService;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Fires DoOnScanTimerTick two seconds after Start, used to re-enable connecting after a
        /// server reset.
        /// </summary>
        public IThreadPoolTimerWrapper ResetScanServerTimer { get; set; }

        /// <summary>
        /// Command to connect to given handheld
        /// </summary>
        public ICommand ConnectHandheldCommand { get; set; }

        /// <summary>
        /// Command to disconnect from handheld
        /// </summary>
        public ICommand DisconnectHandheldCommand { get; set; }

        /// <summary>
        /// Command to do request a sigma server restart
        /// </summary>
        public ICommand ResetScanServerCommand { get; set; }

        /// <summary>
        /// Command to request a new list of available handhelds
        /// </summary>
        public ICommand RefreshHandheldScannerCommand { get; set; }

        /// <summary>
        /// Command to do a test
        /// </summary>
        public ICommand TestGetHandheldCommand { get; set; }

        /// <summary>
        /// Command to do a test
        /// </summary>
        public ICommand TestConnectCommand { get; set; }

        /// <summary>
        /// Is the waitbar active
        /// </summary>
        public bool WaitbarActive
        {
            get
            {
                return waitbarActive;
            }

            set
            {
                if (value != waitbarActive)
                {
                    waitbarActive = value;
                    OnPropertyChanged("WaitbarActive");
                }
            }
        }

        /// <summary>
        /// The list of handhelds available for selection
        /// </summary>
        public List<string> AvailableScanneres
        {
            get
            {
                return availableScanneres;
            }

            set
            {
                if (value != availableScanneres)
                {
                    availableScanneres = value;
                    OnPropertyChanged("AvailableScanneres");
                }
            }
        }

        /// <summary>
        /// Text displayed at the waitbar
        /// </summary>
        public string WaitbarText
        {
            get
            {
                return waitbarText;
            }
            set
            {
                if (value != waitbarText)
                {
                    waitbarText = value;
                    OnPropertyChanged("WaitbarText");
                }
            }
        }

        /// <summary>
        /// Is the connect button enabled
        /// </summary>
        public bool ConnectHandheldEnabled
        {
            get
            {
                // Enabled only when both the readiness flag is set and a scanner is selected; for
                // example, after a reset with a scanner selected it stays false until the timer
                // tick restores the flag.
                return serverExpectedToBeReady && !string.IsNullOrEmpty(SelectedScanner);
            }

            set
            {
                // The setter writes only the readiness flag, not the computed result, and raises
                // the change on every call so the view re-reads the getter.
                serverExpectedToBeReady = value;
                OnPropertyChanged("ConnectHandheldEnabled");
            }
        }

        private bool showDisconnectButton = true;

        private bool serverExpectedToBeReady = true;

        public bool ShowDisconnectButton
        {
            get
            {
                return showDisconnectButton;
            }

            set
            {
                if (value != showDisconnectButton)
                {
                    showDisconnectButton = value;
                    OnPropertyChanged("ShowDisconnectButton");
                }
            }
        }

        #endregion Properties

        #region Constructor

        public TyreHandheldSetupViewModel(ISettingsMenuHandler settingsMenuHandler, IDataService dataService) : base(settingsMenuHandler, dataService)
        {
            // The setup runs on a background task so the constructor can await the equipment
            // lookup, which means the commands stay null until that task reaches them; their
            // change is raised then, so a view bound before that reads them again.
            Task.Factory.StartNew(async () => {
                this.dataService = dataService;
                ClockWiseScanDirection = true;
                ConnectHandheldCommand = new RelayCommand(ConnectHandheld);
                DisconnectHandheldCommand = new RelayCommand(ExecuteDisconnectHandheldCommand);
                RefreshHandheldScannerCommand = new RelayCommand(RefreshHandheldScanner);
                ResetScanServerCommand = new RelayCommand(ExecuteResetScanServerCommand);
                OnPropertyChanged("ConnectHandheldCommand");
                OnPropertyChanged("DisconnectHandheldCommand");
                OnPropertyChanged("RefreshHandheldScannerCommand");
                OnPropertyChanged("ResetScanServerCommand");
                // The timer is created here but not started; only ExecuteResetScanServerCommand
                // starts it.
                ResetScanServerTimer = new ThreadPoolTimerWrapper(DoOnScanTimerTick, new TimeSpan(0, 0, 0, 2, 0));
                TyreTreadEvent.DataFromHandheldSigmaVision += DataFromHandheldSigmaVision;

                CurrentEquipment = await dataService.GetEquipmentAsync();
                // Only equipment whose GUIDType equals SigmavisionTreadReaderGUID contributes
                // serial numbers; this local list is what the picker shows before any server
                // refresh.
                SigmaVisionSerials = CurrentEquipment.Where(n => n.GUIDType == SigmavisionTreadReaderGUID).Select(n => n.SerialNo).ToList();

                StatusMessage = string.Empty;
                AvailableScanneres = SigmaVisionSerials;
                // The scanner remembered in memory wins; the one stored in the settings is used
                // only when none is remembered.
                if (string.IsNullOrEmpty(previousScannerConnected))
                {
                    previousScannerConnected = CoreControl.appControl.Settings.TireThreadScanner;
                }

                // The remembered scanner is selected only if it is still in the list; otherwise
                // the first entry is taken.
                if (!string.IsNullOrEmpty(previousScannerConnected) && AvailableScanneres.Contains(previousScannerConnected))
                {
                    SelectedScanner = previousScannerConnected;
                }
                else
                {
                    SelectedScanner = AvailableScanneres?.First();
                }
                return;
            });
        }

        private void DoOnScanTimerTick(object state)
        {
            // Stopping first makes the tick run once per Start.
            ResetScanServerTimer.Stop();
            ConnectHandheldEnabled = true;
        }

        /// <summary>
        /// Display the notice about the server restart
        /// </summary>
        private void DisplayRestartNotice()
        {
            // The page title is appended directly after the translated reset text.
            string title = Translate("_ResetTireScanServer") + PageTitle;

            string message = Translate("_RestartBeforeConnect");

            // background worker does not allow invokation of UI thread, so...
            IDialogMessageService dialogMessageService = new LocatorService().DialogMessageService();
            Dictionary<string, Action> overridenCancelFunctions = new Dictionary<string, Action>();
            overridenCancelFunctions.Add("_Close", () => { return; });

            // The alert runs on its own task and is not awaited, so the reset command returns
            // before the dialog is closed.
            Task.Run(() => (dialogMessageService.Alert(title, message, "OK", " ")));
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Reset the sigmavision scan server
        /// </summary>
        private void ExecuteResetScanServerCommand()
        {
            // Connecting is disabled and the timer started right after the reset request, so two
            // seconds later DoOnScanTimerTick re-enables it.
            ResetServer();
            ConnectHandheldEnabled = false;
            ResetScanServerTimer.Start();
            DisplayRestartNotice();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Readiness and status are reset only when the page is pushed; coming back by pop
            // keeps them, for example a reset still waiting for its timer.
            if (LastAction == NavigatorAction.push)
            {
                serverExpectedToBeReady = true;
                StatusMessage = "";
            }
        }

        public override void OnDisappearing()
        {
            // Disconnects only when the page itself is popped; navigating forward to the main view
            // after a connect leaves the handheld connected.
            if (LastAction == NavigatorAction.pop)
            {
                DisconnectHandheld();
            }
        }

        private void DataFromHandheldSigmaVision(byte[] data)
        {
            // The reply holds the command code in bytes 6 to 9, the outcome flag in byte 10, a
            // 256-byte error text from byte 11 and a payload from byte 267.
            var command = (TyreTreadCommands)BitConverter.ToInt32(data.Skip(6).Take(4).ToArray(), 0);
            var outcome = BitConverter.ToBoolean(data.Skip(10).Take(1).ToArray(), 0);
            var errorMessage = StringLib.ByteArrayToString(
                data.Skip(11).Take(256).ToArray()).Trim();
            StatusMessage = string.Empty;
            // Every reply, whatever its command, stops the poll loop and hides the waitbar.
            pollServer = WaitbarActive = false;
            if (command == TyreTreadCommands.AcquireRequestPollHandheld && !updateOnceOnRequestDone)
            {
                if (outcome)
                {
                    updateOnceOnRequestDone = true;
                    string[] availableHandhelds = StringLib.ByteArrayToString(
                        data.Skip(267).Take(256).ToArray()).Trim().Split(',');
                    StatusMessage = Translate("_ScannerListUpdated");
                    List<string> sl = availableHandhelds.Select(handheldSerial => handheldSerial.Trim()).ToList();
                    if (sl.Any())
                    {
                        AvailableScanneres = sl;
                        LocatorService.DialogMessage.ShowAsync("", StatusMessage);
                    }
                }
                else
                {
                    StatusMessage = $"{Translate("_ErrorRequestingHandheldList")} : {errorMessage}";
                }
            }
            else if (command == TyreTreadCommands.ConnectRequestPollHandheld && inConnecting)
            {
                inConnecting = false;
                // Success navigates only while the main view is not yet marked visible; a failed
                // reply or a late duplicate falls to the error branch.
                if (outcome && TyreHandheldMainViewVisible == false)
                {
                    TyreHandheldMainViewVisible = true;
                    previousScannerConnected = SelectedScanner;
                    // The connected scanner is both kept in memory and saved to the settings, so
                    // the constructor can preselect it next time.
                    CoreControl.appControl.Settings.TireThreadScanner = SelectedScanner;
                    CoreControl.appControl.Settings.Save();
                    // batteryHack is read as a four-byte integer from offset 267 of the connect
                    // reply.
                    batteryHack = BitConverter.ToInt32(data.Skip(267).Take(4).ToArray(), 0);

                    // Navigation is queued on the core dispatcher instead of running inside the
                    // event handler.
                    CoreControl.appControl.CoreDispatcher.BeginInvoke(delegate
                    {
                        LocatorService.Navigation.Navigate<TyreHandheldMainViewModel>();
                    });
                }
                else
                {
                    // Shows the disconnect button again so the user can leave after a failed
                    // connect.
                    ShowDisconnectButton = true;
                    StatusMessage = $"{Translate("_ErrorConectingToHandheld")} : {errorMessage}";
                }
            }
        }

        /// <summary>
        /// Perform a request to update the handheld list
        /// </summary>
        private void RefreshHandheldScanner()
        {
            WaitbarText = Translate("_SearchingForHandheldDevices");
            WaitbarActive = true;

            // Ready for a new connection
            inConnecting = false;
            updateOnceOnRequestDone = false;
            // Selection and list are cleared before the request so old entries are not shown while
            // the new list is fetched.
            SelectedScanner = null!;
            AvailableScanneres?.Clear();

            // A list request carries only the command code and the test GUID.
            byte[] request = BitConverter.GetBytes((int)TyreTreadCommands.AcquireRequestPollHandheld)
                .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).ToArray();
            CoreControl.appControl.CommHost.SendVehicleTyreData(request);

            pollCounter = 0;
            PollServerForRequestResult(TyreTreadCommands.AcquireRequestPollHandheld);
        }

        /// <summary>
        /// connect to the working handheld
        /// </summary>
        private void ConnectHandheld()
        {
            if (!string.IsNullOrEmpty(SelectedScanner))
            {
                TyreHandheldMainViewVisible = false;
                inConnecting = true;
                WaitbarText = Translate("_ConnectingToHandheldDevice");
                WaitbarActive = true;

                int hasDoubleTyres = 0;

                // The double-tyre flag is 1 only when the tyre type selector is visible and its
                // value differs from the translated "_Summer" text; a hidden selector always sends
                // 0.
                if (TyreTypeVisible)
                {
                    hasDoubleTyres = SelectedTyreType != Translate("_Summer") ? 1 : 0;
                }

                // The scanner id is copied into a fixed 256-byte block so the fields after it stay
                // at fixed offsets; CopyTo throws if the encoded id is longer.
                byte[] scannerID = new byte[256];
                StringToByteArray(SelectedScanner).CopyTo(scannerID, 0);

                // Connect request layout: command code, test GUID, Vehicleclass, the 256-byte
                // scanner block, then the double-tyre flag.
                byte[] request = BitConverter.GetBytes((int)TyreTreadCommands.ConnectRequestPollHandheld)
                    .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID))
                    .Concat(BitConverter.GetBytes(Vehicleclass))
                    .Concat(scannerID)
                    .Concat(BitConverter.GetBytes(hasDoubleTyres)).ToArray();

                CoreControl.appControl.CommHost.SendVehicleTyreData(request);
                pollCounter = 0;
                PollServerForRequestResult(TyreTreadCommands.ConnectRequestPollHandheld);
            }
        }

        private void ExecuteDisconnectHandheldCommand()
        {
            // Only navigates back; the disconnect request itself is sent by OnDisappearing when
            // the pop happens.
            CoreControl.appControl.CoreDispatcher.BeginInvoke(() => LocatorService.Navigation.GoBack());
        }

        private void DisconnectHandheld()
        {
            if (!string.IsNullOrEmpty(SelectedScanner))
            {
                byte[] scannerID = new byte[256];
                StringToByteArray(SelectedScanner).CopyTo(scannerID, 0);
                // Disconnect is sent once and is not followed by polling.
                byte[] request = BitConverter.GetBytes((int)TyreTreadCommands.DisconnectRequestHandheld)
                    .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID))
                    .Concat(scannerID).ToArray();
                CoreControl.appControl.CommHost.SendVehicleTyreData(request);
            }
        }

        private void PollServerForRequestResult(TyreTreadCommands command)
        {
            // The flag is set before the loop task starts so the first check after the delay sees
            // it.
            pollServer = true;
            Task.Factory.StartNew(async () => {
                while (pollServer)
                {
                    await Task.Delay(Poll_Interval);
                    // Checked again after the delay because a reply may have cleared the flag
                    // while waiting.
                    if (pollServer)
                    {
                        byte[] request = BitConverter.GetBytes((int)command)
                            .Concat(StringToByteArray(CoreControl.appControl.CurrentTest.GUID)).ToArray();
                        CoreControl.appControl.CommHost.SendVehicleTyreData(request);
                    }
                    pollCounter++;
                    // After 60 rounds the loop stops, hides the waitbar, refreshes the connect
                    // button state and tells the user no reply came.
                    if (pollServer && pollCounter >= 60)
                    {
                        pollServer = false;
                        WaitbarActive = false;
                        OnPropertyChanged("ConnectHandheldEnabled");
                        await LocatorService.DialogMessage.ShowAsync("", Translate("_NoReplyFromHandheld"));
                    }
                }
            });
        }
        #endregion Methods
    }
}
