/*
 * Runs a live speed test against an X010 tester. The constructor builds a SpeedTest over a
 * communication object chosen from the current slot's tester; OnAppearing subscribes to its
 * distance, speed and target events and starts it; the handlers turn each reading into
 * N1-formatted strings for binding. A hold command copies the current readings into the next row
 * of the test's data list and moves to the next target, and clear-last steps back one row. Editing
 * targets navigates to SpeedTestTargetViewModel, and on return the targets are prepared again
 * while Ready is false. The test is stopped only when this page is popped.
 */
using Autofac;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ISettingsMenuHandler = TelroZa.Core.Interfaces.ISettingsMenuHandler;

namespace TelroZa.Core.ViewModels
{
    public class SpeedTestViewModel : ViewModelBaseCommunication, ISpeedometerViewModel
    {
        /// <summary>
        /// Created in the constructor; PageLoaded also places it in the current test slot.
        /// </summary>
        private SpeedTest speedTestData;
        private X010RealtimeBase x010RTBase;
        /// <summary>
        /// Zero-based index of the row the next hold will fill, which is also the number of holds
        /// recorded so far.
        /// </summary>
        private int speedTestHoldIndex;
        private bool ready;
        private TSettings settings;

        public event Action DoOnRefresh;

        private string distance = "0";
        private string speed = "0";
        private string targetDistance = "0";
        private string targetSpeed = "0";
        private string speedUnitText = "km/t";
        private readonly INavigationService navigationService;

        public ICommand SaveAndExitCommand
        {
            get;
            internal set;
        }

        public ICommand ClearLastCommand
        {
            get;
            internal set;
        }

        public Collection<Target> SpeedTargetItems = new Collection<Target>();

        private Autofac.IComponentContext componentContext;
        private bool navigating;

        public SpeedTestViewModel(Autofac.IComponentContext componentContext, ISettingsMenuHandler settingsMenuHandler, INavigationService navigationService) :
            base(settingsMenuHandler)
        {
            this.componentContext = componentContext;

            SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand);
            ClearLastCommand = new RelayCommand(ExecuteClearLastCommand);
            CmdSendCommand = new RelayCommand<object>(CmdSend);
            CancelAndExitCommand = new RelayCommand(CancelAndExit);
            EditTargetCommand = new RelayCommand(ExecuteEditTargetCommand);
            // The print command's CanExecute reads navigating, which blocks a second navigation
            // until OnAppearing clears the flag.
            PrintPreviewCommand = new RelayCommand(ExecutePrintPreviewCommand, () => !navigating);

            // Needs componentContext to be assigned above, because getCommunication resolves the
            // connection through it.
            speedTestData = new SpeedTest(getCommunication(), CoreControl.appControl.CommHost);

            settings = AppControl.Settings;
            this.navigationService = navigationService;
        }

        private void ExecutePrintPreviewCommand()
        {
            if (!navigating)
            {
                navigating = true;
                navigationService.Navigate<PrintViewModelSpeed>(SpeedTestData);
            }
        }

        /// <summary>
        /// Makes this SpeedTest the current slot's test; OnAppearing reaches the test's
        /// communication through that slot.
        /// </summary>
        public override async Task PageLoaded()
        {
            CoreControl.appControl.CurrentTestSlot.Test = speedTestData;
        }

        public override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                navigating = false;

                // Returning from a pushed page keeps the running test and its rows. Only a return
                // from the target editor reloads targets, with Ready false so that
                // SpeedTestDataItems reads null and the grid is unbound while PrepareTargets runs.
                if (LastAction == NavigatorAction.pop)
                {
                    if (editTarget)
                    {
                        editTarget = false;
                        Ready = false;
                        SelectedRowIndex = -1;
                        SelectedRowObject = null;
                        OnPropertyChanged("SpeedTestDataItems");
                        await SpeedTestData.PrepareTargets();
                        Ready = true;
                        OnPropertyChanged("UseDistanceTarget");
                        OnPropertyChanged("UseSpeedTarget");
                        OnPropertyChanged("SpeedTestDataItems");

                        // If time is too short for order and dynamic brake data to come, the system becomes unstable.
                        Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                    }

                    return;
                }

                // On a first appearance, resets the hold position and clears the data before
                // subscribing, so readings start from an empty list.
                SpeedTestHoldIndex = 0;
                speedTestData.Data.Clear();
                speedTestData.Data.DistanceHasChanged += DistanceHasChanged;
                SpeedTestData.Data.SpeedHasChanged += SpeedHasChanged;
                SpeedTestData.Data.TargetDistanceHasChanged += TargetDistanceHasChanged;
                SpeedTestData.Data.TargetSpeedHasChanged += TargetSpeedHasChanged;

                // Hooks the app-level connection status handler and asks for the current status,
                // so the display is right without waiting for the next change.
                if (CoreControl.appControl.CurrentTestSlot.Test.Communication != null)
                {
                    CoreControl.appControl.CurrentTestSlot.Test.Communication.OnCommunicationStatusChangedEvent +=
                        CoreControl.appControl.OnConnectionStatusChanged;
                    CoreControl.appControl.CurrentTestSlot.Test.Communication.RequestConnectionStatus();
                }

                // InitGUI runs only after Start completes, so Ready turns true once the test is
                // running.
                await Start();

                InitGUI();
            }
            catch (Exception)
            {
            }
        }

/// <summary>
/// Builds the tester communication. The device type is fixed to X010, and the protocol comes from
/// the current slot's tester, falling back to Bluetooth when there is none. Only MoxaTCP produces
/// an object: it resolves IConnectionMoxaTCP from the container with the device type's enum name as
/// deviceName and the configured X010 IP as ipAddress. Any other protocol returns null.
/// </summary>
private CommunicationBase getCommunication()
{
    CommunicationBase com = null;
    ConnectionProtocol protocol;
    BrakeSystemIdentifier devType = BrakeSystemIdentifier.NA;
    var settings = CoreControl.appControl.Settings;

    devType = BrakeSystemIdentifier.X010;
    var selected = this.SelectedTester;
    if (selected != null)
    {
        protocol = selected.Protocol;
    }
    else
    {
        protocol = ConnectionProtocol.Bluetooth;
    }
    switch (protocol)
    {
        case ConnectionProtocol.MoxaTCP:
            com = new CommX010Bluetooth(devType, this.componentContext.Resolve<Communication.Interfaces.IConnectionMoxaTCP>
                (new Autofac.Core.Parameter
                [] {
                    new Autofac.NamedParameter("deviceName", Enum.GetName(typeof(BrakeSystemIdentifier), devType)),
                    new Autofac.NamedParameter("ipAddress", settings.MoxaX010IP)
                }));
            break;
    }
    return com;
}

        public override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();

                // Stops the test only when this page is popped, so pushing the target editor or
                // print preview leaves it running.
                if (LastAction == NavigatorAction.pop)
                {
                    Stop();
                }
            }
            catch (Exception)
            {
            }
        }

        public InspectionTester SelectedTester => CoreControl.appControl.CurrentTestSlot?.Tester;

        public async Task Start()
        {
            await speedTestData.Start();
        }

        public void Stop()
        {
            // Sets Ready to false first, which makes SpeedTestDataItems null so the grid unbinds
            // before the test stops.
            Ready = false;
            speedTestData.Stop();
        }

        private void InitGUI()
        {
            // Clears the readouts and replaces the initial km/t with the test's own unit text.
            Distance = Speed = "0";
            SpeedUnitText = SpeedTestData.SpeedUnitText;

            // Runs only when rows exist. The setter ignores an unchanged value, so stepping to 1
            // first ensures that setting 0 raises a change even when 0 was already selected.
            if (SpeedTestDataItems?.Count > 0)
            {
                // Workaround. Design in DataGrid does not upprdate showing distance current target. Two updates is needed.
                SelectedRowIndex = 1;
                SelectedRowIndex = 0;
            }

            Ready = true;
            OnPropertyChanged("UseDistanceTarget");
            OnPropertyChanged("UseSpeedTarget");
        }

        /// <summary>
        /// Called for each update from the test's data. N1 gives one decimal, so 12.34 shows as
        /// "12.3" using the current culture's separators.
        /// </summary>
        private void DistanceHasChanged(float distance)
        {
            Distance = distance.ToString("N1");
        }

        private void SpeedHasChanged(float speed)
        {
            Speed = speed.ToString("N1");
        }

        /// <summary>
        /// A target of 0 or below, or no speed target in use, shows "-"; a target of 42.27 shows
        /// "42.3".
        /// </summary>
        private void TargetSpeedHasChanged(float targetSpeed)
        {
            if (targetSpeed > 0 && UseSpeedTarget)
            {
                TargetSpeed = targetSpeed.ToString("N1");
            }
            else
            {
                TargetSpeed = "-";
            }
        }

        /// <summary>
        /// Same rule as for speed: shows "-" unless the target is positive and distance targets are
        /// in use.
        /// </summary>
        private void TargetDistanceHasChanged(float targetDistance)
        {
            if (targetDistance > 0 && UseDistanceTarget)
            {
                TargetDistance = targetDistance.ToString("N1");
            }
            else
            {
                TargetDistance = "-";
            }
        }

        /// <summary>
        /// The bound parameter is converted to an X010_IR code and is always forwarded to the
        /// tester. For a hold, HandleHoldPress runs first. It is synchronous up to its first await,
        /// so it has already copied the readings into the row before the command is sent.
        /// </summary>
        private void CmdSend(object value)
        {
            int buttonValue = Convert.ToInt32(value);

            if (buttonValue == (int)X010_IR.CMD_HOLD)
            {
                HandleHoldPress();
            }

            ((ICommSpeedTester)speedTestData.Communication).SendCommand((X010_IR)buttonValue);
        }

        private void CancelAndExit()
        {
            LocatorService.Navigation.GoBack();
        }

        /// <summary>
        /// Does nothing when there are no rows. The first hold starts at row 0. Each hold writes
        /// No, distance, speed and both targets from the live data into the current row, advances
        /// the index, and moves to the next row, appending a new SpeedData when the list runs out.
        /// With 3 rows, the third hold sets the index to 3 and appends row No 4. Then it selects
        /// that row and asks the test for the next target.
        /// </summary>
        private async void HandleHoldPress()
        {
            if (SpeedTestDataItems == null || SpeedTestDataItems.Count == 0)
            {
                return;
            }

            if (currentDataObject == null && SpeedTestHoldIndex == 0 && SpeedTestDataItems.Count > 0)
            {
                currentDataObject = SpeedTestDataItems[0];
            }

            currentDataObject.No = SpeedTestHoldIndex + 1;
            currentDataObject.Distance = speedTestData.Data.Distance;
            currentDataObject.Speed = speedTestData.Data.Speed;
            currentDataObject.TargetDistance = speedTestData.Data.TargetDistance;
            currentDataObject.TargetSpeed = speedTestData.Data.TargetSpeed;
            OnPropertyChanged("SpeedTestDataItems");
            SpeedTestHoldIndex++;

            if (SpeedTestHoldIndex < SpeedTestDataItems.Count)
            {
                currentDataObject = SpeedTestDataItems[SpeedTestHoldIndex];
            }
            else
            {
                SpeedData item = new SpeedData(SpeedTestHoldIndex + 1);
                currentDataObject = item;
                SpeedTestDataItems.Add(item);
            }

            SelectedRowIndex = SpeedTestHoldIndex;
            await SpeedTestData.LoadNextTarget();
        }

        /// <summary>
        /// currentDataObject is the row the next hold writes into; it stays null until the first
        /// hold.
        /// </summary>
        private int selectedRowIndex;
        private SpeedData currentDataObject;
        private SpeedData selectedRowObject;
        private FontSizeConverter fsc = new FontSizeConverter();
        private bool editTarget;

        /// <summary>
        /// The setter ignores negative values, and an unchanged value raises no notification.
        /// </summary>
        public int SelectedRowIndex
        {
            get
            {
                return selectedRowIndex;
            }

            set
            {
                if (selectedRowIndex != value && value >= 0)
                {
                    selectedRowIndex = value;
                    OnPropertyChanged("SelectedRowIndex");
                }
            }
        }

        /// <summary>
        /// Only No is announced on change, and No is computed from the hold index, not from this
        /// row.
        /// </summary>
        public SpeedData SelectedRowObject
        {
            get
            {
                return selectedRowObject;
            }

            set
            {
                selectedRowObject = value;
                OnPropertyChanged("No");
            }
        }

        protected override string GetPageTitle()
        {
            return "_SpeedTest";
        }

        /// <summary>
        /// When the current test's speed status is already OK, a dialog asks before saving again:
        /// Yes saves and goes back, No closes the dialog and stays on the page. Otherwise it saves
        /// and goes back at once.
        /// </summary>
        private async void ExecuteSaveAndExitCommand()
        {
            if (CoreControl.appControl.CurrentTest.SpeedStatus == TTestStatus.OK)
            {
                Dictionary<string, Action> dialogActions = new Dictionary<string, Action>
                {
                    { "_Yes", () =>
                        {
                            speedTestData.Save();
                            LocatorService.Navigation.GoBack();
                        }
                    },
                    { "_No", () => {}
                    }
                };
                await LocatorService.DialogMessage.ShowAsync("_TheTestIsAlreadyDone", "_SaveAgain", dialogActions);
            }
            else
            {
                SpeedTestData.Save();
                LocatorService.Navigation.GoBack();
            }
        }

        /// <summary>
        /// One-based number of the row the next hold will record; for example "3" after two holds.
        /// </summary>
        public string No
        {
            get { return (SpeedTestHoldIndex + 1).ToString(); }
        }

        public int SpeedTestHoldIndex
        {
            get
            {
                return speedTestHoldIndex;
            }

            private set
            {
                speedTestHoldIndex = value;
                OnPropertyChanged("SpeedTestHoldIndex");
            }
        }

        public string SpeedUnitText
        {
            get
            {
                return speedUnitText;
            }

            set
            {
                if (speedUnitText != value)
                {
                    speedUnitText = value;
                    OnPropertyChanged("SpeedUnitText");
                }
            }
        }

        public string Distance
        {
            get
            {
                return distance;
            }

            // Also announces DistanceDiffPct and TargetDistance, so views re-read them on every
            // new reading.
            set
            {
                if (value != distance)
                {
                    distance = value;
                    OnPropertyChanged("Distance");
                    OnPropertyChanged("DistanceDiffPct");
                    OnPropertyChanged("TargetDistance");
                }
            }
        }

        public string Speed
        {
            get
            {
                return speed;
            }

            // Same as Distance: a new reading also announces SpeedDiffPct and TargetSpeed.
            set
            {
                if (value != speed)
                {
                    speed = value;
                    OnPropertyChanged("Speed");
                    OnPropertyChanged("SpeedDiffPct");
                    OnPropertyChanged("TargetSpeed");
                }
            }
        }

        /// <summary>
        /// Shows "-" whenever no distance target is in use, whatever value was last stored.
        /// </summary>
        public string TargetDistance
        {
            get
            {
                if (UseDistanceTarget)
                {
                    return targetDistance;
                }
                else
                {
                    return "-";
                }
            }

            set
            {
                if (value != targetDistance)
                {
                    targetDistance = value;
                    OnPropertyChanged("TargetDistance");
                }
            }
        }

        public string TargetSpeed
        {
            get
            {
                if (UseSpeedTarget)
                {
                    return targetSpeed;
                }
                else
                {
                    return "-";
                }
            }

            set
            {
                if (value != targetSpeed)
                {
                    targetSpeed = value;
                    OnPropertyChanged("TargetSpeed");
                }
            }
        }

        /// <summary>
        /// Shows "-" unless there is a positive target speed and speed targets are in use;
        /// otherwise shows the test's percentage with no decimals, so 4.6 shows as "5".
        /// </summary>
        public string SpeedDiffPct
        {
            get
            {
                string speedDiffPct = "-";
                if (speedTestData != null && speedTestData.Data.TargetSpeed > 0.0 && UseSpeedTarget)
                {
                    {
                        speedDiffPct = (speedTestData?.Data.SpeedDiffPct ?? 0).ToString("N0");
                    }
                }
                
                return speedDiffPct;
            }
        }

        public string DistanceDiffPct
        {
            get
            {
                string distanceDiffPct = "-";
                if (speedTestData.Data.TargetDistance > 0.0 && UseDistanceTarget)
                {
                    {
                        distanceDiffPct = (speedTestData?.Data.DistanceDiffPct ?? 0).ToString("N0");
                    }
                }

                return distanceDiffPct;
            }
        }

        /// <summary>
        /// False while SpeedTestDataItems is null, which includes every moment Ready is false, so
        /// the target readouts show "-" during those times.
        /// </summary>
        public bool UseDistanceTarget
        {
            get
            {
                if (SpeedTestDataItems == null)
                {
                    return false;
                }
                else
                {
                    return SpeedTestDataItems.UseDistanceTarget;
                }
            }
        }

        public bool UseSpeedTarget
        {
            get
            {
                if (SpeedTestDataItems == null)
                {
                    return false;
                }
                else
                {
                    return SpeedTestDataItems.UseSpeedTarget;
                }
            }
        }

        public bool UseTarget
        {
            get { return UseDistanceTarget || UseSpeedTarget; }
        }

        /// <summary>
        /// Picks the Xamarin.Forms named size "Micro" when both targets are shown and "Small"
        /// otherwise, converting the name through FontSizeConverter.
        /// </summary>
        public double ColumnFontSize0
        {
            get { return (double)fsc.ConvertFromInvariantString(UseDistanceTarget && UseSpeedTarget ? "Micro" : "Small"); }
        }

        /// <summary>
        /// Shrinks the columns as target columns are added: 20 with no targets, 15 with one kind,
        /// 10 with both.
        /// </summary>
        public double ColumnFontSize
        {
            get
            {
                if (UseDistanceTarget && UseSpeedTarget)
                { return 10d; }

                if (UseDistanceTarget || UseSpeedTarget)
                { return 15d; }

                return 20d;
            }
        }

        /// <summary>
        /// The test counts as in progress whenever it holds any data.
        /// </summary>
        protected override bool TestInProgress()
        {
            return SpeedTestData.ContainsData();
        }

        public string SpeedTesterStatus
        {
            get { return speedTestData.StatusText; }
        }

        /// <summary>
        /// Also announces SpeedTestDataItems, since that property reads null whenever Ready is
        /// false.
        /// </summary>
        public bool Ready
        {
            get
            {
                return ready;
            }

            set
            {
                ready = value;
                OnPropertyChanged("Ready");
                OnPropertyChanged("SpeedTestDataItems");
            }
        }

        /// <summary>
        /// Null until Ready is true, so bindings see no rows during start-up, target preparation
        /// and after Stop.
        /// </summary>
        public SpeedTestDataCollection SpeedTestDataItems
        {
            get
            {
                return Ready && speedTestData != null ? speedTestData.DataList : null;
            }
        }

        public X010RealtimeBase X010RTBase
        {
            get
            {
                return x010RTBase;
            }

            set
            {
                if (x010RTBase != value)
                {
                    x010RTBase = value;
                    OnPropertyChanged("X010RTBase");
                }
            }
        }

        public SpeedTest SpeedTestData
        {
            get
            {
                return speedTestData;
            }
        }

        /// <summary>
        /// Works only after at least one hold. It steps the index back, has the test drop its last
        /// entry, and points the next hold at that row so it is overwritten; after 3 holds, the
        /// next hold rewrites row index 2.
        /// </summary>
        private void ExecuteClearLastCommand()
        {
            if (SpeedTestHoldIndex >= 1)
            {
                SpeedTestHoldIndex -= 1;
                speedTestData.ClearLast();
                currentDataObject = SpeedTestDataItems[SpeedTestHoldIndex];
                SelectedRowIndex--;
                OnPropertyChanged("SpeedTestDataItems");
            }
        }

        /// <summary>
        /// The flag makes OnAppearing prepare the targets again on return from the target page,
        /// instead of keeping the old ones.
        /// </summary>
        public void ExecuteEditTargetCommand()
        {
            editTarget = true;
            navigationService.Navigate<SpeedTestTargetViewModel>(null);
        }

        public ICommand CancelAndExitCommand { get; set; }
        public ICommand CmdSendCommand { get; set; }
        public ICommand KeyPadPressedCommand { get; }
        public ICommand PrintPreviewCommand { get; }
        public ICommand EditTargetCommand { get; }
        public bool AllowRowChange { get; set; }
    }
}
