/*
 * Backs the emission-test query page. It builds a table of single and combination fuel types and
 * lets the user pick one. For a combination, the user also picks which component to test. It
 * collects answers for turbo or catalyst, particulate filter and first registration, then starts a
 * smoke test for diesel or a gas test for petrol or gas. The selection indexes feed many computed
 * visibility properties, so each setter raises change notifications for the properties that depend
 * on it. The constructor must call SetFuelTypes before SetFuelTypeNames and before assigning
 * FuelTypeIndex, because both read the FuelTypes dictionary. Saving runs DoEmission on a
 * background task, which resolves a tester slot, writes the answers into the current test through
 * AppControl and navigates on the core dispatcher.
 */
using Autofac;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Events;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class EmissionQueryViewModel : ViewModelBaseCommunication, IEmissionQueryViewModel
    {
        public List<Fueltype> CombiFuelTypes = new List<Fueltype>();
        /// <summary>
        /// Set by SetFuelTypeToTest and PageLoaded; it is null when the selected value has no entry
        /// in FuelTypes, and every visibility getter that reads it then falls back to its default.
        /// </summary>
        public FuelType CurrentFuelType;
        /// <summary>
        /// 0=n/a (no change on CurrentTest.FirstRegPre2003Error)
        /// 1=Yes
        /// 2=No
        /// </summary>
        private int firstReg2003Index;
        /// <summary>
        /// Starts at -1 so the constructor's first assignment, which is clamped to zero or more,
        /// always differs and runs the full setter.
        /// </summary>
        private int fuelTypeIndex = -1;
        /// <summary>
        /// Zero selects the blank first entry of FueltypeToTestNames, meaning no component is
        /// chosen; a value n above zero selects combiList[n - 1] of the current combination.
        /// </summary>
        private int fuelTypeToTestIndex;
        private List<string> fueltypeToTestNames = new List<string>();
        /// <summary>
        /// 0=n/a (no change on CurrentTest.ParticalFilter)
        /// 1=Yes
        /// 2=No
        /// </summary>
        private int particulateFilterIndex;
        private TestSlot smokeTester;
        public bool TesterVisible;
        /// <summary>
        /// The blank first entry lines up with the index convention of the index fields: 0
        /// unanswered, 1 yes, 2 no.
        /// </summary>
        private List<string> yesNoList = new List<string> { " ",
            "_Yes".Translate(), "_No".Translate() };

        /// <summary>
        /// Shared answer for turbo (diesel) or catalyst (petrol and gas), using the same 0/1/2
        /// convention; DoSmokeTest and DoGasTest write it only when it is above zero.
        /// </summary>
        private int yesNoIndex;

        public EmissionQueryViewModel(IDataService dataService, INavigationService navigationService,
            ISettingsMenuHandler settingsMenuHandler,
            IComponentContext componentContext)
            : base(settingsMenuHandler)
        {
            DataService = dataService;
            NavigationService = navigationService;
            // The command can run only while no emission start is in progress, which prevents a
            // second background start.
            SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand,
                () => !executingCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
            HelpCommand = new RelayCommand(ExecuteHelpCommand);
            // Keeps IsDoEmissionTestEnabled in step with the Bluetooth connection; the finalizer
            // detaches this handler.
            ConnectionEvent.ConnectionStatusChanged += ConnectionStatusChanged;
            SetFuelTypes();
            SetFuelTypeNames();
            // A negative stored fuel type is clamped to zero. The setter treats the number as a
            // Fueltype value when it looks up the dictionary.
            FuelTypeIndex = Math.Max(AppControl.CurrentTest.FUELTYPE, 0);
            // Preselects Yes when the current test already records a turbo or a catalyst,
            // otherwise No.
            YesNoIndex = AppControl.CurrentTest.HasTurbo || AppControl.CurrentTest.HasCatalysator ? 1 : 2;
            lazyHelper = new Lazy<SmokeTestHelper>(() => new SmokeTestHelper(CoreControl.appControl.CurrentTestSlot.Tester,
                CoreControl.appControl.CommHost, componentContext));
            SetPageCaption("_EmissionTest");
        }

        ~EmissionQueryViewModel()
        {
            // Detaches the handler added in the constructor.
            ConnectionEvent.ConnectionStatusChanged -= ConnectionStatusChanged;
        }

        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public string Button3Text { get; set; }
        public string Button4Text { get; set; }
        public ICommand CancelCommand { get; }
        public ICommand HelpCommand { get; }

        /// <summary>
        /// For a combination fuel the catalyst question appears only after a component is chosen,
        /// and then only for petrol or gas.
        /// </summary>
        public bool CatalysatorVisible
        {
            get
            {
                if (CurrentFuelType != null)
                {
                    if (CurrentFuelType.combiList.Count == 0 || fuelTypeToTestIndex > 0)
                    {
                        return FueltypeToTest == Fueltype.BENZIN || FueltypeToTest == Fueltype.GAS;
                    }
                }
                return false;
            }
        }

        private IDataService DataService { get; }

        public int FirstReg2003Index
        {
            get => firstReg2003Index;
            set
            {
                if (firstReg2003Index == value)
                {
                    return;
                }
                firstReg2003Index = value;
                // Besides its own item, this also refreshes TurboVisible, because in Danish mode
                // the turbo question depends on the first-registration answer being Yes.
                OnPropertyChanged("FirstReg2003Index", "FirstReg2003Item", "TurboVisible", "IsYesNoApplicable", "RegBefore2003Visible", "ParticulateFilterVisible");
            }
        }

        /// <summary>
        /// Throws if the index is outside the three entries of YesNoList.
        /// </summary>
        public string FirstReg2003Item => YesNoList.ElementAt(firstReg2003Index);

        /// <summary>
        /// Use this as index for FueltypeNames
        /// </summary>
        public int FuelTypeIndex
        {
            get => fuelTypeIndex;
            set
            {
                if (fuelTypeIndex == value)
                {
                    return;
                }
                // Rebuilds CurrentFuelType and the component name list before the new index is
                // stored, so the getters notified below already see the new fuel.
                SetFuelTypeToTest(value);
                fuelTypeIndex = value;
                OnPropertyChanged("FueltypeToTestNames", "IsCombiFuelType", "IsNotTestableFuelType",
                     "TurboVisible", "CatalysatorVisible", "IsYesNoApplicable", "RegBefore2003Visible",
                     "IsHelpVisible", "ParticulateFilterVisible", "YesNoIndex", "FuelTypeIndex", "IsDoEmissionTestEnabled",
                     "IsDoEmissionTestVisible", "IsTesterVisible", "Slot", "ParticulateFilterIndex", "IsTesterEnabled");
            }
        }

        /// <summary>
        /// Resolves the single fuel to test. For example, with BENZIN_GAS (combiList BENZIN, GAS)
        /// and FuelTypeToTestIndex 2, the result is GAS. With index 0 the combination's own ID is
        /// returned, and with no current fuel the result is NONE.
        /// </summary>
        public Fueltype FueltypeToTest
        {
            get
            {
                if (CurrentFuelType == null)
                {
                    return Fueltype.NONE;
                }
                if (CurrentFuelType.combiList.Count > 0 && FuelTypeToTestIndex > 0)
                {
                    return CurrentFuelType.combiList.ElementAt(FuelTypeToTestIndex - 1);
                }
                return CurrentFuelType.ID;
            }
        }

        public int FuelTypeToTestIndex
        {
            get => fuelTypeToTestIndex;
            // Unlike the other setters there is no equality check, so choosing a component always
            // resets the particulate filter answer to n/a.
            set
            {
                fuelTypeToTestIndex = value;
                ParticulateFilterIndex = 0;
                // Assigns the backing field directly, so this reset to No skips
                // FirstReg2003Index's own notifications; TurboVisible and the other dependents are
                // raised in the list below.
                firstReg2003Index = 2;
                OnPropertyChanged("ParticulateFilterIndex", "FuelTypeToTestIndex", "IsNotTestableFuelType",
                     "TurboVisible", "ParticulateFilterVisible", "RegBefore2003Visible", "CatalysatorVisible",
                     "IsYesNoApplicable", "IsDoEmissionTestEnabled", "Slot", "IsTesterVisible",
                     "IsRPMEnabled", "IsHelpVisible", "IsTesterEnabled", "IsDoEmissionTestVisible");
            }
        }

        public List<string> FueltypeToTestNames { get => fueltypeToTestNames; set => SetProperty(ref fueltypeToTestNames, value); }
        private TestSlot GasTester { get; set; }
        public string GuideText { get; set; }
        public bool IsButtonPanelVisible { get; set; }
        public bool IsCombiFuelType => CurrentFuelType != null && CurrentFuelType.combiList.Count > 0;
        private static bool IsDanish => LanguageManager.LanguageIs("Danish");

        /// <summary>
        /// Shows the start action only once the yes/no question is answered and a testable single
        /// fuel is resolved. For diesel on the Lithuanian customer outside stand-alone mode, it
        /// also needs a valid RPM range.
        /// </summary>
        public bool IsDoEmissionTestVisible
        {
            get
            {
                bool visible = false;
                if (CurrentFuelType != null)
                {
                    if (CurrentFuelType.combiList.Count == 0 || FuelTypeToTestIndex > 0)
                    {
                        switch (FueltypeToTest)
                        {
                            case Fueltype.BENZIN:
                            case Fueltype.GAS:
                                visible = YesNoIndex > 0;
                                break;

                            case Fueltype.DIESEL:
                                visible = YesNoIndex > 0;
                                if (visible && !CoreControl.appControl.StandAloneMode && CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA))
                                {
                                    visible = ValidMinMaxRPM;
                                }
                                break;
                        }
                    }
                }
                return visible;
            }
        }

        public bool IsDoEmissionTestEnabled
        {
            get
            {
                // Enabled when there is no Bluetooth object or it is not connected;
                // ConnectionStatusChanged refreshes this on connection changes.
                return CoreControl.appControl.Bluetooth == null || !CoreControl.appControl.Bluetooth.Connected;
            }
        }

        public bool ValidMinMaxRPM
        {
            get
            {
                // For example, MinRPM 800 and MaxRPM 1200 give true; either limit at zero, or
                // MinRPM 1200 with MaxRPM 800, gives false.
                return MinRPM > 0 && MaxRPM > 0 && MinRPM < MaxRPM;
            }
        }

        /// <summary>
        /// True only for a resolved fuel outside NONE, petrol, diesel and gas (for example
        /// electricity or hydrogen); in every path it is the complement of IsTestableFuelType.
        /// </summary>
        public bool IsNotTestableFuelType
        {
            get
            {
                if (CurrentFuelType != null)
                {
                    if (CurrentFuelType.combiList.Count == 0 || FuelTypeToTestIndex > 0)
                    {
                        switch (FueltypeToTest)
                        {
                            case Fueltype.NONE:
                            case Fueltype.BENZIN:
                            case Fueltype.DIESEL:
                            case Fueltype.GAS:
                                return false;
                        }
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Counts an unresolved selection (no current fuel, or a combination without a chosen
        /// component) as testable, so the tester area is governed by IsTesterVisible instead.
        /// </summary>
        public bool IsTestableFuelType
        {
            get
            {
                if (CurrentFuelType != null)
                {
                    if (CurrentFuelType.combiList.Count == 0 || FuelTypeToTestIndex > 0)
                    {
                        switch (FueltypeToTest)
                        {
                            case Fueltype.NONE:
                            case Fueltype.BENZIN:
                            case Fueltype.DIESEL:
                            case Fueltype.GAS:
                                return true;
                        }
                        return false;
                    }
                }
                return true;
            }
        }

        public bool IsTesterVisible => IsTestableFuelType && FueltypeToTest != Fueltype.NONE;
        /// <summary>
        /// Reading Slot here may create and populate a tester slot the first time.
        /// </summary>
        public bool IsTesterEnabled => IsTesterVisible && Slot.TesterNames.Count > 0;

        /// <summary>
        /// Help appears when a tester would be needed but none is paired, and only once a component
        /// has been chosen.
        /// </summary>
        public bool IsHelpVisible => IsTesterVisible && !IsTesterEnabled && FuelTypeToTestIndex > 0;
        public bool IsYesNoApplicable => TurboVisible || CatalysatorVisible;
        public INavigationService NavigationService { get; }

        /// <summary>
        /// 0=n/a (no change on CurrentTest.ParticalFilter)
        /// 1=Yes
        /// 2=No
        /// </summary>
        public int ParticulateFilterIndex
        {
            get => particulateFilterIndex;
            set
            {
                if (particulateFilterIndex == value)
                {
                    return;
                }
                particulateFilterIndex = value;
                OnPropertyChanged("ParticulateFilterIndex", "ParticulateFilterItem");
            }
        }

        public string ParticulateFilterItem => YesNoList.ElementAt(particulateFilterIndex);

        /// <summary>
        /// Always true, so the particulate filter field is shown for every fuel.
        /// </summary>
        public bool ParticulateFilterVisible => true;

        /// <summary>
        /// The first-registration question applies only to diesel in Danish mode.
        /// </summary>
        public bool RegBefore2003Visible => FueltypeToTest == Fueltype.DIESEL && IsDanish;

        public ICommand SaveAndExitCommand { get; }
        /// <summary>
        /// Runs GetSlot on the thread pool and blocks until it completes. The result is the gas or
        /// smoke slot for the resolved fuel, or naSlot when the fuel has no tester.
        /// </summary>
        public TestSlot Slot => Task.Run(GetSlot).Result;

        public bool Testable { get; set; }

        /// <summary>
        /// In Danish mode the turbo question is shown only for diesel registered before the
        /// cut-off, that is FirstReg2003Index 1. Elsewhere it is shown for any resolved diesel.
        /// </summary>
        public bool TurboVisible
        {
            get
            {
                bool visible = false;
                if (LanguageManager.LanguageIs("Danish"))
                {
                    visible = FueltypeToTest == Fueltype.DIESEL && firstReg2003Index == 1;
                }
                else if (CurrentFuelType != null)
                {
                    if (CurrentFuelType.combiList.Count == 0 || fuelTypeToTestIndex > 0)
                    {
                        visible = FueltypeToTest == Fueltype.DIESEL;
                    }
                }
                return visible;
            }
        }

        public int YesNoIndex
        {
            get => yesNoIndex;
            set
            {
                if (yesNoIndex == value)
                {
                    return;
                }
                yesNoIndex = value;
                // Slot and the start action both depend on this answer, so they are refreshed with
                // it.
                OnPropertyChanged("YesNoIndex", "YesNoItem", "IsDoEmissionTestEnabled",
                    "IsDoEmissionTestVisible", "Slot");
            }
        }

        public string YesNoItem => YesNoList.ElementAt(YesNoIndex);

        /// <summary>
        /// Index fields are used with ElementAt on this list, so replacing it with fewer than three
        /// entries makes the item getters throw.
        /// </summary>
        public List<string> YesNoList { get => yesNoList; set => SetProperty(ref yesNoList, value); }

        public ObservableCollection<string> FueltypeNames { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Filled once by SetFuelTypes in enum order; enum values without a case there are left
        /// out.
        /// </summary>
        private Dictionary<Fueltype, FuelType> FuelTypes { get; } = new Dictionary<Fueltype, FuelType>();

        private void ConnectionStatusChanged()
        {
            OnPropertyChanged("IsDoEmissionTestEnabled");
        }

        /// <summary>
        /// if not found in dictionary return naSlot
        /// </summary>
        private readonly TestSlot naSlot = new TestSlot(TestType.NA);
        /// <summary>
        /// Falls back to naSlot so callers of Slot always receive a slot object.
        /// </summary>
        private async Task<TestSlot> GetSlot()
        {
            return await GetTesterFromFuelType() ?? naSlot;
        }

        /// <summary>
        /// Closes at once when nothing is changed. Otherwise it asks for confirmation: Yes closes
        /// without saving, and No has no action and leaves the page open.
        /// </summary>
        public override async void ExitWithWarning()
        {
            if (!IsChanged)
            {
                CloseAction();
                return;
            }

            Dictionary<string, Action> actions = new Dictionary<string, Action>()
            {
                { "_Yes", delegate
                    {
                        CloseAction();
                    } },
                { "_No", null },
            };

            await LocatorService.DialogMessage.ShowAsync("_Exit " + PageTitle, "_ExitWithoutSaving", actions);
        }

        /// <summary>
        /// Shared smoke-test requirements on AppControl; MinRPM, MaxRPM, IsRPMEnabled and
        /// SaveRPMLimits all read and write this same object.
        /// </summary>
        private SmokeTestRequirements smokeReq => AppControl.smokeReq;
        public override async Task PageLoaded()
        {
            // Resets the particulate filter answer to n/a each time the page loads.
            ParticulateFilterIndex = 0;
            FuelTypeIndex = AppControl.CurrentTest.FUELTYPE < 0 ? 0 : CoreControl.appControl.CurrentTest.FUELTYPE;
            // Takes the entry at position FuelTypeIndex in the dictionary's enumeration order, not
            // the entry keyed by that value as the setter does.
            CurrentFuelType = FuelTypes.ElementAt(FuelTypeIndex).Value;
            // The wizard may change the fuel and answers before the page is used.
            await ShowEmissionWizard();
            // The RPM fields and the start action are refreshed for the Lithuanian customer, whose
            // diesel start depends on the RPM limits.
            if (CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA))
            {
                OnPropertyChanged("MinRPM", "MaxRPM");
                OnPropertyChanged("IsDoEmissionTestEnabled", "IsDoEmissionTestVisible");
            }
        }

        #region Wizard
        /// <summary>
        /// Runs only in RBT mode. It asks the fuel type, then either the catalyst question or, for
        /// diesel, the turbo question. In Danish mode, diesel first asks the first registration and
        /// may ask the particulate filter in place of turbo.
        /// </summary>
        private async Task ShowEmissionWizard()
    {
            if (!AppControl.Settings.RBTMode)
            {
                return;
            }

            bool fuelTypeOther = false;
            Dictionary<string, Action> actions = new Dictionary<string, Action>()
            {
                { "_Diesel", delegate
                    {
                        // Selects by the position of the translated name in FueltypeNames, so it
                        // depends on SetFuelTypeNames having used the same translations.
                        FuelTypeIndex = FueltypeNames.IndexOf("_Diesel".Translate());
                    } },
                { "_Petrol", delegate
                    {
                        FuelTypeIndex = FueltypeNames.IndexOf("_Petrol".Translate());
                    } },
                { "_Other", delegate { fuelTypeOther = true; } },
            };
            await LocatorService.DialogMessage.ShowAsync(PageTitle, "_PleaseChooseFuelType", actions);
            // Checked after the dialog so it reflects the button the user chose.
            bool fuelTypeIsDiesel = FuelTypeIndex == FueltypeNames.IndexOf("_Diesel".Translate());
            if (fuelTypeOther)
            {
                return;
            }
            if (fuelTypeIsDiesel)
            {
                // Stays true unless the Danish dialog picks the later registration, in which case
                // the filter question replaces the turbo question.
                bool askTurbo = true;
                if (IsDanish)
                {
                    actions = new Dictionary<string, Action>()
                    {
                        { "Før 01/07-2003", delegate
                            {
                                askTurbo = true;
                                FirstReg2003Index = 1;
                            } },
                        { "Efter 01/07-2003", delegate
                            {
                                askTurbo = false;
                                FirstReg2003Index = 2;
                            } },
                    };
                    await LocatorService.DialogMessage.ShowAsync(PageTitle, "Første registreringsdato", actions);

                    if (!askTurbo)
                    {
                        actions = new Dictionary<string, Action>()
                        {
                            { "Ja", delegate
                                {
                                    ParticulateFilterIndex = 1;
                                } },
                            { "Nej", delegate
                                {
                                    ParticulateFilterIndex = 2;
                                } },
                        };
                        await LocatorService.DialogMessage.ShowAsync(PageTitle, "Har bilen partikkelfilter", actions);
                    }
                }
                // Reached for non-Danish diesel, and for Danish diesel registered before the
                // cut-off.
                if (askTurbo)
                {
                    actions = new Dictionary<string, Action>()
                    {
                        { "_Yes", delegate
                            {
                                YesNoIndex = 1;
                            } },
                        { "_No", delegate
                            {
                                YesNoIndex = 2;
                            } },
                    };
                    await LocatorService.DialogMessage.ShowAsync(PageTitle, "_WithTurbo", actions);
                }
            }
            else
            {
                // Every non-diesel choice from the first dialog ends with the catalyst question.
                actions = new Dictionary<string, Action>()
                {
                    { "_Yes", delegate
                        {
                            YesNoIndex = 1;
                        } },
                    { "_No", delegate
                        {
                            YesNoIndex = 2;
                        } },
                };
                await LocatorService.DialogMessage.ShowAsync(PageTitle, "_WithCatalysator", actions);
            }
        }
        #endregion Wizard
        #region FuelType
        /// <summary>
        /// Created and populated from the available testers only on first use, then reused, so
        /// later reads of Slot return the same object.
        /// </summary>
        private async Task<TestSlot> GetGasTesterSlot()
        {
            if (GasTester == null)
            {
                GasTester = new TestSlot(TestType.Gas);
                await GasTester.SelectAvailableTesters(CoreControl.appControl.AvailableTesters);
            }
            return GasTester;
        }

        /// <summary>
        /// Same lazy, one-time creation as the gas slot, for the diesel smoke tester.
        /// </summary>
        private async Task<TestSlot> GetSmokeTesterSlot()
        {
            if (smokeTester == null)
            {
                smokeTester = new TestSlot(TestType.Smoke);
                await smokeTester.SelectAvailableTesters(CoreControl.appControl.AvailableTesters);
            }
            return smokeTester;
        }

        /// <summary>
        /// Maps diesel to the smoke tester and petrol or gas to the gas tester; any other fuel has
        /// no tester and yields null.
        /// </summary>
        private async Task<TestSlot> GetTesterFromFuelType()
        {
            switch (FueltypeToTest)
            {
                case Fueltype.DIESEL:
                    return await GetSmokeTesterSlot();

                case Fueltype.BENZIN:
                case Fueltype.GAS:
                    return await GetGasTesterSlot();

                default:
                    return null;
            }
        }
        #endregion FuelType
        #region emission

        /// <summary>
        /// Marks the gas test as started, then stores the catalyst answer. If the test also records
        /// a turbo, it writes 2, the value YesNoIndex uses for No.
        /// </summary>
        private void DoGasTest()
        {
            AppControl.CommHost.SetStatus(TestID.Gas, TestStatusChange.Started);
            if (YesNoIndex > 0)
            {
                AppControl.UpdateCatalysator((byte)YesNoIndex);
                if (AppControl.CurrentTest.HasTurbo)
                {
                    AppControl.UpdateTurbo(2);
                }
            }
            // Only the comm host is supplied for the gas helper; the communication hookup below
            // runs only if the helper exposes a communication object.
            GasTestHelper test = new GasTestHelper(null, CoreControl.appControl.CommHost);
            AppControl.CurrentTestSlot.Test = test;
            if (test.Communication != null)
            {
                test.Communication.OnCommunicationStatusChangedEvent += CoreControl.appControl.OnConnectionStatusChanged;
                test.Communication.RequestConnectionStatus();
            }

            // Accepts the pending changes before leaving, so a later exit from this page does not
            // warn about them.
            AcceptChanges();
            // DoEmission runs on a background task, so the busy flag and navigation are marshalled
            // onto the core dispatcher.
            CoreControl.appControl.CoreDispatcher.BeginInvoke(() =>
            {
                ExecutingCommand = false;
                NavigationService.Navigate<IGasViewModel>();
            });

            if (test.Communication != null)
            {
                // Starts communication without waiting, after navigation has been queued.
                Task.Run(async () => await test.Communication.Start());
            }
        }

        /// <summary>
        /// Sends the RPM limits only when they were edited and the current test is in the queue.
        /// Minimum and maximum go to separate extra fields of that test. Clearing Changed stops a
        /// later save from sending the same values again.
        /// </summary>
        private void SaveRPMLimits()
        {
            if (smokeReq.Changed && CoreControl.appControl.QueueArray.ContainsKey(CoreControl.appControl.CurrentTest.GUID))
            {
                CoreControl.appControl.CommHost.ChangeExtra(CoreControl.appControl.CurrentTest.GUID, 762, 1, BitConverter.GetBytes(smokeReq.PreTestMinRPM));
                CoreControl.appControl.CommHost.ChangeExtra(CoreControl.appControl.CurrentTest.GUID, 761, 1, BitConverter.GetBytes(smokeReq.PreTestMaxRPM));
                smokeReq.Changed = false;
            }
        }

        /// <summary>
        /// Diesel path. It marks the smoke test as started, saves the RPM limits and writes the
        /// turbo answer, setting the catalyst to 2 when one was recorded. The filter and
        /// first-registration answers are written only if answered, and SetKLimit runs before the
        /// helper is built.
        /// </summary>
        private async void DoSmokeTest()
        {
            AppControl.CommHost.SetStatus(TestID.Smoke, TestStatusChange.Started);
            SaveRPMLimits();

            if (YesNoIndex > 0)
            {
                AppControl.UpdateTurbo(YesNoIndex);
                if (AppControl.CurrentTest.HasCatalysator)
                {
                    AppControl.UpdateCatalysator(2);
                }
            }
            if (ParticulateFilterIndex > 0)
            {
                AppControl.UpdateParticulateFilter(ParticulateFilterIndex);
            }
            if (FirstReg2003Index > 0)
            {
                AppControl.UpdateFirstRegPre2003(FirstReg2003Index);
            }
            CoreControl.appControl.SetKLimit();
            SmokeTestHelper test = new SmokeTestHelper(CoreControl.appControl.CurrentTestSlot.Tester,
                                CoreControl.appControl.CommHost);
            AppControl.CurrentTestSlot.Test = test;
            if (test.Communication != null)
            {
                test.Communication.OnCommunicationStatusChangedEvent += CoreControl.appControl.OnConnectionStatusChanged;
                test.Communication.RequestConnectionStatus();
            }

            AcceptChanges();
            // Navigation is queued on the core dispatcher because this runs off the UI thread.
            CoreControl.appControl.CoreDispatcher.BeginInvoke(() =>
            {

                NavigationService.Navigate<ISmokeViewModel>();
            });

        }

        private void ExecuteCancelCommand()
        {
            // Cancel uses the same unsaved-changes check as leaving the page.
            ExitWithWarning();
        }

        private async void ExecuteHelpCommand()
        {
            // Shows a message only when no tester is available for the selected fuel. In
            // multi-lane mode the message names the configured lane.
            if (!IsTesterEnabled)
            {
                if (AppControl.Settings.MultiLane)
                {
                    await new LocatorService().DialogMessageService().ShowAsync("Emission tester",
                        ($"_NoTesterAssignedToLane ({AppControl.Settings.Lane}). " +
                        "_PairTesterOrChangeLane".Translate()).Translate());
                }
                else
                {
                    await new LocatorService().DialogMessageService().ShowAsync("Emission tester",
                        @"No tester found. Please, pair device with a suitable tester");
                }
            }
        }

        private void UpdateCurrenttest()
        {
            // The current slot is cleared before Slot is resolved, and then replaced with the
            // resolved slot.
            CoreControl.appControl.CurrentTestSlot = null;
            TestSlot testSlot = Slot;
            CoreControl.appControl.CurrentTestSlot = testSlot;
            if (testSlot != null && IsTesterVisible)
            {
                // Remembers the selected tester name for this slot type, but only when the slot's
                // tester index points inside its name list.
                if (testSlot.TesterIndex >= 0 && testSlot.TesterIndex < testSlot.TesterNames.Count)
                {
                    CoreControl.appControl.Settings.SetTesterName(testSlot.ID, testSlot.TesterNames[testSlot.TesterIndex]);
                }
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Clears the busy flag so Save and Exit works again when the user returns to this
            // page.
            ExecutingCommand = false;
            OnPropertyChanged("IsDoEmissionTestEnabled", "IsDoEmissionTestVisible");
        }

        private void ExecuteSaveAndExitCommand()
        {
            // The fuel type is written before the busy check, so a repeated press still records
            // the selected fuel.
            if (AppControl.CurrentTest.FUELTYPE != (int)CurrentFuelType.ID)
            {
                AppControl.UpdateFuelType((int)CurrentFuelType.ID);
            }
            if (executingCommand)
            {
                return;
            }
            ExecutingCommand = true;
            // Runs the start sequence on the thread pool; completion and navigation come back
            // through the core dispatcher.
            Task.Run(() => DoEmission());
        }

        private void DoEmission()
        {
            Task.Delay(300);
            UpdateCurrenttest();
            // Fuels other than diesel, petrol and gas start no test, and the busy flag stays set.
            switch (FueltypeToTest)
            {

                case Fueltype.DIESEL:
                    DoSmokeTest();
                    break;

                case Fueltype.BENZIN:
                case Fueltype.GAS:
                    DoGasTest();
                    break;
            }
        }

        private bool executingCommand = false;

        #endregion

        /// <summary>
        /// Builds display names in enum order, one per dictionary entry, so positions match
        /// FuelTypes enumeration. Combinations join component names with "/". For example,
        /// BENZIN_GAS with translations P and L starts from " ", becomes " P", then " P/L". NONE
        /// gives a single blank entry.
        /// </summary>
        private void SetFuelTypeNames()
        {
            FueltypeNames.Clear();
            foreach (Fueltype item in Enum.GetValues(typeof(Fueltype)))
            {
                if (FuelTypes.TryGetValue(item, out FuelType name))
                {
                    string fullName = " ";
                    // fullName is containing devices who make combination
                    if (!string.IsNullOrWhiteSpace(name.NameCode))
                    {
                        fullName = name.NameCode.Translate();
                    }
                    else
                    {
                        foreach (TelroZa.Core.Fueltype fuel in name.combiList)
                        {
                            if (FuelTypes.TryGetValue(fuel, out FuelType n))
                            {
                                if (n.NameCode != "")
                                {
                                    // The blank starting value gets no slash, so the separator
                                    // appears only between component names.
                                    if (!string.IsNullOrWhiteSpace(fullName))
                                    {
                                        fullName = fullName.TrimEnd() + "/";
                                    }
                                    fullName += n.NameCode.Translate();
                                }
                            }
                        }
                    }
                    FueltypeNames.Add(fullName);
                }
            }
            OnPropertyChanged("FueltypeNames");
        }

        /// <summary>
        /// Single fuels get a translation key and no combinations; combination fuels get an empty
        /// key and their two component fuels. NONE gets an empty key. This runs once from the
        /// constructor, since Add would throw on a repeated key.
        /// </summary>
        private void SetFuelTypes()
        {
            foreach (Fueltype item in Enum.GetValues(typeof(Fueltype)))
            {
                bool isValidFuelType = true;
                string name = "";
                List<Fueltype> combinations = null;
                switch (item)
                {
                    case Fueltype.NONE:
                        name = string.Empty;
                        break;

                    case Fueltype.BENZIN:
                        name = "_Petrol";
                        break;

                    case Fueltype.DIESEL:
                        name = "_Diesel";
                        break;

                    case Fueltype.GAS:
                        name = "_LiquefiedPetroleumGas";
                        break;

                    case Fueltype.EL:
                        name = "_Electricity";
                        break;

                    case Fueltype.BENZIN_GAS:
                        combinations = new List<Fueltype>() { Fueltype.BENZIN, Fueltype.GAS };
                        break;

                    case Fueltype.BRINT:
                        name = "_Hydrogen";
                        break;

                    case Fueltype.BENZIN_EL:
                        combinations = new List<Fueltype>() { Fueltype.BENZIN, Fueltype.EL };
                        break;

                    case Fueltype.BENZIN_BRINT:
                        combinations = new List<Fueltype>() { Fueltype.BENZIN, Fueltype.BRINT };
                        break;

                    case Fueltype.DIESEL_GAS:
                        combinations = new List<Fueltype>() { Fueltype.DIESEL, Fueltype.GAS };
                        break;

                    case Fueltype.DIESEL_EL:
                        combinations = new List<Fueltype>() { Fueltype.DIESEL, Fueltype.EL };
                        break;

                    case Fueltype.DIESEL_BRINT:
                        combinations = new List<Fueltype>() { Fueltype.DIESEL, Fueltype.BRINT };
                        break;

                    case Fueltype.GAS_EL:
                        combinations = new List<Fueltype>() { Fueltype.GAS, Fueltype.EL };
                        break;

                    case Fueltype.GAS_BRINT:
                        combinations = new List<Fueltype>() { Fueltype.GAS, Fueltype.BRINT };
                        break;

                    case Fueltype.EL_BRINT:
                        combinations = new List<Fueltype>() { Fueltype.EL, Fueltype.BRINT };
                        break;

                    default:
                        isValidFuelType = false;
                        break;
                }

                if (isValidFuelType)
                {
                    FuelTypes.Add(item, new FuelType(item, name, combinations));
                }
            }
        }

        /// <summary>
        /// Treats the value as a Fueltype. On a hit it stores CurrentFuelType and lists a blank
        /// first entry plus each named component. On a miss CurrentFuelType becomes null and the
        /// list is empty.
        /// </summary>
        private void SetFuelTypeToTest(int value)
        {
            List<string> l = new List<string>();
            CurrentFuelType = null;
            if (FuelTypes.TryGetValue((Fueltype)value, out FuelType item))
            {
                CurrentFuelType = item;
                l.Add(" ");

                foreach (TelroZa.Core.Fueltype fuel in item.combiList)
                {
                    if (FuelTypes.TryGetValue(fuel, out FuelType name))
                    {
                        // Components without a name code are not listed.
                        if (!string.IsNullOrWhiteSpace(name.NameCode))
                        {
                            l.Add(name.NameCode.Translate());
                        }
                    }
                }
            }
            FueltypeToTestNames = l;
        }

        /// <summary>
        /// RPM entry is open only for diesel on the Lithuanian customer outside stand-alone mode,
        /// and only when the stored limits are invalid or already edited here. For example, Min 900
        /// with Max 900 keeps it open, and so does any limit below 1.
        /// </summary>
        public bool IsRPMEnabled => !CoreControl.appControl.StandAloneMode
            && CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA)
            && FueltypeToTest == Fueltype.DIESEL
            && (
            smokeReq.PreTestMaxRPM <= smokeReq.PreTestMinRPM
            || smokeReq.PreTestMaxRPM < 1
            || smokeReq.PreTestMinRPM < 1
            || smokeReq.Edited
            );
        /// <summary>
        /// Writes straight into the shared requirements. Edited keeps IsRPMEnabled true so the
        /// fields stay open, and Changed makes SaveRPMLimits send the value.
        /// </summary>
        public int MinRPM { get => smokeReq.PreTestMinRPM;
            set
            {
                if (value != smokeReq.PreTestMinRPM)
                {
#pragma warning disable S3237 // "value" parameters should be used
#pragma warning disable S2695 // Adjacent statements should be unrelated
                    smokeReq.PreTestMinRPM = value;
#pragma warning restore S2695 // Adjacent statements should be unrelated
#pragma warning restore S3237 // "value" parameters should be used
                    smokeReq.Edited = true;
                    smokeReq.Changed = true;
                    OnPropertyChanged("IsDoEmissionTestEnabled", "IsDoEmissionTestVisible");
                    OnPropertyChanged("ValidMinMaxRPM");
                }
            }
        }
        /// <summary>
        /// Same behaviour as MinRPM, for the upper limit.
        /// </summary>
        public int MaxRPM { get => smokeReq.PreTestMaxRPM;
            set
            {
                if (value != smokeReq.PreTestMaxRPM)
                {
                    smokeReq.PreTestMaxRPM = value;
                    smokeReq.Edited = true;
                    smokeReq.Changed = true;
                    OnPropertyChanged("IsDoEmissionTestEnabled", "IsDoEmissionTestVisible");
                    OnPropertyChanged("ValidMinMaxRPM");
                }
            }
        }

        public bool Navigating { get => navigating; set => SetProperty(ref navigating, value); }
        /// <summary>
        /// Gates SaveAndExitCommand; it is set before the background start, cleared by DoGasTest's
        /// dispatcher callback and cleared again in OnAppearing.
        /// </summary>
        public bool ExecutingCommand { get => executingCommand; set => SetProperty(ref executingCommand, value); }

        private bool navigating;
        private Lazy<SmokeTestHelper> lazyHelper;
        private SmokeTestHelper smokeTestHelper;
    }
}
