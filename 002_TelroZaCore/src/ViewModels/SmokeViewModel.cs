/*
 * Runs a smoke-opacity emission test screen: it keeps an ordered list of SmokeItem accelerations,
 * a current item that receives new values, and the guide and button texts shown for a CAP3200
 * tester. The constructor loads the stored items for the current test GUID, blocking until they
 * arrive, and then accepts changes so that the loaded data counts as unchanged. New accelerations
 * enter through AddNewSmokeTest, AddTest or the add command, and collection events set the change
 * flag. Saving runs only while HasChanges is true. It builds a version 1 or version 2 payload
 * string, sends it over UDP and then stores each list item through the data service. The zero-K
 * flags are tied together: receiving an acceleration turns off zero-K registration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// CloseAction, PageTitle, Translate, IsChanged and DoOnException are members this class uses
    /// but does not declare here.
    /// </summary>
    public class SmokeViewModel : ViewModelBaseCommunication, ISmokeViewModel, IEmissionViewModel
    {
        #region private fields

        private string button1Text = "";
        private string button2Text = "";
        private string button3Text = "";
        private string button4Text = "";
        /// <summary>
        /// The item that new values go into. After the first acceleration it is usually not in
        /// TestList until the next AddNewSmokeTest call inserts it.
        /// </summary>
        private SmokeItem currentTest;
        private string guideText = "";
        private string guideTextRaw = "";
        private readonly IDataService dataService;
        private double deltaK;
        private double deltaOpacity;
        private bool hasChanges;
        private double initializationProgress;
        private bool isButtonPanelVisible;
        private bool isTestListVisible;
        private bool isTxtGuideVisible;
        private bool lastAccRemoved;
        private bool manualInput;
        private string mileage = "0";
        /// <summary>
        /// The item whose values fill a version 1 payload. RemoveLastTest sets it, and
        /// PrepareForSending falls back to CurrentTest when it is null.
        /// </summary>
        private SmokeItem TestToSave;
        private bool usesMoreThanOneAcceleration = true;
        private bool _accelerationReceived;
        private bool isEditEnabled;
        private double typeSpecific;
        private double oilTemperature;
        private bool registerZeroK;
        private bool _allowZeroKRegistration;
        private bool _potentiallyAllowZeroKRegistration;
        /// <summary>
        /// True while TestList holds only the row that AddNewSmokeTest added directly to an empty
        /// list. The next insert swaps that row out, so it is not counted twice.
        /// </summary>
        private bool defaultRowAdded;
        private string year = "0";
        #endregion

        public ICommand AddResultCommand { get; }

        public string Button1Text
        {
            get { return button1Text; }
            set
            {
                // Setting any button text, even an empty one, shows the button panel.
                IsButtonPanelVisible = true;
                SetProperty(ref button1Text, value);
            }
        }

        public string Button2Text
        {
            get { return button2Text; }
            set
            {
                IsButtonPanelVisible = true;
                SetProperty(ref button2Text, value);
            }
        }

        public string Button3Text
        {
            get { return button3Text; }
            set
            {
                IsButtonPanelVisible = true;
                SetProperty(ref button3Text, value);
            }
        }

        public string Button4Text
        {
            get { return button4Text; }
            set
            {
                IsButtonPanelVisible = true;
                SetProperty(ref button4Text, value);
            }
        }

        public ICommand ButtonCommand { get; }
        public ICommand CancelCommand { get; }

        public SmokeItem CurrentTest
        {
            get => currentTest;
            set
            {
                currentTest = value;
                // Setting null stores the value but raises no change notification, so bindings
                // keep showing the previous item.
                if (value != null) OnPropertyChanged();
            }
        }

        public string GuideText
        {
            // Strips every "- " pair for display, so "- Accelerate -" becomes "Accelerate -".
            get => guideText.Replace("- ", "");
            set
            {
                IsTxtGuideVisible = true;
                SetProperty(ref guideText, value);
            }
        }

        public string GuideTextRaw
        {
            get => guideText.Replace("- ", "");
            set => SetProperty(ref guideTextRaw, value, nameof(GuideTextRaw), nameof(GuideTextASCII));
        }

        public string GuideTextASCII
        {
            get
            {
                var temp = "";
                // Lists each character followed by its character code and a semicolon, so "AB"
                // gives "A65;B66;".
                foreach (char c in guideTextRaw) temp += c + "" + (int)c + ";";

                return temp;
            }
        }

        public bool AccelerationReceived
        {
            get => _accelerationReceived;
            set
            {
                // Also notifies HasChanges, because HasChanges reads this flag.
                SetProperty(ref _accelerationReceived, value, nameof(AccelerationReceived), "HasChanges");
                if (value)
                {
                    // A received acceleration cancels any pending zero-K registration. Setting
                    // AllowZeroKRegistration false also prevents the dialog from opening.
                    RegisterZeroK = false;
                    AllowZeroKRegistration = false;
                }
            }
        }

        public bool HasChanges
        {
            get
            {
                // With no current item there is nothing to save, even if the list itself has
                // changed.
                if (CurrentTest == null) return false;

                if (hasChanges) return true;

                if (AccelerationReceived) return true;

                // Edited rows in the list count only while editing is enabled.
                if (isEditEnabled && TestList.Any(item => item.IsChanged)) return true;

                if (CurrentTest.IsChanged) return true;

                if (RegisterZeroK) return true;

                return false;
            }
        }

        public double InitializationProgress
        {
            get { return initializationProgress; }
            set { SetProperty(ref initializationProgress, value); }
        }

        public bool IsButtonPanelVisible
        {
            get { return isButtonPanelVisible; }
            set { SetProperty(ref isButtonPanelVisible, value); }
        }

        public bool IsEditEnabled
        {
            get => isEditEnabled;
            // Also notifies IsOilEditEnabled, which depends on this flag.
            set => SetProperty(ref isEditEnabled, value, "", "IsOilEditEnabled");
        }

        public bool IsOilEditEnabled => isEditEnabled || CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA);

        public bool IsMileageVisible => !CoreControl.appControl.RBTMode && !CoreControl.appControl.StandAloneMode;

        public bool IsRemoveTestEnabled => TestList.Count > 1;


        public bool IsTestListVisible
        {
            // Stays hidden until the list has at least two rows, whatever the stored flag says.
            get => isTestListVisible && TestList != null && TestList.Count > 1;
            set { SetProperty(ref isTestListVisible, value); }
        }

        public bool IsTxtGuideVisible
        {
            get { return isTxtGuideVisible; }
            set { SetProperty(ref isTxtGuideVisible, value); }
        }

        public bool IsYearVisible => !CoreControl.appControl.RBTMode && !CoreControl.appControl.StandAloneMode;

        public string Mileage
        {
            get => mileage;
            set { SetProperty(ref mileage, value); }
        }

        public string NoDecimalPointRegex => StringLib.NoDecimalPointRegex;

        /// <summary>
        /// True only when the tester communicates through CommCAP3200 and the guide-mode setting is
        /// on.
        /// </summary>
        public bool GuidedMode => CoreControl.appControl.CurrentTestSlot.Test.Communication is CommCAP3200 && CoreControl.appControl.Settings.CapelecSmokeGuideMode;

        public bool GuidedModeDebug => GuidedMode && CoreControl.appControl.Settings.DebugMode;

        public string OnlyOneDecimalPointRegex => StringLib.OnlyOneDecimalPointRegex;

        public ICommand RemoveResultCommand { get; }

        public ICommand SaveAndExitCommand { get; }

        public byte SmokeVersion { get; private set; }

        /// <summary>
        ///     Liste med alle målepunkter
        /// </summary>
        public ObservableCollection<SmokeItem> TestList { get; }

        public double TypeSpec
        {
            get { return typeSpecific; }
            set { SetProperty(ref typeSpecific, value); }
        }

        public double OilTemperature
        {
            get { 
                // A current item's oil temperature above 1 overrides the stored value. With 0 or 1
                // the value entered here is shown instead.
                if (CurrentTest?.OilTemperature > 1) return CurrentTest.OilTemperature;
                else return oilTemperature; 
            }
            set { SetProperty(ref oilTemperature, value); }
        }

        public bool UsesMoreThanOneAcceleration
        {
            get => usesMoreThanOneAcceleration;
            set => SetProperty(ref usesMoreThanOneAcceleration, value);
        }

        public string Year
        {
            get => year;
            set => SetProperty(ref year, value);
        }

        public bool RegisterZeroK
        {
            get => registerZeroK;
            set => SetProperty(ref registerZeroK, value, nameof(RegisterZeroK), "HasChanges");
        }

        public bool AllowZeroKRegistration
        {
            // Reads true only while no acceleration has arrived, the potential flag is set and the
            // stored flag is set.
            get => PotentiallyAllowZeroKRegistration && _allowZeroKRegistration;
            set
            {
                // The dialog opens only when the value really changes to true. Setting true again
                // does nothing.
                if (SetProperty(ref _allowZeroKRegistration, value) && _allowZeroKRegistration)
                    Register0KDialog();
            }
        }

        private async void Register0KDialog()
        {
            // The setter runs on the main thread, where the blocking Alert would wait for itself.
            RegisterZeroK = await LocatorService.DialogMessage.ShowAlertAsync(Translate("_RepeatedZeroKAccelerations"),
                Translate("_RegZeroK"), Translate("_OK"), Translate("_Cancel"));
        }

        public string RegZeroProgressText
        {
            get => _regZeroProgressText;
            set => SetProperty(ref _regZeroProgressText, value);
        }
        private string _regZeroProgressText = "";
        public bool PotentiallyAllowZeroKRegistration
        {
            // Reads false as soon as an acceleration has been received, whatever was stored.
            get => !AccelerationReceived && _potentiallyAllowZeroKRegistration;
            set => _potentiallyAllowZeroKRegistration = value;
        }
        public SmokeViewModel(IDataService dataService, ISettingsMenuHandler settingsMenuHandler) : base(settingsMenuHandler)
        {
            this.dataService = dataService;
            SmokeVersion = 1;
            PageTitle = "_SmokeTest";
            SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand);
            CancelCommand = new RelayCommand(() => { ExitWithWarning(true); });
            // The add command can execute only while more than one acceleration is in use.
            AddResultCommand = new RelayCommand(ExecuteAddResultCommand, () => UsesMoreThanOneAcceleration);
            RemoveResultCommand = new RelayCommand(ExecuteRemoveResultCommand);
            ButtonCommand = new RelayCommand<object>(ExecuteButtonCommand);
            TestList = new ObservableCollection<SmokeItem>();
            // The handler is attached before Initialize, so loading items sets hasChanges.
            // Initialize then clears it again through AcceptChanges.
            TestList.CollectionChanged += testList_CollectionChanged;

            Initialize();
        }

        private void ClearAll()
        {
            GuideText = "";
            // The old item is emptied and the list is cleared before AddNewSmokeTest runs. That
            // makes AddNewSmokeTest take its empty-list branch and add a fresh placeholder row.
            CurrentTest?.Clear();
            TestToSave = null;
            TestList.Clear();
            AddNewSmokeTest();
            AccelerationReceived = false;
        }

        private void ExecuteAddResultCommand()
        {
            if (!manualInput)
            {
                return;
            }
            // Refuses to add while the current item has no positive measurement.
            if (!CanAddNewSmokeTest())
                return;

            IsTestListVisible = true;
            foreach (var item in TestList)
            {
                // An all-zero row already in the list is reused as the current item instead of
                // adding another empty row.
                if (item.AccTime == 0 &&
                    item.KValue == 0 &&
                    item.OilTemperature == 0 &&
                    item.Opacity == 0 &&
                    item.RpmMax == 0 &&
                    item.RpmMin == 0)
                {
                    CurrentTest = item;
                    return;
                }
            }
            // Copies the entered oil temperature into the current item before it is replaced, but
            // only if the item has none.
            if (IsOilEditEnabled && CurrentTest.OilTemperature < 1 && OilTemperature > 1)
                CurrentTest.OilTemperature = OilTemperature;
            CurrentTest = AddNewSmokeTest();

            OnPropertyChanged("IsRemoveTestEnabled");
        }

        private void ExecuteButtonCommand(object p)
        {
            var cpm = CoreControl.appControl.CurrentTestSlot.Test.Communication as CommCAP3200;
            var buttonText = p.ToString();
            if (cpm == null)
                return;
            // Forwards the pressed button's text to the CAP3200 connection. Other testers ignore
            // the press.
            cpm.ButtonPressed(buttonText);
        }

        private async void ExecuteRemoveResultCommand()
        {
            if (CurrentTest == null)
                return;

            var result = new Dictionary<string, Action>
            {
                {
                    "Yes",
                    () =>
                    {
                        // Removing the row fires the collection handler, which renumbers RowIndex
                        // from 1. The row with the highest RowIndex then becomes the current one.
                        TestList.Remove(CurrentTest);
                        var lastSTestItem = TestList.OrderBy(i => i.RowIndex).LastOrDefault();
                        if (lastSTestItem != null)
                            CurrentTest = lastSTestItem;
                        OnPropertyChanged("IsRemoveTestEnabled");
                    }
                },
                {"No", () => { }}
            };
            await LocatorService.DialogMessage.ShowAsync("Delete acceleration", "Are you sure you want to delete this acceleration?", result);
        }


        private async void ExecuteSaveAndExitCommand()
        {
            await SaveAndSendSmoke();
            CloseAction();
            CloseAction();
        }

        public async void ExitWithWarning(bool exitEmissionPage)
        {
            // In RBT mode, or with nothing changed, the page closes without asking. When
            // exitEmissionPage is true a second CloseAction also leaves the page below.
            if (IsChanged && !CoreControl.appControl.RBTMode)
            {
                var result = new Dictionary<string, Action>();
                result.Add("_Yes", () =>
                {
                    CloseAction();
                    if (exitEmissionPage) CloseAction();
                });
                result.Add("_No", () => { });
                await LocatorService.DialogMessage.ShowAsync($"_Exit {PageTitle}", "_ExitWithoutSaving", result);
            }
            else
            {
                CloseAction();
                if (exitEmissionPage) CloseAction();
            }
        }

        private async Task LoadSmokeAsync()
        {
            var smokeItems = await dataService.GetSmokeAsync(CoreControl.appControl.CurrentTest.GUID);
            if (smokeItems != null && smokeItems.Any())
            {
                var i = 1;
                foreach (var item in smokeItems)
                {
                    // With a single acceleration in use, only the first stored item is loaded.
                    if (i == 1 || UsesMoreThanOneAcceleration)
                    {
                        item.RowIndex = i;
                        i++;
                        TestList.Add(item);
                        // Marks each loaded item as unchanged, so CurrentTest.IsChanged does not
                        // make HasChanges report stored values.
                        item.AcceptChanges();
                    }
                }
            }
        }

        private string PrepareForSending()
        {
            SmokeVersion = 1;
            // Version 2 carries every row. It is used only for the two listed customers and only
            // when the list has more than one row. In all other cases version 1 sends a single
            // item.
            if (CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA, Customers.GhanaInspection)
                && TestList.Count() > 1)
                SmokeVersion = 2;

            // The header is the same for both versions: test GUID, user GUID, Bluetooth name
            // padded to the length of an empty GUID, then three Delphi-format times. These are the
            // start time, the current time and the elapsed time.
            var str = CoreControl.appControl.CurrentTest.GUID;
            str += MyVar.UserGuid;
            str += MyVar.CurrentBTname.PadRight(MyVar.EmptyGuid.Length);
            var date1 = CoreControl.appControl.CurrentTestSlot.Test.StartTime;
            str += StringLib.ConvertToDelphiTime(date1);
            str += StringLib.ConvertToDelphiTime(DateTime.Now); // date2
            str += StringLib.ConvertToDelphiTime(DateTime.Now.Subtract(date1)); // date3 (diffdate)


            if (SmokeVersion == 1)
            {
                if (TestToSave == null) TestToSave = CurrentTest;
                // Falls back to the first list row when the chosen item never received a final K
                // value.
                if (!TestToSave.FinalKValueReceived) if (TestList.Count > 0) TestToSave = TestList[0];

                // Fixed layout: opacity, K, maximum RPM and the K limit, then two NUL characters
                // and a one-character manual/auto flag. The delta values, minimum RPM,
                // acceleration time and oil temperature follow. The 8 and 4 arguments set how many
                // bytes of each value are written.
                str += StringLib.ByteArrayToString(BitConverter.GetBytes(TestToSave.Opacity), 0, 8);
                str += StringLib.ByteArrayToString(BitConverter.GetBytes(TestToSave.KValue), 0, 8);
                str += StringLib.ByteArrayToString(BitConverter.GetBytes(TestToSave.RpmMax), 0, 4);
                str += StringLib.ByteArrayToString(BitConverter.GetBytes(TypeSpec), 0, 8);
                str += "\0";
                str += "\0";
                if (MyVar.DoneManuelAuto.Smoke)
                    str += "\x01";
                else
                    str += "\x00";

                str += StringLib.ByteArrayToString(BitConverter.GetBytes(deltaOpacity), 0, 8);
                str += StringLib.ByteArrayToString(BitConverter.GetBytes(deltaK), 0, 8);

                var floatByte = BitConverter.GetBytes(TestToSave.RpmMin);
                str += StringLib.ByteArrayToString(floatByte, 0, 4);

                floatByte = BitConverter.GetBytes(TestToSave.AccTime);
                str += StringLib.ByteArrayToString(floatByte, 0, 8);

                floatByte = BitConverter.GetBytes(TestToSave.OilTemperature);
                str += StringLib.ByteArrayToString(floatByte, 0, 8);
            }
            else if (SmokeVersion == 2)
            {
                var testList = TestList.ToList();
                str += StringLib.ByteArrayToString(BitConverter.GetBytes(TypeSpec), 0, 8);
                // Layout: the K limit, then the flag and the row count each as a single character,
                // then two NUL characters.
                str += (char)(MyVar.DoneManuelAuto.Smoke ? 1 : 0);
                str += (char)TestList.Count();

                str += "\0";
                str += "\0";

                foreach (var item in testList)
                {
                    // Each row adds opacity and K, each followed by an 8-byte zero, then 4-byte
                    // minimum and maximum RPM, acceleration time and oil temperature.
                    str += StringLib.ByteArrayToString(BitConverter.GetBytes(item.Opacity), 0, 8);
                    str += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(0)), 0, 8);
                    str += StringLib.ByteArrayToString(BitConverter.GetBytes(item.KValue), 0, 8);
                    str += StringLib.ByteArrayToString(BitConverter.GetBytes(Convert.ToDouble(0)), 0, 8);

                    str += StringLib.ByteArrayToString(BitConverter.GetBytes(item.RpmMin), 0, 4);
                    str += StringLib.ByteArrayToString(BitConverter.GetBytes(item.RpmMax), 0, 4);

                    str += StringLib.ByteArrayToString(BitConverter.GetBytes(item.AccTime), 0, 8);
                    str += StringLib.ByteArrayToString(BitConverter.GetBytes(item.OilTemperature), 0, 8);
                }
            }

            return str;
        }

        private async Task SaveSmokeTestAsync()
        {
            // Iterates over a copy and awaits each add in turn. Only rows in TestList are stored,
            // so a current item not yet moved into the list is not saved.
            foreach (var item in TestList.ToList())
                await dataService.AddSmokeAsync(item);
        }

        private SmokeTestRequirements smokeReq => AppControl.smokeReq;

        private void SetKLimit()
        {
            // The K limit from the smoke test requirements is what goes into the payload as
            // TypeSpec.
            TypeSpec = smokeReq.K_Limit;
        }

        private void testList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add, insert, remove or clear marks the view model as changed.
            hasChanges = true;
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // After a removal, rows are renumbered 1, 2, 3 in their current list order, which
                // closes the gap.
                var itemIndex = 1;
                foreach (var item in TestList.ToList())
                {
                    item.RowIndex = itemIndex;
                    itemIndex++;
                }
            }
            // A Clear raises Reset with no old items, so it skips the visibility notification.
            if (e.Action == NotifyCollectionChangedAction.Reset && e.OldItems == null)
                return;

            OnPropertyChanged("IsTestListVisible");
        }
        #region public methods
        public override async Task CancelTest()
        {
            ClearAll();
        }

        public async Task StartCommunication()
        {
            await CoreControl.appControl.CurrentTestSlot.Test.Start();
        }

        public override async Task StartTest()
        {
            ClearAll();
            Mileage = CoreControl.appControl.CurrentTest.Mileage;
            Year = CoreControl.appControl.CurrentTest.Year;
            MyVar.DoneManuelAuto.Smoke = true;
            if (!(CoreControl.appControl.CurrentTestSlot.Test.Communication is CommCAP3200))
                IsTxtGuideVisible = false;
            // Accepting here means the placeholder row added by ClearAll does not count as a
            // change.
            AcceptChanges();
            AllowZeroKRegistration = false;
            RegisterZeroK = false;
            RegZeroProgressText = "";

        }

        public override void AcceptChanges()
        {
            // The local flags are cleared before the base class accepts its own changes.
            hasChanges = false;
            AccelerationReceived = false;
            base.AcceptChanges();
        }

        public SmokeItem AddNewSmokeTest()
        {
            // Keeps an entered oil temperature on the outgoing item when that item has none.
            if (IsOilEditEnabled && CurrentTest?.OilTemperature < 1 && OilTemperature > 1)
                    CurrentTest.OilTemperature = OilTemperature;
            var oldSmokeItem = CurrentTest;

            CurrentTest = new SmokeItem();

            if (oldSmokeItem != null && TestList.Count > 0)
            {
                CurrentTest.InitializeWith(oldSmokeItem);
                // The outgoing item goes to the front of the list on the core dispatcher, so the
                // list may lag behind CurrentTest for a moment. Its RowIndex is the list count
                // after the insert: with two rows already present it becomes 3.
                CoreControl.appControl.CoreDispatcher.BeginInvoke(() =>
                {
                    TestList.Insert(0, oldSmokeItem);
                    oldSmokeItem.RowIndex = TestList.Count;
                    if (defaultRowAdded) {
                        // The placeholder is the same object that was just inserted at index 0, so
                        // removing index 1 leaves only one copy of it.
                        TestList.RemoveAt(1);
                        defaultRowAdded = false;
                    }
                });
            }

            CurrentTest.TestGUID = CoreControl.appControl.CurrentTest.GUID;
            // On an empty list the new item itself becomes the visible row. Otherwise a completed
            // acceleration has been queued for the list, which counts as a received acceleration.
            if (TestList.Count == 0)
            {
                TestList.Add(CurrentTest);
                defaultRowAdded = true;
            }
            else
            {
                AccelerationReceived = true;
            }
            // Allows RemoveLastTest to run again after each new acceleration.
            lastAccRemoved = false;
            return CurrentTest;
        }

        public SmokeItem AddTest(int kValue, int opacity, int oilTemp, int rpmMin, int rpmMax, int accTime)
        {
            var smokeItem = new SmokeItem
            {
                TestGUID = CoreControl.appControl.CurrentTest.GUID,
                KValue = kValue,
                Opacity = opacity,
                OilTemperature = oilTemp,
                RpmMin = rpmMin,
                RpmMax = rpmMax,
                AccTime = accTime
            };
            // The item becomes the current one but is not added to TestList.
            CurrentTest = smokeItem;
            return smokeItem;
        }

        public bool CanAddNewSmokeTest()
        {
            // Any single positive field is enough. For example, an item with only OilTemperature
            // 80 qualifies.
            return CurrentTest != null &&
                   (CurrentTest.AccTime > 0 ||
                    CurrentTest.KValue > 0 ||
                    CurrentTest.OilTemperature > 0 ||
                    CurrentTest.Opacity > 0 ||
                    CurrentTest.RpmMax > 0 ||
                    CurrentTest.RpmMin > 0);
        }

        public void Initialize()
        {
            SetKLimit();
            // Blocks the calling thread until the stored items are loaded, so the constructor
            // returns with TestList filled.
            Task.Run(async () => await LoadSmokeAsync()).Wait();
            if (TestList.Count > 0)
                CurrentTest = TestList.FirstOrDefault();
            AcceptChanges();
            AllowZeroKRegistration = false;
        }

        public void RemoveLastTest()
        {
            // Runs at most once until AddNewSmokeTest resets lastAccRemoved, and always leaves at
            // least one row. The row before the last list position becomes current and is the one
            // the version 1 payload sends.
            if (!lastAccRemoved && TestList.Count > 1)
            {
                CurrentTest = TestList[TestList.Count - 2];
                TestList.RemoveAt(TestList.Count - 1);
                TestToSave = CurrentTest;
                lastAccRemoved = true;
            }
        }

        public override bool OnBackButtonPressed()
        {
            SaveOrExitDialog();
            // Always returns true after opening the save-or-exit dialog.
            return true;
        }

        public override void Save()
        {
            SaveAndSendSmoke();
        }

        public async Task SaveAndSendSmoke()
        {
            // Nothing is sent or stored while HasChanges is false. The UDP send comes first, so an
            // exception there skips the local save and goes to DoOnException.
            if (HasChanges)
                try
                {
                    var smokeData = PrepareForSending();
                    await CoreControl.appControl.UDP.Send(SmokeVersion, CommSend.smokeTestMessageType, smokeData, true);
                    await SaveSmokeTestAsync();
                }
                catch (Exception ex)
                {
                    DoOnException(ex);
                }
        }

        public override async void ExitWithWarning()
        {
            // Same as the overload above, but closes only this page.
            if (IsChanged && !CoreControl.appControl.RBTMode)
            {
                var result = new Dictionary<string, Action>();
                result.Add("_Yes", () =>
                {
                    CloseAction();
                });
                result.Add("_No", () => { });
                await LocatorService.DialogMessage.ShowAsync($"_Exit {PageTitle}", "_ExitWithoutSaving", result);
            }
            else
            {
                CloseAction();
            }
        }

        public double KToOpacity(double k)
        {
            var constant = CoreControl.appControl.CurrentTestSlot.Test.SelectedTester.Code == "MDO2" ? 0.43 : 0.43;
            // Converts K to a percentage with 0.43 as the constant. For k = 1: 1 - e^-0.43 ≈
            // 0.3495, which rounds to 35.0.
            return Math.Round((1 - Math.Exp(-constant * k)) * 100, 1);
        }

        public bool ReadyToStart()
        {
            return true;
        }

        /// <summary>
        /// For Lithuania the RPM window comes from the smoke requirements. Other customers get a
        /// minimum of 1000 and a maximum of 0.
        /// </summary>
        public int MinRPM => CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA) ? smokeReq.PreTestMinRPM : 1000;
        public int MaxRPM => CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA) ? smokeReq.PreTestMaxRPM : 0;

        #endregion
    }
}
