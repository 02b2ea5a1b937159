/*
 * Drives an OBD adapter through a timed command sequence, decodes its replies into the displayed
 * vehicle values and fault codes, and lets the user save or share the result. The user first
 * states whether fuel-consumption data applies; the mutually exclusive flags and reason choices
 * feed OBDDataReady and, once consent is given, unlock the extra readout steps.
 * StartCommandSequence sets PendingCommandID and starts a 4-second timer that calls RequestData,
 * while ReceiveData calls IncrementCommandSequence as soon as an acknowledged reply arrives.
 * ExtractData writes each reply into the OBDValues and OBFCMValues lists, which the string
 * properties read through GetOBDValue. Saving either sends a fixed-layout record over UDP or posts
 * JSON to a configured endpoint, and sharing sends a JSON attachment through the share service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.AppControl;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using Xamarin.Forms;
using TelroZa.Core.Communication.OBD;
using TelroZa.Core.Communication;
using Newtonsoft.Json;
using Autofac;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using RestSharp;
using Xamarin.Essentials;
using TelroZa.Core.Services;

namespace TelroZa.Core.ViewModels.OBD
{
    public class OBFCMViewModel : OBDViewModel
    {
        /// <summary>
        /// Backing fields of four choices that the public setters keep mutually exclusive: setting
        /// any one of them to true sets the other three to false, so at most one stays true.
        /// </summary>
        private bool obdDataRequired;
        private bool vehicleTooOld;
        private bool vehicleNonEUOrClassic;
        private bool vehicleOBFCMNotRequired;
        /// <summary>
        /// A single result object kept for the view model's lifetime; PrepareShareableResult
        /// overwrites its fields before each share instead of creating a new one.
        /// </summary>
        private OBFCMResult OBFCM_result;
        /// <summary>
        /// Counts scan-status polls in the current scan; IncrementCommandSequence sets Idle once it
        /// passes 10.
        /// </summary>
        private int protocolScanCount;
        /// <summary>
        /// Protocol number written into the init command; 5 is forced at Start, and after a scan 0
        /// means no usable status bit was found.
        /// </summary>
        private int ProtocolIdentifierRequest;
        private int currentCommandIndex;
        private bool waitingForAck;
        /// <summary>
        /// Besides the exclusivity rule, setting false also revokes retrieval consent, so the OBFCM
        /// readout steps cannot stay enabled for a vehicle marked as not needing data.
        /// ShowOBFCMData, OBDDataDeclined and OBDDataReady are notified too because they read this
        /// field.
        /// </summary>
        public bool OBDDataRequired
        {
            get => obdDataRequired;
            set
            {
                if (value)
                {
                    VehicleTooOld = false;
                    VehicleNonEUOrClassic = false;
                    VehicleOBFCMNotRequired = false;
                }
                else
                {
                    OBDDataRetrievalPermissionGranted = false;
                }
                SetProperty(ref obdDataRequired, value, nameof(OBDDataRequired), nameof(ShowOBFCMData), nameof(OBDDataDeclined), nameof(OBDDataReady));
            }
        }
        /// <summary>
        /// Reason choices are offered only when the app is not in stand-alone mode.
        /// </summary>
        public bool QueryReason => !CoreControl.appControl.StandAloneMode;
        /// <summary>
        /// True when data is needed but consent has not been given.
        /// </summary>
        public bool OBDDataDeclined => OBDDataRequired && !oBDDataRetrievalPermissionGranted;
        public bool VehicleTooOld
        {
            get => vehicleTooOld;
            set
            {
                // Clearing OBDDataRequired here goes through its setter, so consent is revoked as
                // well.
                if (value)
                {
                    OBDDataRequired = false;
                    VehicleNonEUOrClassic = false;
                    VehicleOBFCMNotRequired = false;
                }
                SetProperty(ref vehicleTooOld, value, nameof(VehicleTooOld), nameof(OBDDataReady));
            }
        }
        public bool VehicleNonEUOrClassic
        {
            get => vehicleNonEUOrClassic;
            set
            {
                if (value)
                {
                    OBDDataRequired = false;
                    VehicleTooOld = false;
                    VehicleOBFCMNotRequired = false;
                }
                SetProperty(ref vehicleNonEUOrClassic, value, nameof(VehicleNonEUOrClassic), nameof(OBDDataReady));
            }
        }
        public bool VehicleOBFCMNotRequired
        {
            get => vehicleOBFCMNotRequired;
            set
            {
                // Same exclusivity as the other choices; OBDDataReady is notified by a separate
                // call after SetProperty instead of through it.
                if (value)
                {
                    OBDDataRequired = false;
                    VehicleTooOld = false;
                    VehicleNonEUOrClassic = false;
                }
                SetProperty(ref vehicleOBFCMNotRequired, value, nameof(VehicleOBFCMNotRequired));
                OnPropertyChanged(nameof(OBDDataReady));
            }
        }
        /// <summary>
        /// The four reasons are themselves exclusive, so at most one can be true; any one of them
        /// counts as a valid reason.
        /// </summary>
        private bool ReasonIsChecked() => ReasonTypeOfVehicle || ReasonRegBefore2021 || ReasonNonEuropean || ReasonClassic;
        public bool OBDDataReady
        {
            // When data is required, either consent or a non-empty VIN makes the page ready; for
            // example, required but declined with "ABC123" typed in VINInput gives true. When not
            // required, only a checked reason does.
            get
            {
                if (OBDDataRequired)
                {
                    return OBDDataRetrievalPermissionGranted || VINIsValid;
                }
                return ReasonIsChecked();
            }
        }
        private bool oBDDataRetrievalPermissionGranted;
        public bool OBDDataRetrievalPermissionGranted
        {
            get => oBDDataRetrievalPermissionGranted;
            set
            {
                // Acts only on an actual change, so setting the same value again does not resend
                // the device-info command.
                if (value != oBDDataRetrievalPermissionGranted)
                {
                    SetProperty(ref oBDDataRetrievalPermissionGranted, value, nameof(OBDDataRetrievalPermissionGranted), nameof(OBDDataReady), nameof(ShowOBFCMData), nameof(OBDDataDeclined));
                    // When this change makes ShowOBFCMData true, the device-info command is sent
                    // on a thread-pool task that nobody awaits.
                    if (ShowOBFCMData)
                    {
                        _ = Task.Run(async () =>
                        {
                            await SendCommand(cmdDeviceInfo);
                        });
                    }
                }
            }
        }
        public bool ShowOBFCMData => OBDDataRequired && OBDDataRetrievalPermissionGranted;
        /// <summary>
        /// OBDValues and OBFCMValues hold every value the page shows; GetOBDValue looks in
        /// OBFCMValues first, then in OBDValues.
        /// </summary>
        public ObservableCollection<IOBDValue> OBDValues { get; private set; }
        public ObservableCollection<IOBDValue> OBFCMValues { get; private set; }
        public YesNoEnum OBDPermissionGranted { get; set; }
        /// <summary>
        /// These string properties only read the lists and raise no change notification of their
        /// own; RefreshXAML raises them as a group.
        /// </summary>
        public string SerialNo => GetOBDValue(OBDValueEnum.SerialNo).ToString();
        public string Protocol { get; set; }
        public string MILLightON => GetOBDValue(OBDValueEnum.MIL).ToString();
        public string VIN
        {
            // Without both requirement and consent the typed VIN, trimmed, is used; otherwise the
            // VIN read from the vehicle. Example: data not required and VINInput " WF0X " gives
            // "WF0X".
            get
            {
                if (!OBDDataRequired || !OBDDataRetrievalPermissionGranted) return VINInput.Trim();
                return GetOBDValue(OBDValueEnum.Vin).ToString();
            }
        }

        public string TotalFuel => GetOBDValue(OBDValueEnum.TotalFuel).ToString();
        public string TotalDistance => GetOBDValue(OBDValueEnum.TotalDistance).ToString();
        public string TotalFuelChargeDepleting => GetOBDValue(OBDValueEnum.TotalFuelChargeDepleting).ToString();
        public string TotalFuelChargeIncreasing => GetOBDValue(OBDValueEnum.TotalFuelChargeIncreasing).ToString();
        public string TotalDistanceEngineOff => GetOBDValue(OBDValueEnum.TotalDistanceEngineOff).ToString();
        public string TotalDistanceEngineOn => GetOBDValue(OBDValueEnum.TotalDistanceEngineOn).ToString();
        public string TotalDistanceChargeIncreasing => GetOBDValue(OBDValueEnum.TotalDistanceChargeIncreasing).ToString();
        public string TotalGridEnergy => GetOBDValue(OBDValueEnum.TotalGridEnergy).ToString();

        public ICommand ReadCommand { get; internal set; }
        public ICommand SaveCommand { get; internal set; }
        public ICommand ClearCommand { get; internal set; }
        public ICommand ShareCommand { get; internal set; }
        public ICommand ToggleOBDDataRequiredCommand { get; internal set; }
        public ICommand EditReadGrantCommand { get; internal set; }
        public ICommand ToggleReadPermissionCommand { get; internal set; }

        public IOBFCMSettings Settings => settings;
        /// <summary>
        /// Filled in PrepareInitializeCommandSequence with every OBDCommandType value in
        /// declaration order.
        /// </summary>
        public IList<OBDCommandType> CommandTypeSequence { get; set; }
        /// <summary>
        /// Raises change notifications for all value-backed string properties at once, since
        /// changing an entry in the value lists does not notify through them.
        /// </summary>
        private void RefreshXAML()
        {
            OnPropertyChanged(nameof(SerialNo));
            OnPropertyChanged(nameof(VIN));
            OnPropertyChanged(nameof(MILLightON));
            OnPropertyChanged(nameof(TotalFuel));
            OnPropertyChanged(nameof(TotalDistance));
            OnPropertyChanged(nameof(TotalFuelChargeDepleting));
            OnPropertyChanged(nameof(TotalFuelChargeIncreasing));
            OnPropertyChanged(nameof(TotalDistanceEngineOff));
            OnPropertyChanged(nameof(TotalDistanceEngineOn));
            OnPropertyChanged(nameof(TotalDistanceChargeIncreasing));
            OnPropertyChanged(nameof(TotalGridEnergy));
        }

        private string vinInput = "";
        /// <summary>
        /// Notifies OBDDataReady because, without consent, readiness depends on this text through
        /// VIN.
        /// </summary>
        public string VINInput
        {
            get => vinInput;
            set => SetProperty(ref vinInput, value, nameof(VINInput), nameof(OBDDataReady));
        }
        /// <summary>
        /// Valid only means non-empty after trimming; length and characters are not checked.
        /// </summary>
        private bool VINIsValid => VIN.Trim().Length > 0;
        public bool ShowSaveButton => settings.ShowObfcmSaveButton;
        public bool ShowShareButton => settings.ShowObfcmShareButton;
        public bool DebugModeActive => settings.DebugModeActive;

        private OBDCommandType pendingCommandID = OBDCommandType.Idle;
        /// <summary>
        /// Each change also moves the progress bar: the numeric command ID divided by 15.0, so an
        /// ID of 6 gives 0.4. Idle always gives 0 whatever its numeric value.
        /// </summary>
        public OBDCommandType PendingCommandID 
        { 
            get => pendingCommandID; 
            set 
            {
                SetProperty(ref pendingCommandID, value, nameof(PendingCommandID));
                if (pendingCommandID == OBDCommandType.Idle)
                {
                    OBFCMSequenceProgress = 0; 
                }
                else
                {
                    OBFCMSequenceProgress = ((int)pendingCommandID) / 15.0;
                }
            } 
        }
        private bool activityRunning;
        /// <summary>
        /// Set together with CommandSequenceInProgress through that property's setter, so the busy
        /// indicator follows the sequence.
        /// </summary>
        public bool ActivityRunning
        {
            get => activityRunning;
            set => SetProperty(ref activityRunning, value, nameof(ActivityRunning));
        }

        private double obfcmSequenceProgress;
        public double OBFCMSequenceProgress
        {
            get => obfcmSequenceProgress;
            set => SetProperty(ref obfcmSequenceProgress, value, nameof(OBFCMSequenceProgress));
        }

        private bool reasonTypeOfVehicle;
        public bool ReasonTypeOfVehicle
        {
            get => reasonTypeOfVehicle;
            // The four reason setters behave like radio buttons: setting one true sets the other
            // three false, and each notifies OBDDataReady.
            set
            {
                if (value)
                {
                    ReasonRegBefore2021 = false;
                    ReasonNonEuropean = false;
                    ReasonClassic = false;
                }
                SetProperty(ref reasonTypeOfVehicle, value, nameof(ReasonTypeOfVehicle), nameof(OBDDataReady));
            }
        }
        private bool reasonRegBefore2021;
        public bool ReasonRegBefore2021
        {
            get => reasonRegBefore2021; set
            {
                if (value)
                {
                    ReasonTypeOfVehicle = false;
                    ReasonNonEuropean = false;
                    ReasonClassic = false;
                }
                SetProperty(ref reasonRegBefore2021, value, nameof(ReasonRegBefore2021), nameof(OBDDataReady));
            }
        }
        private bool reasonNonEuropean;
        public bool ReasonNonEuropean
        {
            get => reasonNonEuropean; set
            {
                if (value)
                {
                    ReasonTypeOfVehicle = false;
                    ReasonRegBefore2021 = false;
                    ReasonClassic = false;
                }
                SetProperty(ref reasonNonEuropean, value, nameof(ReasonNonEuropean), nameof(OBDDataReady));
            }
        }
        private bool reasonClassic;
        public bool ReasonClassic
        {
            get => reasonClassic; set
            {
                if (value)
                {
                    ReasonTypeOfVehicle = false;
                    ReasonRegBefore2021 = false;
                    ReasonNonEuropean = false;
                }
                SetProperty(ref reasonClassic, value, nameof(ReasonClassic), nameof(OBDDataReady));
            }
        }

/// <summary>
/// Last JSON body sent and reply text received by PostOBFCM, shown in the debug panel; both start
/// as placeholder text until the first post.
/// </summary>
public string RestFullRequest { get; set; } = "nothing yet";
        public string RestFullResponse { get; set; } = "nothing yet";
        public string PendingCommandName => Enum.GetName(typeof(OBDCommandType), PendingCommandID);
        /// <summary>
        /// The request/response panel is shown only with debug mode on and on a tablet.
        /// </summary>
        public bool ResponsePanelIsVisible => settings.DebugModeActive && Device.Idiom == TargetIdiom.Tablet;

        /// <summary>
        /// After a successful scan, true sends stop and init with the found protocol before the
        /// data queries; false jumps straight to QueryMIL.
        /// </summary>
        public bool PerformInitialisation { get; set; } = true;
        /// <summary>
        /// Fault-code rows; each DTC reply clears and refills it, and the clear command empties it.
        /// </summary>
        public ObservableCollection<DTCValue> DTCValues { get; private set; } = new ObservableCollection<DTCValue>();

        /// <summary>
        /// Data commands paired with the PID to send; the same command object may appear several
        /// times with different PIDs. The default branch of IncrementCommandSequence indexes it by
        /// PendingCommandID minus FirstDataCommandID.
        /// </summary>
        private IList<(OBDCommand, int)> CommandSequence = new List<(OBDCommand, int)>();

        /// <summary>
        /// The state the Start step hands over to after forcing the protocol.
        /// </summary>
        public OBDCommandType StartCommandID { get; set; } = OBDCommandType.DeviceInfo;

        /// <summary>
        /// Offset subtracted from PendingCommandID to index CommandSequence, so the data command
        /// IDs must follow it in the same order as the list entries.
        /// </summary>
        private OBDCommandType FirstDataCommandID = OBDCommandType.QueryMIL;

        /// <summary>
        /// Set to true at each start; once a license check fails, ExtractData sets Idle on every
        /// reply instead of decoding it.
        /// </summary>
        bool validLicense = true;

        private readonly IShareService shareService;
        private readonly IDataService dataService;

        private readonly IOBFCMSettings settings;
        /// <summary>
        /// True while the forced CAN protocol is being tried. VehicleType uses it to jump to
        /// stop/init, and Idle clears it when it starts a scan, so a scan runs at most once per
        /// run.
        /// </summary>
        private bool guessingProtocol = true;

        public OBFCMViewModel(ISettingsMenuHandler settingsMenuHandler, IDataService dataService, IShareService shareService,
            IDialogMessageService dialogMessageService,
            IComponentContext componentContext,
            IOBFCMSettings settings,
            LicenseValidation validator) : base(componentContext, settingsMenuHandler)
        {
            this.shareService = shareService;
            this.dataService = dataService;
            this.settings = settings;
            this.validator = validator;
            // The validator needs its key pairs before any device-info reply can call SetLock on
            // it.
            this.validator.SetKeys(settings.SerialNoKeyPairs);

            this.dialogMessageService = dialogMessageService;

            if (CoreControl.appControl.StandAloneMode)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    PageTitle = "   OBFCM Reader";
                }
                else
                {
                    PageTitle = "      Vestby OBFCM Reader";
                }
            }
            // Each command runs its handler without a parameter.
            ReadCommand = new RelayCommand(ExecuteReadCommand);
            SaveCommand = new RelayCommand(ExecuteSaveCommand);
            ClearCommand = new RelayCommand(ExecuteClearCommand);
            ShareCommand = new RelayCommand(ExecuteShareCommand);
            ToggleOBDDataRequiredCommand = new RelayCommand(ExecuteToggleOBDDataRequiredCommand);
            ToggleReadPermissionCommand = new RelayCommand(ExecuteToggleReadPermissionCommand);

            // Starting entries for the identification values; each entry's Id is the key
            // GetOBDValue matches on.
            OBDValues = new ObservableCollection<IOBDValue>()
            {
                new OBDValue<string>(OBDValueEnum.SerialNo, "","", "6789-03888"),
                new OBDValue<string>(OBDValueEnum.Protocol, "","", "MyProtocol-1234"),
                new OBDValue<string>(OBDValueEnum.Vin, "","", "ASE23523563576347"),
                new OBDValue<bool?>(OBDValueEnum.MIL, "",null, true)
            };

            OBFCMValues = new ObservableCollection<IOBDValue>()
            {
                new OBDValue<double>(OBDValueEnum.TotalFuel, "L", 0,12354.74),
                new OBDValue<int>(OBDValueEnum.TotalDistance, "km", 0, 13456),
                new OBDValue<double>(OBDValueEnum.TotalFuelChargeIncreasing, "L", 0, 254.35),
                new OBDValue<double>(OBDValueEnum.TotalFuelChargeDepleting, "L", 0, 3665.78),
                new OBDValue<int>(OBDValueEnum.TotalDistanceEngineOff, "km", 0, 23456),
                new OBDValue<int>(OBDValueEnum.TotalDistanceEngineOn, "km", 0, 3456),
                new OBDValue<int>(OBDValueEnum.TotalDistanceChargeIncreasing, "km", 0, 456),
                new OBDValue<double>(OBDValueEnum.TotalGridEnergy, "kWh", 0, 667.8),

            };

            this.OBFCM_result = new OBFCMResult();

            // The connection's own request timer is stopped; this class paces its requests with
            // the timer started in StartCommandSequence.
            UseFamilyZCommands = true;
            this.Communication.Connection.DataRequestTimer.Stop();

            // Outside stand-alone mode the VIN field starts with the predefined VIN of the current
            // queue object; otherwise it starts empty.
            if (!CoreControl.appControl.StandAloneMode)
            {
                VINInput = CoreControl.appControl.Queue.CurrentQueueObject.GetPredefinedValue(PreID.VIN);
            }
            else
            {
                VINInput = "";
            }
            
            // Looks up the adapter commands and builds CommandSequence, which the default branch
            // of IncrementCommandSequence indexes.
            PrepareInitializeCommandSequence();                    
        }

        protected override string GetPageTitle()
        {
            // Without a device in AppControl the short app name is used, otherwise the full one.
            if (this.AppControl.Device == default)
            {
                return ViewModelBase.ShortAppName;
            }
            return ViewModelBase.FullAppName;
        }

        private void ExecuteToggleOBDDataRequiredCommand()
        {
            OBDDataRequired = !OBDDataRequired;
        }

        private void ExecuteToggleReadPermissionCommand()
        {
            OBDDataRetrievalPermissionGranted = !OBDDataRetrievalPermissionGranted;
        }

        private IOBDValue GetOBDValue(OBDValueEnum id)
        {
            // FirstOrDefault means the first entry with a matching Id wins, and an Id found in
            // neither list gives null.
            IOBDValue val = OBFCMValues.FirstOrDefault(e => e.Id == id);
            if (val == null)
            {
                val = OBDValues.FirstOrDefault(e => e.Id == id);
            }
            return val;
        }
        protected override bool ReceiveData(byte[] data)
        {
            // Only data accepted by the base class counts; anything else returns false and leaves
            // the sequence state untouched.
            if (base.ReceiveData(data))
            {
                // A reply arrived, so the timer's count of unanswered ticks starts over.
                resendCount = 0;
                if (CommandAcknowledged)
                {
                    ExtractData(data);
                    // Replies to the scan-status poll do not advance the sequence here; that state
                    // is repeated by the 4-second timer instead, so each tick sends one poll.
                    if (CommandSequenceInProgress && PendingCommandID != OBDCommandType.ProtocolScanStatus)
                    {
                        // Set before advancing so that a timer tick arriving while the advance
                        // still awaits its send is not counted as a missed reply.
                        stateMachineAlreadyCalled = true;
                        _ = IncrementCommandSequence();
                    }
                }
                else
                {
                    // An unacknowledged reply carries the active protocol in the low three bits of
                    // byte 2; for example 0x0D gives 0b101 = 5. The pending command then ends.
                    ActiveProtocolIdentifier = data[2] & 0b0000_0111;
                    PendingCommandID = OBDCommandType.Idle;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Row numbers continue after the rows already present: with 2 rows, "U0159;B0013" gives
        /// rows 3 and 4. Lookups are awaited one by one, so rows keep the order of the text.
        /// Without a value argument the joined text is first stored in the DTC value.
        /// </summary>
        private async void AddDTCValues(string dtcValues, IOBDValue obdValue = null)
        {
            if (obdValue == null)
            {
                obdValue = GetOBDValue(OBDValueEnum.DTC);
                obdValue.SetValue(dtcValues);
            }
            int number = DTCValues.Count;
            foreach (var dtcCode in dtcValues.Split(';'))
            {
                var dtcCodeInfo = await dataService.GetDTCModelAsync(dtcCode);
                var dtc = new DTCValue
                {
                    Number = ++number,
                    Name = dtcCode,
                    Value = dtcCode,
                    Description = dtcCodeInfo != null ? dtcCodeInfo.Name : ""
                };
                DTCValues.Add(dtc);
            }
        }
        /// <summary>
        /// Unlike the text overload, numbering restarts at 1, the codes come from the value's
        /// DisplayValue, and IsECall is filled from the lookup.
        /// </summary>
        private async void AddDTCValues(IOBDValue obdValue)
        {
            if (obdValue == null)
            {
                obdValue = GetOBDValue(OBDValueEnum.DTC);
            }
            int number = 0;
            foreach (var dtcCode in obdValue.DisplayValue.Split(';'))
            {
                var dtcCodeInfo = await dataService.GetDTCModelAsync(dtcCode);
                var dtc = new DTCValue
                {
                    Number = ++number,
                    Name = dtcCode,
                    Value = dtcCode,
                    IsECall = dtcCodeInfo != null ? dtcCodeInfo.ECall : false,
                    Description = dtcCodeInfo != null ? dtcCodeInfo.Name : ""
                };
                DTCValues.Add(dtc);
            }
        }

        /// <summary>
        /// Adds one row with the number the caller gives; a code with no lookup result gets an
        /// empty description and IsECall false. Callers start it without waiting, so rows appear as
        /// their lookups finish while Number keeps the reply position.
        /// </summary>
        private async void AddDTCValue(int number, string code)
        {
            var dtcCodeInfo = await dataService.GetDTCModelAsync(code);
            var dtc = new DTCValue
            {
                Number = number,
                Name = code,
                Value = code,
                IsECall = dtcCodeInfo != null ? dtcCodeInfo.ECall : false,
                Description = dtcCodeInfo != null ? dtcCodeInfo.Name : ""
            };
            DTCValues.Add(dtc);
        }

        #region Response handling
        /// <summary>
        /// Dispatches on the command code of the latest response and, for codes 1 and 9, on its
        /// PID. Replies to MIL, DTC and VIN set protocolGuessSucces, which shows the Idle step that
        /// the forced protocol answered and no scan is needed.
        /// </summary>
        private void ExtractData(byte[] data)
        {
            // After a failed license check nothing is decoded and the pending command ends at
            // once.
            if (!validLicense)
            {
                PendingCommandID = OBDCommandType.Idle;
                return;
            }
            IOBDValue obdValue;
            switch (LatestResponse.protocolElement.Command.CommandCode)
            {
                case 0: // OBD Command code (in a version 1.5 OBD request)
                    // Fixed values are written only in offline testing; consecutive SetValue calls
                    // on one value leave the last one.
                    if (OffLineTesting)
                    {
                        obdValue = GetOBDValue(OBDValueEnum.Vin);
                        obdValue.SetValue("XCD3453463NFG2423");
                        obdValue = GetOBDValue(OBDValueEnum.TotalDistance);
                        obdValue.SetValue(123456);
                        obdValue.SetValue(12346.6);
                        obdValue.SetValue("12347");
                        obdValue.SetValue("19462.6");
                        obdValue = GetOBDValue(OBDValueEnum.TotalFuel);
                        obdValue.SetValue("894");
                        obdValue = GetOBDValue(OBDValueEnum.TotalDistanceChargeIncreasing);
                        obdValue.SetValue("1529");
                        obdValue = GetOBDValue(OBDValueEnum.TotalFuelChargeDepleting);
                        obdValue.SetValue("115");
                        obdValue = GetOBDValue(OBDValueEnum.TotalFuelChargeIncreasing);
                        obdValue.SetValue("138");
                        obdValue = GetOBDValue(OBDValueEnum.TotalDistanceEngineOff);
                        obdValue.SetValue("6486");
                        obdValue = GetOBDValue(OBDValueEnum.TotalDistanceEngineOn);
                        obdValue.SetValue("1547");
                        obdValue = GetOBDValue(OBDValueEnum.TotalGridEnergy);
                        obdValue.SetValue("1848.6");
                        AddDTCValues("U0159;B0013");
                    }
                    break;
                case 1: // Status
                    if (LatestResponse.protocolElement.Command.Pid == 1)
                    {
                        // The lamp counts as on when the raw value of the first item is above
                        // zero.
                        obdValue = GetOBDValue(OBDValueEnum.MIL);
                        obdValue.SetValue(LatestResponse.Items[0].ValRaw > 0);
                        protocolGuessSucces = true;
                    }
                    break;
                case 3: // Diagnostic Trouble Codes
                    // Each reply holds the whole list, so the rows of an earlier read go first.
                    DTCValues.Clear();
                    // Codes containing "0000" are counted but get no row, so row numbers keep
                    // their reply positions: items A, P0000, B give rows 1 and 3.
                    string dtcValues = "";
                    int counter = 0;
                    foreach (var item in LatestResponse.Items)
                    {
                        counter++;
                        if (dtcValues != "")
                        {
                            dtcValues += ";";
                        }
                        dtcValues += item.Val;
                        if (!item.Val.Contains("0000"))
                        {
                            AddDTCValue(counter, item.Val);
                        }
                    }
                    protocolGuessSucces = true;
                    break;
                case 72: // Active protocol
                    obdValue = GetOBDValue(OBDValueEnum.Protocol);
                    // The first item with a positive raw value names the protocol; when none has
                    // one, the previous protocol text stays.
                    foreach (var item in LatestResponse.Items)
                    {
                        if (item.ValRaw > 0)
                        {
                            obdValue.SetValue(item.Name);
                            break;
                        }
                    }
                    break;
                case 68: // OBD System Information
                    obdValue = GetOBDValue(OBDValueEnum.SerialNo);
                    // The serial is the third item; a reply with fewer than three items changes
                    // nothing.
                    if (LatestResponse.Items.Count >= 3)
                    {
                        obdValue.SetValue(LatestResponse.Items[2].Val);
                        if (this.validator.IsActive)
                        {
                            // The part after the first '-' is the lock key: "6789-03888" gives
                            // "03888", parsed as 3888. A serial without '-', with a non-numeric
                            // part or with a key of 0 skips the check and leaves validLicense as
                            // it was.
                            string[] serial = obdValue.ToString().Split('-');
                            if (serial.Length > 1)
                            {
                                int lock_key = 0;
                                if (int.TryParse(serial[1], out lock_key))
                                {
                                    if (lock_key > 0)
                                    {
                                        this.validator.SetLock(lock_key);
                                        this.validLicense = this.validator.IsValid();
                                        // Outside a running sequence the pending command ends
                                        // here, since no state machine step will do it.
                                        if (!CommandSequenceInProgress) PendingCommandID = OBDCommandType.Idle;
                                        if (!this.validLicense)
                                        {
                                            PendingCommandID = OBDCommandType.Idle;
                                            dialogMessageService.ShowAsync("Appen er ikke korrekt licenseret", "Forbindelsesnøglen matcher ikke den tilknyttede OBFCM-læser");
                                        }
                                    }
                                }
                            }

                        }
                    }
                    break;
                case 9: // OBD 1.5 extension commands
                    switch (LatestResponse.protocolElement.Command.Pid)
                    {
                        case 2: // Vehicle identification number
                            {
                                obdValue = GetOBDValue(OBDValueEnum.Vin);
                                // Nul characters in the VIN text are removed before storing it.
                                obdValue.SetValue(LatestResponse.Items[0].Val.Replace("\0", string.Empty));
                                protocolGuessSucces = true;
                            }
                            break;
                        case 23: // Total distance and fuel
                            {
                                obdValue = GetOBDValue(OBDValueEnum.TotalDistance);
                                // Item 0 is distance and item 1 is fuel; the other PIDs below
                                // likewise map items to values by position.
                                obdValue.SetValue(LatestResponse.Items[0].Val);

                                obdValue = GetOBDValue(OBDValueEnum.TotalFuel);
                                obdValue.SetValue(LatestResponse.Items[1].Val);
                            }
                            break;
                        case 26: // PHEV distances
                            {
                                obdValue = GetOBDValue(OBDValueEnum.TotalDistanceEngineOff);
                                obdValue.SetValue(LatestResponse.Items[0].Val);

                                obdValue = GetOBDValue(OBDValueEnum.TotalDistanceEngineOn);
                                obdValue.SetValue(LatestResponse.Items[1].Val);

                                obdValue = GetOBDValue(OBDValueEnum.TotalDistanceChargeIncreasing);
                                obdValue.SetValue(LatestResponse.Items[2].Val);

                            }
                            break;
                        case 27: // PHEV fuel
                            {
                                obdValue = GetOBDValue(OBDValueEnum.TotalFuelChargeDepleting);
                                obdValue.SetValue(LatestResponse.Items[0].Val);

                                obdValue = GetOBDValue(OBDValueEnum.TotalFuelChargeIncreasing);
                                obdValue.SetValue(LatestResponse.Items[1].Val);
                            }
                            break;
                        case 28:
                            obdValue = GetOBDValue(OBDValueEnum.TotalGridEnergy);
                            obdValue.SetValue(LatestResponse.Items[0].Val);
                            break;
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Runs the whole command sequence from the start; results arrive through ReceiveData.
        /// </summary>
        private void ExecuteReadCommand()
        {
            StartCommandSequence();

        }

        /// <summary>
        /// Builds the fixed-layout text record for SaveToFC: test GUID, user GUID, the padded BT
        /// name, three converted times, the value count, a zero int, a marker byte, the value
        /// records and a two-byte zero trailer.
        /// </summary>
        private string PrepareForSending()
        {
            // One record: marker byte, four bytes of a zero int, the ID padded to 10 characters,
            // the value padded to 100. PadRight never shortens, so a longer value makes its record
            // longer.
            string PreparedValue(int id, string val)
            {
                string sb = "";
                sb += "\u0003";
                sb += StringLib.ByteArrayToString(BitConverter.GetBytes(0), 0, 4);
                sb += id.ToString().PadRight(10);
                sb += val.PadRight(100);

                return sb;
            }

            OBFCMStatus DetermineStatus()
            {
                // With no requirement and no reason checked, the default ReqButNo is returned.
                // Among reasons the order is RegBefore2021, TypeOfVehicle, NonEuropean, Classic,
                // although the reason setters keep only one of them true.
                OBFCMStatus rslt = OBFCMStatus.ReqButNo;
                if (OBDDataRequired)
                {
                    if (ShowOBFCMData)
                    {
                        rslt = OBFCMStatus.ReqAndYes;
                    }
                    else
                    {
                        rslt = OBFCMStatus.ReqButNo;
                    }
                }
                else
                {
                    if (ReasonRegBefore2021)
                    {
                        rslt = OBFCMStatus.FirstReg;
                    }
                    else
                    if (ReasonTypeOfVehicle)
                    {
                        rslt = OBFCMStatus.NA;
                    }
                    else
                    if (ReasonNonEuropean)
                    {
                        rslt = OBFCMStatus.NonEU;
                    }
                    else
                    if (ReasonClassic)
                    {
                        rslt = OBFCMStatus.Classic;
                    }
                }
                return rslt;
            }

            string send_string = "";
            send_string += CoreControl.appControl.CurrentTest.GUID;
            send_string += MyVar.UserGuid;
            // The BT name is padded to the length of EmptyGuid so it occupies the same width as
            // the GUID fields before it.
            send_string += MyVar.CurrentBTname.PadRight(MyVar.EmptyGuid.Length);
            DateTime start = MyVar.StartTime;
            send_string += StringLib.ConvertToDelphiTime(start);
            send_string += StringLib.ConvertToDelphiTime(DateTime.Now);
            // The third time field is the elapsed span since StartTime, converted the same way as
            // the two points in time.
            send_string += StringLib.ConvertToDelphiTime(DateTime.Now.Subtract(start));

            OBFCMStatus status = DetermineStatus();
            // Only with data read and consent are the values sent: with the 8 OBFCMValues that is
            // 8 plus the VIN plus the status record, 10 in all; otherwise only the status record,
            // 1.
            int values = status== OBFCMStatus.ReqAndYes ? OBFCMValues.Count + 1 : 0;
            values += 1; // Status OBFCM readout
            send_string += StringLib.ByteArrayToString(BitConverter.GetBytes(values), 0, 4);
            send_string += StringLib.ByteArrayToString(BitConverter.GetBytes(0), 0, 4);
            send_string += "\u0001";
            // The status record always comes first, with ID 1 and the numeric status as text.
            send_string += PreparedValue(1, ((int)status).ToString());
            IOBDValue oBDValue = null;
            if (status == OBFCMStatus.ReqAndYes)
            {
                oBDValue = GetOBDValue(OBDValueEnum.Vin);
                // The VIN record precedes the OBFCM values; each record uses the numeric value ID
                // as its ID.
                send_string += PreparedValue(((int)oBDValue.Id), oBDValue.ToString());
                foreach (var item in OBFCMValues)
                {
                    send_string += PreparedValue(((int)item.Id), item.ToString());
                }
            }
            send_string += StringLib.ByteArrayToString(BitConverter.GetBytes(0), 0, 2);
            return send_string;
        }

        public void SaveToFC()
        {
            string send_string = PrepareForSending();

            // Sends the record over the app's UDP channel under CommSend.EOBD.
            CoreControl.appControl.UDP.Send(1, CommSend.EOBD, send_string, true);

        }

        public void PostOBFCM(OBFCM_Synsdata data, string path, string authorisationToken = "")
        {
            /* request headers:
             * Content-Type: application/json
             * X-SYNSDATA-AUTH: <authentication_token>
             * 
             * request data (Json):
             *      VIN:                        string-format (vehicle identification number)
             *      Serial number:              string-format
             *      Date and time:              yyyy-mm-dd hh:mm
             *      Distance driven:            numeric (km)
             *      Distance driven – E-mode    numeric (km)
             *      Distance driven – ICE       numeric (km)
             *      Distance driven – charge    numeric (km)
             *      Fuel use:                   numeric (L)
             *      Fuel use – E-mode:          numeric (L)
             *      Fuel use – ICE:             numeric (L)
             */
            var client = new RestClient(path);
            // The request body is the JSON serialization of data, with property names as the model
            // declares them.
            string JSONString = JsonConvert.SerializeObject(data);
            var request = new RestRequest("", Method.Post);
            request.AddStringBody(JSONString, ContentType.Json);
            // Request and response are stored and notified so the debug panel shows the latest
            // exchange.
            RestFullRequest = JSONString;
            OnPropertyChanged(nameof(RestFullRequest));
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("X-SYNSDATA-AUTH", authorisationToken);
            // Execute is synchronous, so the calling thread waits until a reply or failure comes
            // back.
            RestResponse response = client.Execute(request);
            RestFullResponse = response.Content;
            OnPropertyChanged(nameof(RestFullResponse));
            // Only a body of exactly "OK" counts as accepted; any other content, including empty,
            // shows the failure dialog.
            if (RestFullResponse == "OK")
            {
                dialogMessageService.ShowAsync("Synsdata kommunikation", "Synsdata har modtaget det fremsendte OBFCM-data");
            }
            else
            {
                dialogMessageService.ShowAsync("Synsdata kommunikation", "Fejl ved fremsendelse af OBFCM-data til Synsdata");
            }
        }

        private int StringToInt(string svalue)
        {
            // Keeps only the part before the first ',' or '.', so "12,7" gives 12. TryParse writes
            // 0 on failure, so "abc" gives 0, not the starting 1.
            int rslt = 1;
            svalue = svalue.Split(new char[] { ',', '.' })[0];
            _ = int.TryParse(svalue, out rslt);
            return rslt;
        }
        private double StringToDouble(string svalue)
        {
            // Parses with the current culture; text that does not parse gives 0.
            double rslt = 0.0;
            _ = double.TryParse(svalue, out rslt);
            return rslt;
        }

        public OBFCM_Synsdata PrepareSynsdata()
        {
            // Each value comes from its display text through StringToDouble, so a missing or
            // unparsable value is posted as 0; the timestamp is the moment of preparing, not of
            // reading.
            OBFCM_Synsdata data = new OBFCM_Synsdata()
            {
                VehicleIdentificationNumber = VIN,
                deviceSerialNumber = SerialNo,
                obdReadoutTimestamp = DateTime.Now,
                totalDistanceTravelled = StringToDouble(TotalDistance),
                totalDistanceTravelledChargeDepletingWithEngineOff = StringToDouble(TotalDistanceEngineOff),
                totalDistanceTravelledChargeDepletingWithEngineOn = StringToDouble(TotalDistanceEngineOn),
                totalDistanceTravelledChargeIncreasing = StringToDouble(TotalDistanceChargeIncreasing),
                totalFuelConsumed = StringToDouble(TotalFuel),
                totalFuelConsumedChargeDepleting = StringToDouble(TotalFuelChargeDepleting),
                totalFuelConsumedChargeIncreasing = StringToDouble(TotalFuelChargeIncreasing),
                totalGridEnergyConsumed = StringToDouble(TotalGridEnergy)
            };

            return data;
        }
        private void SaveToSynsdata()
        {
            try
            {
                OBFCM_Synsdata data = PrepareSynsdata();
                // The test setting picks both the endpoint and the matching token.
                if (this.settings.UseTestEndpoint)
                {
                    PostOBFCM(data, this.settings.SynsdataTestEndpoint, "<test-auth-token>");
                }
                else
                {
                    PostOBFCM(data, this.settings.SynsdataEndpoint, "<production-auth-token>");
                }
            }
            catch (Exception e)
            {
                DoOnException(e);
            }
        }

        private bool DataValidForSave()
        {
            // Requires non-empty serial and VIN and fuel and distance that parse as numbers above
            // zero; for example TotalFuel "0" fails the check. The same variable n is reused for
            // both parses.
            bool rslt = SerialNo != "" && VIN != "" &&
                        double.TryParse(TotalFuel, out double n) && n > 0.0 &&
                        double.TryParse(TotalDistance, out n) && n > 0.0;
            return rslt;
        }

        private void ExecuteSaveCommand()
        {
            string message = "";
            // With complete app control the data go over UDP through SaveToFC and no endpoint post
            // is made.
            if (CoreControl.appControl != null && CoreControl.appControl.CompleteAppControl)
            {
                SaveToFC();
                if (DateTime.Now < new DateTime(2023, 9, 1))
                {
                    dialogMessageService.ShowAsync("Gem OBFCM data", "Denne funktionalitet er endnu ikke fuldt implementeret. Send i stedet OBFCM-data i en mail ved at benytte DEL-knappen.");
                    return;
                }
            }
            else
            {
                // Valid data goes straight to the endpoint unless a warning is configured or the
                // test endpoint is used, in which case the user must confirm first.
                if (DataValidForSave())
                {
                    if (settings.DisplaySaveWarning || this.settings.UseTestEndpoint)
                    {
                        message = this.settings.UseTestEndpoint ? "Gem data til testområde?" : "Gem data til produktion";
                    }
                    else
                    {
                        SaveToSynsdata();
                        return;
                    }
                }
                else
                {
                    // Incomplete data may still be saved to the test endpoint after confirmation;
                    // for production it is refused with a dialog.
                    if (this.settings.UseTestEndpoint)
                    {
                        message = "OBFCM data er mangelfuldt. Gem til testområde alligevel?";
                    }
                    else
                    {
                        dialogMessageService.ShowAsync("OBFCM data lever ikke op til minimumskravet", "Data kan ikke gemmes");
                        return;
                    }
                }

                // Only "_Yes" saves; "_No" does nothing.
                if (message != "")
                {
                    var options = new Dictionary<string, Action>
                            {
                                {"_Yes", ()=>
                                        {
                                            SaveToSynsdata();
                                        }
                                },
                                {"_No", ()=>
                                        {
                                        }
                                },
                            };
                    dialogMessageService.ShowAsync("Gem OBFCM data", message, options);
                }
            }
        }

        private async void ExecuteClearCommand()
        {
            // Setting this false already revokes consent through its setter, so the next line
            // changes nothing further in that case.
            OBDDataRequired = false;
            OBDDataRetrievalPermissionGranted = false;
            Responses.Clear();
            DTCValues.Clear();
            // The serial is reset to a fixed placeholder text rather than emptied.
            GetOBDValue(OBDValueEnum.SerialNo).SetValue("0000-00000");
            GetOBDValue(OBDValueEnum.Protocol).SetValue("");
            // The text and yes/no values take no number, so they are emptied by themselves.
            GetOBDValue(OBDValueEnum.Vin).SetValue("");
            GetOBDValue(OBDValueEnum.MIL).SetValue(null);
            // The VIN field is restored as in the constructor: the queue's predefined VIN outside
            // stand-alone mode, empty otherwise.
            if (!CoreControl.appControl.StandAloneMode)
            {
                VINInput = CoreControl.appControl.Queue.CurrentQueueObject.GetPredefinedValue(PreID.VIN);
            }
            else
            {
                VINInput = "";
            }
            foreach (var obdValue in OBDValues)
            {
                obdValue.SetValue(0);
            }
            foreach (var obdValue in OBFCMValues)
            {
                // As text, so the decimal values take the zero as well as the whole ones.
                obdValue.SetValue("0");
            }
            // Reconnects last, after all values and rows are reset.
            this.Communication.Reconnect();
        }

        #region Command sequence Control

        bool commandSequenceInProgress = false;
        /// <summary>
        /// Set by ExtractData when MIL, DTC or VIN replies arrive; the Idle step reads it to decide
        /// whether a protocol scan is needed.
        /// </summary>
        bool protocolGuessSucces = false;
        /// <summary>
        /// Timer ticks in a row without accepted data; ReceiveData resets it and RequestData stops
        /// the run when it passes 5.
        /// </summary>
        int resendCount = 0;
        /// <summary>
        /// Tells RequestData that a reply already advanced the state machine, so that tick is not
        /// counted as a resend.
        /// </summary>
        bool stateMachineAlreadyCalled = false;
        /// <summary>
        /// The timer callback returns this value, so setting it false also ends the 4-second timer
        /// at its next tick.
        /// </summary>
        private bool CommandSequenceInProgress
        {
            get => commandSequenceInProgress;
            set
            {
                commandSequenceInProgress = value;
                ActivityRunning = value;
            }
        }

        /// <summary>
        /// Found by PrepareInitializeCommandSequence; cmdInit's protocol argument and selected
        /// entry are rewritten in each run.
        /// </summary>
        OBDCommand cmdInit;
        OBDCommand cmdDeviceInfo;
        OBDCommand cmdVehicleType;

        /// <summary>
        /// Most steps follow one pattern: without an acknowledgement the step's command is sent,
        /// and on the next call after an acknowledgement PendingCommandID moves on and
        /// CommandAcknowledged is cleared so the new step sends its own command.
        /// </summary>
        private async Task IncrementCommandSequence()
        {
            switch (PendingCommandID)
            {
                // Starts each run with CAN forced and the success flag cleared; the Protocol value
                // shows the forced protocol until a reply says otherwise.
                case OBDCommandType.Start:
                    CommandAcknowledged = false;
                    guessingProtocol = true;
                    protocolGuessSucces = false;
                    ProtocolIdentifierRequest = 5;                  // Force to CAN
                    cmdInit.Arguments[0] = (byte)ProtocolIdentifierRequest; // send init command with CAN
                    // The packet carries the selected entry of the protocol list, not Arguments[0].
                    cmdInit.SelectedArgument = cmdInit.ArgumentDisplay.First(e => e.Val == ProtocolIdentifierRequest);
                    GetOBDValue(OBDValueEnum.Protocol).SetValue("CAN ISO 15765");
                    PendingCommandID = StartCommandID;
                    break;
                case OBDCommandType.DeviceInfo:
                    if (CommandAcknowledged)
                    {
                        // Moves to the next ID in enum order.
                        PendingCommandID += 1;
                    }
                    else
                    {
                        await SendCommand(cmdDeviceInfo);
                    }
                    CommandAcknowledged = false;
                    break;
                case OBDCommandType.VehicleType:
                    if (CommandAcknowledged)
                    {
                        // If manual guessing protocol, coming to end, otherwise go to next command
                        if (guessingProtocol)
                        {
                            PendingCommandID = OBDCommandType.StopCommunication;
                        }
                        else
                        {
                            PendingCommandID += 1;
                        }
                    }
                    else
                    {
                        await SendCommand(cmdVehicleType);
                    }
                    CommandAcknowledged = false;
                    break;
                case OBDCommandType.ProtocolScan:
                    if (CommandAcknowledged)
                    {
                        protocolScanCount = 0;
                        // After the scan request is acknowledged, polling starts only while
                        // connected; otherwise the run ends.
                        if (Communication.Connection.Connected)
                        {
                            PendingCommandID = OBDCommandType.ProtocolScanInProgress;
                        }
                        else
                        {
                            PendingCommandID = OBDCommandType.Idle;
                        }
                    }
                    else
                    {
                        await SendCommand(cmdScan);
                    }
                    CommandAcknowledged = false;
                    break;
                case OBDCommandType.ProtocolScanInProgress:
                    // The acknowledgement is not cleared here, so the status step that follows
                    // reads the reply at once.
                    if (CommandAcknowledged)
                    {
                        protocolScanCount++;
                        PendingCommandID = OBDCommandType.ProtocolScanStatus;
                    }
                    else
                    {
                        await SendCommand(cmdScanStatus);
                    }
                    break;
                case OBDCommandType.ProtocolScanStatus:
                    // More than 10 polls ends the scan with Idle.
                    if (protocolScanCount > 10)
                    {
                        PendingCommandID = OBDCommandType.Idle;
                    }
                    if (CommandAcknowledged)
                    {
                        // Bit 0 of status byte 2 means the scan is still running; another poll is
                        // sent and counted.
                        if ((LatestResponse.RawData[2] & 0x01) > 0) // busy
                        {
                            await SendCommand(cmdScanStatus);
                            protocolScanCount++;
                        }
                        else
                        {
                            // Example: 0x0A has bits 1 and 3 set, bit 5 clear; after the first
                            // shift bits is 5, then 2 at i=2 and 1 at i=3, so protocol 3 is
                            // chosen.
                            int bits= LatestResponse.RawData[2];
                            ProtocolIdentifierRequest = 0;
                            // Bit 5 of the status byte takes priority and selects protocol 5.
                            // Otherwise the loop shifts the byte right once per pass, so bit i
                            // gives protocol i; with several bits set the highest one is taken.
                            if ((bits & 0b0010_0000) > 0) // bit 5= CAN = 5
                            {
                                ProtocolIdentifierRequest = 5;
                            }
                            else
                            {
                                bits >>= 1;
                                if (bits > 0)
                                {
                                    for (int i = 1; i < 7; i++)
                                    {
                                        if (bits == 1)
                                        {
                                            ProtocolIdentifierRequest = i;
                                        }
                                        bits >>= 1;
                                    }
                                }
                            }
                            // A found protocol is written into the init command both as argument
                            // and as selected list entry.
                            if (ProtocolIdentifierRequest > 0)
                            {
                                cmdInit.Arguments[0] = (byte)ProtocolIdentifierRequest; // send init command with the scanned protocol
                                cmdInit.SelectedArgument = cmdInit.ArgumentDisplay.First(e => e.Val == ProtocolIdentifierRequest);
                                if (PerformInitialisation) 
                                {
                                    // With initialisation the run goes through stop and init with
                                    // the scanned protocol before QueryMIL.
                                    PendingCommandID = OBDCommandType.StopCommunication;
                                }
                                else
                                {
                                    PendingCommandID = OBDCommandType.QueryMIL;
                                }
                            }
                            else
                            {
                                PendingCommandID = OBDCommandType.Idle;
                            }
                            CommandAcknowledged = false;
                        }
                    }
                    break;
                case OBDCommandType.StopCommunication:
                    if (CommandAcknowledged)
                    {
                        PendingCommandID = OBDCommandType.InitCommunication;
                    }
                    else
                    {
                        await SendCommand(cmdStop);
                    }
                    CommandAcknowledged = false;
                    break;
                case OBDCommandType.InitCommunication:
                    if (CommandAcknowledged)
                    {
                        PendingCommandID = OBDCommandType.QueryMIL;
                    }
                    else
                    {
                        await SendCommand(cmdInit);
                    }
                    CommandAcknowledged = false;
                    break;
                case OBDCommandType.Idle:
                    // Reaching Idle with a serial read but no reply proving the forced protocol
                    // starts one protocol scan; otherwise the run ends.
                    if (guessingProtocol && (SerialNo != "") && !protocolGuessSucces)
                    {
                        guessingProtocol = false;
                        PendingCommandID = OBDCommandType.ProtocolScan;
                    }
                    else
                    {
                        StopCommandSequence();
                    }
                    break;
                default:
                    {
                        // After the last data step the increment lands on Idle, which shows the
                        // completion dialog once.
                        if (CommandAcknowledged)
                        {
                            PendingCommandID += 1;
                            CommandAcknowledged = false;
                            // Without consent the OBFCM steps are skipped and the run ends here.
                            if (PendingCommandID >= OBDCommandType.QueryTotal && !ShowOBFCMData) PendingCommandID = OBDCommandType.Idle;
                            if (PendingCommandID == OBDCommandType.Idle)
                            {
                                if (ShowOBFCMData)
                                {
                                    dialogMessageService.ShowAsync("OBFCM data", "Udlæsningssekvens afsluttet");
                                }
                                else
                                {
                                    dialogMessageService.ShowAsync("OBD data", "Udlæsningssekvens afsluttet");
                                }
                            }
                        }
                        else
                        {
                            // IDs below 12 are sent whether or not consent was given; higher ones
                            // only with consent, otherwise the run ends.
                            if (((int)PendingCommandID < 12) || ShowOBFCMData)
                            {
                                // Example: with PendingCommandID two past QueryMIL, entry 2 is
                                // used, the 0x09 command with PID 2. The PID is written just
                                // before sending because the entries share one command object.
                                OBDCommand cmd = CommandSequence[(int)PendingCommandID - (int)FirstDataCommandID].Item1;
                                cmd.Pid = CommandSequence[(int)PendingCommandID - (int)FirstDataCommandID].Item2;
                                await SendCommand(cmd);
                            }
                            else
                            {
                                PendingCommandID = OBDCommandType.Idle;
                            }
                        }
                    }
                    break;
            }
            // Cleared after the step's send has finished, so ticks during the awaited send are not
            // counted as missed replies.
            stateMachineAlreadyCalled = false;
        }

        /// <summary>
        /// Called by the 4-second timer. A tick right after a reply-driven advance is skipped;
        /// otherwise the current step runs again, which resends its command. After six unanswered
        /// ticks in a row, about 24 seconds, the run stops.
        /// </summary>
        protected async Task RequestData()
        {
            if (CommandSequenceInProgress)
            {
                if (stateMachineAlreadyCalled)
                {
                    stateMachineAlreadyCalled = false;
                }
                else
                {
                    resendCount++;
                    if (resendCount > 5)
                    {
                        StopCommandSequence();
                    }
                    else
                    {                        
                        _ = IncrementCommandSequence();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the adapter commands once and builds CommandSequence; commands not found stay
        /// null or are left out.
        /// </summary>
        private void PrepareInitializeCommandSequence()
        {
            // Build sequence for FamilyZ commands
            CommandTypeSequence = new List<OBDCommandType>();

            // Every enum value, in declaration order.
            foreach (OBDCommandType cmdType in System.Enum.GetValues(typeof(OBDCommandType)))
            {
                CommandTypeSequence.Add(cmdType);
            }

            // Family F control commands are found by code; the two 0x48 commands are told apart by
            // their first argument, as is the vehicle-type command.
            cmdStop = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.F && e.CommandCode == 0x53);
            cmdScan = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.F && e.CommandCode == 0x48 && e.Arguments[0] == 0x80);
            cmdScanStatus = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.F && e.CommandCode == 0x48 && e.Arguments[0] == 0x00);
            cmdInit = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.F && e.CommandCode == 0x49);
            cmdDeviceInfo = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.F && e.CommandCode == 0x44);
            cmdVehicleType = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.F && e.CommandCode == 0x57 && e.Arguments[0] == 0x01);

            // Family R data commands in query order: status, fault codes, then the 0x09 command
            // with PIDs 2, 23, 26, 27 and 28. A missing command is skipped, which shifts all later
            // indices.
            var obdCmd = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.R && e.CommandCode == 0x01);
            if (obdCmd != null)
            {
                obdCmd.Pid = 1;
                CommandSequence.Add((obdCmd, 1));
            }
            obdCmd = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.R && e.CommandCode == 0x03);
            if (obdCmd != null)
            {
                obdCmd.Pid = 1;
                CommandSequence.Add((obdCmd, 1));
            }
            obdCmd = Commands.FirstOrDefault(e => e.FamilyCode == OBDCommandFamily.R && e.CommandCode == 0x09);
            if (obdCmd != null)
            {
                CommandSequence.Add((obdCmd, 2));
                CommandSequence.Add((obdCmd, 23));
                CommandSequence.Add((obdCmd, 26));
                CommandSequence.Add((obdCmd, 27));
                CommandSequence.Add((obdCmd, 28));
            }
        }

        void StartCommandSequence()
        {
            // Resets the run state; Prepare is the first state the timer's RequestData works on.
            currentCommandIndex = 0;
            waitingForAck = false;
            PendingCommandID = OBDCommandType.Prepare;
            CommandSequenceInProgress = true;
            // Each run gets a fresh license state; the device-info reply checks it again.
            validLicense = true;
            // Returning CommandSequenceInProgress keeps the timer alive only while the run is
            // active.
            Device.StartTimer(new TimeSpan(0, 0, 0, 4), () =>
            {
                _ = RequestData();
                return CommandSequenceInProgress;
            });
        }
        void StopCommandSequence()
        {
            // Marking the command as acknowledged and zeroing resends leaves the next run starting
            // from a clean state.
            CommandAcknowledged = true;
            resendCount = 0;
            PendingCommandID = OBDCommandType.Idle;
            CommandSequenceInProgress = false;
            Communication.Connection.DataRequestTimer.Stop();
            // Readiness may depend on the VIN just read, so it is re-evaluated.
            OnPropertyChanged(nameof(OBDDataReady));
            if (!CoreControl.appControl.StandAloneMode)
            {
                string v1 = CoreControl.appControl.Queue.CurrentQueueObject.GetPredefinedValue(PreID.VIN);
                string v2 = VIN;
                // Compared after trimming and upper-casing, so " abc123" matches "ABC123"; when
                // either VIN is empty no comparison is made.
                if (!string.IsNullOrEmpty(v1) && !string.IsNullOrEmpty(v2) && v1.Trim().ToUpper() != v2.Trim().ToUpper())
                {
                    dialogMessageService.ShowAsync("OBD data", "OBD-udlæst stelnr. stemmer ikke overens med nummeret angivet for det valgte køretøj");
                }
            }

        }
        #endregion

        private int GetInteger(string value)
        {
            // Commas become dots so both decimal marks parse with the invariant culture; "1848,6"
            // gives 1848.6, truncated to 1848. Text without a mark is parsed as an int with the
            // current culture; anything unparsable gives 0.
            value = value.Replace(',', '.');
            if (value.Contains('.'))
            {
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double dvalue))
                {
                    return (int)dvalue;
                }
            }
            else
            {
                if (int.TryParse(value, out int ivalue))
                {
                    return (ivalue);
                }
            }
            return 0;
        }

        private void PrepareShareableResult()
        {
            // Location is the station address and city joined by ", "; the organisation field
            // takes the station VAT setting.
            OBFCM_result.company.Location = settings.StationAddress + ", " + settings.StationCity;
            OBFCM_result.company.Organisation = settings.StationVAT;

            // The reason is the enum value 0 when data is required, otherwise 2.
            OBFCM_result.reading.NotRequiredReason = (OBFCMResult.ObfcmDataNotRequiredForVehicleReason)(OBDDataRequired ? 0 : 2);
            OBFCM_result.reading.Timestamp = DateTime.Now;
            OBFCM_result.reading.VIN = VIN;
            // Sharing counts as denied whenever consent was not given, whether or not data was
            // required.
            OBFCM_result.reading.SetOBDSharingDenied(!OBDDataRetrievalPermissionGranted);
            // Each count is truncated to a whole number by GetInteger.
            OBFCM_result.obfcm.FuelToDate = GetInteger(TotalFuel);
            OBFCM_result.obfcm.DistanceToDate = GetInteger(TotalDistance);
            OBFCM_result.obfcm.Fuel4ChargeToDate = GetInteger(TotalFuelChargeDepleting);
            OBFCM_result.obfcm.Fuel4ChargeDriveOptimizedToDate = GetInteger(TotalFuelChargeIncreasing);
            OBFCM_result.obfcm.DistanceToDateChargingEngineTurnedOff = GetInteger(TotalDistanceEngineOff);
            OBFCM_result.obfcm.DistanceToDateChargingEngineRunning = GetInteger(TotalDistanceEngineOn);
            OBFCM_result.obfcm.DistanceToDateDriveOptimizedCharging = GetInteger(TotalDistanceChargeIncreasing);
            OBFCM_result.obfcm.PowerInputToDate = GetInteger(TotalGridEnergy);
        }

        private void ShareData()
        {
            PrepareShareableResult();

            // Serialized indented after PrepareShareableResult has refreshed every field.
            var data = JsonConvert.SerializeObject(OBFCM_result, Formatting.Indented);

            // Subject, file name and recipients come from the result object and the settings; the
            // payload goes as a JSON attachment.
            shareService.SendTextAttachment(data, new ShareOptions(OBFCM_result.MailTopic, OBFCM_result.Filename, settings.ObfcmEMailTo, settings.ObfcmEMailCC, ShareFileType.Json));
        }

        private void ExecuteShareCommand()
        {
            // Complete data is shared at once; incomplete data only after the user confirms with
            // "_Yes".
            if (DataValidForSave())
            {
                ShareData();
            }
            else
            {
                var options = new Dictionary<string, Action>
                        {
                            {"_Yes", ()=>
                                    {
                                        ShareData();
                                    }
                            },
                            {"_No", ()=>
                                    {
                                    }
                            },
                        };
                dialogMessageService.ShowAsync("Deling af OBFCM-data", "OBFCM-Data er mangelfuldt. Del alligevel?", options);
            }
        }

        /// <summary>
        /// Set in the constructor: the license validator that device-info replies feed, and the
        /// service for every dialog in this class.
        /// </summary>
        readonly LicenseValidation validator;       
        readonly IDialogMessageService dialogMessageService;        

        const string MILResponse = "52-41-03-01-00-04-00-00-00-01-00-07-E1-00-00-01-00-04-00-00-00-89";
        const string TotalsResponse = "52-49-04-17-01-00-00-22-5E-17-02-00-02-C5-70-17-03-00-00-09-FF-17-04-00-01-42-3F-46";
    }
}
