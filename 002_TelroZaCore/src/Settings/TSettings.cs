using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelroZa.Core.Enums;
using TelroZa.Core.Events;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.Settings
{
    /// <summary>
    /// The app's settings, kept in the platform's ISettings key/value store. Each setting is stored
    /// under its property's name (e.g. "LaneIP", "SerialNoKeyPairs"): text as it is, every other
    /// value as JSON (enums by name). A get reads the store, and a set writes it at once, so the
    /// separate TSettings singletons (one per Autofac registration) always agree; structured values
    /// are parsed again only when their stored text has changed.
    /// The free settings of ISettingsPersistence (SaveSetting) are kept under their own keys and
    /// reach the store on Save. Backups are stored under "SettingsBackup:" plus the backup's name,
    /// and their names under "SettingsBackups".
    /// </summary>
    public class TSettings : IStationSettings, IOBFCMSettings, ISettingsPersistence
    {
        private const string BackupListKey = "SettingsBackups";
        private const string BackupKeyPrefix = "SettingsBackup:";
        private const string SettingKeysKey = "SettingKeys";

        /// <summary>
        /// Every key a property stores, for backup, restore and reset.
        /// </summary>
        private static readonly string[] PropertyKeys =
        {
            nameof(AdmUsers), nameof(AutomaticScanDirectionHandheld), nameof(BFL), nameof(BFPedal), nameof(BFR),
            nameof(BluetoothTestersOnly),
            nameof(BraketestShowChart), nameof(BraketestShowDisplay), nameof(BraketestShowInput),
            nameof(BraketestShowRemote), nameof(BraketestShowSideslip), nameof(BraketestShowSuspension),
            nameof(CapelecQuitGas), nameof(CapelecSmokeGuideMode), nameof(CapelecTogglePump), nameof(Customer),
            nameof(DebugMode), nameof(DisplaySaveWarning), nameof(FCVersion), nameof(GUIDLocalStation), nameof(Lane),
            nameof(LaneIP), nameof(LaneName), nameof(Lanes), nameof(LicenseRandomNo), nameof(LockToRouterEnabled),
            nameof(MoxaX010IP), nameof(MoxaX200IP), nameof(MultiLane), nameof(NetworkName), nameof(OBDAuthorizationKey),
            nameof(ObfcmEMailCC), nameof(ObfcmEMailTo), nameof(Pm), nameof(Px), nameof(Py), nameof(RBTBrake),
            nameof(RBTEmission), nameof(RBTMode), nameof(RBTObfcm), nameof(RBTSpeed), nameof(SRNoX010), nameof(SRNoX200),
            nameof(ScanDataShowTime), nameof(ScannerType), nameof(ScannerUnits), nameof(SerialNoKeyPairs),
            nameof(SetupFromPC), nameof(ShowObfcmSaveButton), nameof(ShowObfcmShareButton), nameof(Signature),
            nameof(StationActiveAndExist), nameof(StationAddress), nameof(StationCity), nameof(StationName),
            nameof(StationPhone), nameof(StationVAT), nameof(StationWeb), nameof(SynsdataEndpoint),
            nameof(SynsdataTestEndpoint), nameof(TesterName), nameof(TireThreadScanner), nameof(TranslatePrintToEnglish),
            nameof(TyreTreadWearClasses), nameof(UDPSendNum), nameof(UnitBF), nameof(UnitD), nameof(UnitP), nameof(UnitPF),
            nameof(UnitW), nameof(UseKeepAliveSignal), nameof(UseTestEndpoint), nameof(UseX010Bluetooth),
            nameof(UseX010Cable), nameof(UseX010LAN), nameof(UseX010MoxaTCP), nameof(UseX200Bluetooth),
            nameof(UseX200Cable), nameof(UseX200DirectPrintFields), nameof(UseX200LAN), nameof(UseX200MoxaTCP),
            nameof(UsesPasswordOnfinalize), nameof(VIShowComments), nameof(WiFiNetworkName), nameof(WiFiNetworkPassword),
            nameof(WiFiNetworks), nameof(X010QuickButtons), nameof(X200QuickButtons), nameof(X200displayKind), nameof(Zone)
        };

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        };

        private readonly ISettings store;
        private readonly object sync = new object();

        /// <summary>
        /// Parsed values with the stored text they came from.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<string, object>> cache = new Dictionary<string, KeyValuePair<string, object>>();

        /// <summary>
        /// Free settings waiting for Save; a null value is a removal.
        /// </summary>
        private readonly Dictionary<string, string> pending = new Dictionary<string, string>();

        /// <summary>
        /// One collection for the life of the instance, refilled in place, so whoever holds it
        /// (LicenseValidation) sees the pairs saved later.
        /// </summary>
        private readonly ObservableCollection<SerialNoKeyPair> serialNoKeyPairs = new ObservableCollection<SerialNoKeyPair>();
        private string serialNoKeyPairsText;
        private bool serialNoKeyPairsLoaded;

        /// <summary>
        /// Raised when an instance stores the pairs, so every instance refills its collection.
        /// </summary>
        private static event Action SerialNoKeyPairsSaved;

        public TSettings(ISettings store)
        {
            this.store = store;
            Load();
            // The station's tyre settings reply (CommunicationHost.ReceiveTyreData) is kept here.
            TyreTreadEvent.TyreScanSettings += OnTyreScanSettings;
            SerialNoKeyPairsSaved += () => RefreshSerialNoKeyPairs(false);
        }

        #region Station

        public string StationName { get => Get(nameof(StationName), string.Empty); set => Set(nameof(StationName), value); }
        public string StationAddress { get => Get(nameof(StationAddress), string.Empty); set => Set(nameof(StationAddress), value); }
        public string StationCity { get => Get(nameof(StationCity), string.Empty); set => Set(nameof(StationCity), value); }
        public string StationPhone { get => Get(nameof(StationPhone), string.Empty); set => Set(nameof(StationPhone), value); }
        public string StationWeb { get => Get(nameof(StationWeb), string.Empty); set => Set(nameof(StationWeb), value); }
        public string StationVAT { get => Get(nameof(StationVAT), string.Empty); set => Set(nameof(StationVAT), value); }
        public bool StationActiveAndExist { get => Get(nameof(StationActiveAndExist), false); set => Set(nameof(StationActiveAndExist), value); }
        public string GUIDLocalStation { get => Get(nameof(GUIDLocalStation), string.Empty); set => Set(nameof(GUIDLocalStation), value); }

        /// <summary>
        /// The customer code (the Customers values); 0 is no particular customer.
        /// </summary>
        public int Customer { get => Get(nameof(Customer), 0); set => Set(nameof(Customer), value); }

        public bool CustomerIs(params Customers[] customers)
        {
            return customers != null && customers.Contains((Customers)Customer);
        }

        /// <summary>
        /// The UK MOT and ATL customers run the X010 on cable as an X210.
        /// </summary>
        public bool CustomerUseX210()
        {
            return CustomerIs(Customers.MOTUK, Customers.ATLUK);
        }

        public bool TestAsVosa()
        {
            return CustomerIs(Customers.Vosa);
        }

        public bool LanguageIs(params string[] languages)
        {
            return languages != null && languages.Any(LanguageManager.LanguageIs);
        }

        #endregion

        #region Station PC and network

        /// <summary>
        /// The lane PC's address. Empty until set on the settings page or by a run; there is no
        /// built-in address.
        /// </summary>
        public string LaneIP { get => Get(nameof(LaneIP), string.Empty); set => Set(nameof(LaneIP), value); }

        /// <summary>
        /// The station program's version, packed as MyVersion's thresholds are; 0 (unknown) selects
        /// the oldest formats.
        /// </summary>
        public uint FCVersion { get => Get(nameof(FCVersion), 0u); set => Set(nameof(FCVersion), value); }

        /// <summary>
        /// The next UDP run number, kept over a disconnect; run 0 is for Done packets, so the
        /// sequence starts at 1.
        /// </summary>
        public uint UDPSendNum { get => Get(nameof(UDPSendNum), 1u); set => Set(nameof(UDPSendNum), value); }

        /// <summary>
        /// A reset sets this before clearing, so the default is to take the setup from the station.
        /// </summary>
        public bool SetupFromPC { get => Get(nameof(SetupFromPC), true); set => Set(nameof(SetupFromPC), value); }

        public int Lane { get => Get(nameof(Lane), 0); set => Set(nameof(Lane), value); }
        public string LaneName { get => Get(nameof(LaneName), string.Empty); set => Set(nameof(LaneName), value); }
        public int Zone { get => Get(nameof(Zone), 0); set => Set(nameof(Zone), value); }
        public bool MultiLane { get => Get(nameof(MultiLane), false); set => Set(nameof(MultiLane), value); }

        /// <summary>
        /// The lane names kept from older setups, used when the station has sent no lane list.
        /// </summary>
        public IEnumerable<string> Lanes { get => Get(nameof(Lanes), () => new List<string>()); set => Set(nameof(Lanes), value?.ToList()); }

        /// <summary>
        /// The lane or zone of the current login; state of this run only, not stored.
        /// </summary>
        public Lane LogonLane { get; set; }
        public Zone LogonZone { get; set; }

        public string NetworkName { get => Get(nameof(NetworkName), string.Empty); set => Set(nameof(NetworkName), value); }
        public string WiFiNetworkName { get => Get(nameof(WiFiNetworkName), string.Empty); set => Set(nameof(WiFiNetworkName), value); }
        public string WiFiNetworkPassword { get => Get(nameof(WiFiNetworkPassword), string.Empty); set => Set(nameof(WiFiNetworkPassword), value); }
        public List<string> WiFiNetworks { get => Get(nameof(WiFiNetworks), () => new List<string>()); set => Set(nameof(WiFiNetworks), value); }
        public bool LockToRouterEnabled { get => Get(nameof(LockToRouterEnabled), false); set => Set(nameof(LockToRouterEnabled), value); }

        public async Task RefreshWifiListAsync()
        {
            var lanManager = ServiceLocator.Current.GetInstance<ILanManager>();
            WiFiNetworks = await lanManager.GetAvaibleWiFiNetworksAsync() ?? new List<string>();
        }

        #endregion

        #region Modes and operators

        public bool RBTMode { get => Get(nameof(RBTMode), false); set => Set(nameof(RBTMode), value); }
        public bool RBTBrake { get => Get(nameof(RBTBrake), false); set => Set(nameof(RBTBrake), value); }
        public bool RBTEmission { get => Get(nameof(RBTEmission), false); set => Set(nameof(RBTEmission), value); }
        public bool RBTObfcm { get => Get(nameof(RBTObfcm), false); set => Set(nameof(RBTObfcm), value); }
        public bool RBTSpeed { get => Get(nameof(RBTSpeed), false); set => Set(nameof(RBTSpeed), value); }

        /// <summary>
        /// In RBT mode, true when only Bluetooth testers are used, so no LAN is needed.
        /// </summary>
        public bool BluetoothTestersOnly { get => Get(nameof(BluetoothTestersOnly), false); set => Set(nameof(BluetoothTestersOnly), value); }

        /// <summary>
        /// Initials of the operators with administrator rights on this device.
        /// </summary>
        public List<string> AdmUsers { get => Get(nameof(AdmUsers), () => new List<string>()); set => Set(nameof(AdmUsers), value); }

        public bool Signature { get => Get(nameof(Signature), false); set => Set(nameof(Signature), value); }
        public bool UsesPasswordOnfinalize { get => Get(nameof(UsesPasswordOnfinalize), false); set => Set(nameof(UsesPasswordOnfinalize), value); }
        public bool VIShowComments { get => Get(nameof(VIShowComments), true); set => Set(nameof(VIShowComments), value); }
        public bool DebugMode { get => Get(nameof(DebugMode), false); set => Set(nameof(DebugMode), value); }

        #endregion

        #region Licence

        /// <summary>
        /// True only while the station's licence reply has granted the licence
        /// (CommunicationHost, CommReceive.LicenseValidation). Held for this run only and never
        /// stored, so no stored value can make the app licensed.
        /// </summary>
        public bool ValidLicense { get; set; }

        public bool IsValidLicense()
        {
            return ValidLicense;
        }

        /// <summary>
        /// The number shown on the licence screen; drawn once and then kept.
        /// </summary>
        public long LicenseRandomNo
        {
            get
            {
                long number = Get(nameof(LicenseRandomNo), 0L);
                if (number == 0)
                {
                    number = new Random().Next(100000, 1000000);
                    Set(nameof(LicenseRandomNo), number);
                }
                return number;
            }
            set => Set(nameof(LicenseRandomNo), value);
        }

        #endregion

        #region Testers

        public bool UseX010Bluetooth { get => Get(nameof(UseX010Bluetooth), false); set => Set(nameof(UseX010Bluetooth), value); }
        public bool UseX010Cable { get => Get(nameof(UseX010Cable), false); set => Set(nameof(UseX010Cable), value); }
        public bool UseX010LAN { get => Get(nameof(UseX010LAN), false); set => Set(nameof(UseX010LAN), value); }
        public bool UseX010MoxaTCP { get => Get(nameof(UseX010MoxaTCP), false); set => Set(nameof(UseX010MoxaTCP), value); }
        public bool UseX200Bluetooth { get => Get(nameof(UseX200Bluetooth), false); set => Set(nameof(UseX200Bluetooth), value); }
        public bool UseX200Cable { get => Get(nameof(UseX200Cable), false); set => Set(nameof(UseX200Cable), value); }
        public bool UseX200LAN { get => Get(nameof(UseX200LAN), false); set => Set(nameof(UseX200LAN), value); }
        public bool UseX200MoxaTCP { get => Get(nameof(UseX200MoxaTCP), false); set => Set(nameof(UseX200MoxaTCP), value); }

        /// <summary>
        /// The Moxa TCP addresses of the testers; empty until set.
        /// </summary>
        public string MoxaX010IP { get => Get(nameof(MoxaX010IP), string.Empty); set => Set(nameof(MoxaX010IP), value); }
        public string MoxaX200IP { get => Get(nameof(MoxaX200IP), string.Empty); set => Set(nameof(MoxaX200IP), value); }
        public uint SRNoX010 { get => Get(nameof(SRNoX010), 0u); set => Set(nameof(SRNoX010), value); }
        public uint SRNoX200 { get => Get(nameof(SRNoX200), 0u); set => Set(nameof(SRNoX200), value); }

        /// <summary>
        /// The tester last chosen for each test type.
        /// </summary>
        public Dictionary<TestType, string> TesterName
        {
            get => Get(nameof(TesterName), () => new Dictionary<TestType, string>());
            set => Set(nameof(TesterName), value);
        }

        public void SetTesterName(TestType id, string name)
        {
            var names = new Dictionary<TestType, string>(TesterName);
            names[id] = name;
            TesterName = names;
        }

        /// <summary>
        /// How many brake tester models (X010, X200) have a connection enabled.
        /// </summary>
        public int BraketestersInUse()
        {
            int count = 0;
            if (UseX010Bluetooth || UseX010Cable || UseX010LAN || UseX010MoxaTCP)
            {
                count++;
            }
            if (UseX200Bluetooth || UseX200Cable || UseX200LAN || UseX200MoxaTCP)
            {
                count++;
            }
            return count;
        }

        public bool CapelecQuitGas { get => Get(nameof(CapelecQuitGas), false); set => Set(nameof(CapelecQuitGas), value); }
        public bool CapelecSmokeGuideMode { get => Get(nameof(CapelecSmokeGuideMode), false); set => Set(nameof(CapelecSmokeGuideMode), value); }
        public bool CapelecTogglePump { get => Get(nameof(CapelecTogglePump), false); set => Set(nameof(CapelecTogglePump), value); }

        #endregion

        #region Brake test

        public bool BraketestShowChart { get => Get(nameof(BraketestShowChart), true); set => Set(nameof(BraketestShowChart), value); }
        public bool BraketestShowDisplay { get => Get(nameof(BraketestShowDisplay), true); set => Set(nameof(BraketestShowDisplay), value); }
        public bool BraketestShowInput { get => Get(nameof(BraketestShowInput), true); set => Set(nameof(BraketestShowInput), value); }
        public bool BraketestShowRemote { get => Get(nameof(BraketestShowRemote), true); set => Set(nameof(BraketestShowRemote), value); }
        public bool BraketestShowSideslip { get => Get(nameof(BraketestShowSideslip), false); set => Set(nameof(BraketestShowSideslip), value); }
        public bool BraketestShowSuspension { get => Get(nameof(BraketestShowSuspension), false); set => Set(nameof(BraketestShowSuspension), value); }
        public bool UseKeepAliveSignal { get => Get(nameof(UseKeepAliveSignal), false); set => Set(nameof(UseKeepAliveSignal), value); }
        public X200displayKind X200displayKind { get => Get(nameof(X200displayKind), default(X200displayKind)); set => Set(nameof(X200displayKind), value); }

        /// <summary>
        /// Saved quick buttons as command numbers; empty means the guide's defaults.
        /// </summary>
        public List<int> X010QuickButtons { get => Get(nameof(X010QuickButtons), () => new List<int>()); set => Set(nameof(X010QuickButtons), value); }
        public List<int> X200QuickButtons { get => Get(nameof(X200QuickButtons), () => new List<int>()); set => Set(nameof(X200QuickButtons), value); }

        /// <summary>
        /// Graph series shown on the brake graphics page.
        /// </summary>
        public bool BFL { get => Get(nameof(BFL), true); set => Set(nameof(BFL), value); }
        public bool BFR { get => Get(nameof(BFR), true); set => Set(nameof(BFR), value); }
        public bool BFPedal { get => Get(nameof(BFPedal), false); set => Set(nameof(BFPedal), value); }
        public bool Pm { get => Get(nameof(Pm), false); set => Set(nameof(Pm), value); }
        public bool Px { get => Get(nameof(Px), false); set => Set(nameof(Px), value); }
        public bool Py { get => Get(nameof(Py), false); set => Set(nameof(Py), value); }

        /// <summary>
        /// Display units; the first member of each enum (0) takes the tester's own unit.
        /// </summary>
        public WeightUnitSettingsType UnitW { get => Get(nameof(UnitW), default(WeightUnitSettingsType)); set => Set(nameof(UnitW), value); }
        public BrakeforceUnitSettingsType UnitBF { get => Get(nameof(UnitBF), default(BrakeforceUnitSettingsType)); set => Set(nameof(UnitBF), value); }
        public PressureUnitSettingsType UnitP { get => Get(nameof(UnitP), default(PressureUnitSettingsType)); set => Set(nameof(UnitP), value); }
        public PedalforceUnitSettingsType UnitPF { get => Get(nameof(UnitPF), default(PedalforceUnitSettingsType)); set => Set(nameof(UnitPF), value); }
        public DecelerationUnitSettingsType UnitD { get => Get(nameof(UnitD), default(DecelerationUnitSettingsType)); set => Set(nameof(UnitD), value); }

        public bool TranslatePrintToEnglish { get => Get(nameof(TranslatePrintToEnglish), false); set => Set(nameof(TranslatePrintToEnglish), value); }
        public bool UseX200DirectPrintFields { get => Get(nameof(UseX200DirectPrintFields), false); set => Set(nameof(UseX200DirectPrintFields), value); }

        #endregion

        #region Tyre scanner

        public TyreScannerType ScannerType { get => Get(nameof(ScannerType), TyreScannerType.ManualEntry); set => Set(nameof(ScannerType), value); }
        public TyreScannerUnits ScannerUnits { get => Get(nameof(ScannerUnits), TyreScannerUnits.mm); set => Set(nameof(ScannerUnits), value); }
        public AutomaticScanDirection AutomaticScanDirectionHandheld
        {
            get => Get(nameof(AutomaticScanDirectionHandheld), AutomaticScanDirection.AutomaticScanNotActive);
            set => Set(nameof(AutomaticScanDirectionHandheld), value);
        }

        /// <summary>
        /// Extra seconds a scan result stays on screen (shown for this plus one second).
        /// </summary>
        public int ScanDataShowTime { get => Get(nameof(ScanDataShowTime), 0); set => Set(nameof(ScanDataShowTime), value); }

        public Dictionary<int, TyreTreadWearClass> TyreTreadWearClasses
        {
            get => Get(nameof(TyreTreadWearClasses), () => new Dictionary<int, TyreTreadWearClass>());
            set => Set(nameof(TyreTreadWearClasses), value);
        }

        /// <summary>
        /// The name of the handheld tread scanner last connected.
        /// </summary>
        public string TireThreadScanner { get => Get(nameof(TireThreadScanner), string.Empty); set => Set(nameof(TireThreadScanner), value); }

        private void OnTyreScanSettings(TyreScanSettings tyreScanSettings)
        {
            if (tyreScanSettings == null)
            {
                return;
            }
            ScannerType = tyreScanSettings.ScannerType;
            ScannerUnits = tyreScanSettings.ScannerUnits;
            AutomaticScanDirectionHandheld = tyreScanSettings.AutomaticScanDirectionHandheld;
            ScanDataShowTime = tyreScanSettings.ShowScanDataTime;
            TyreTreadWearClasses = tyreScanSettings.TyreTreadWearTypes;
        }

        #endregion

        #region OBFCM

        public bool ShowObfcmSaveButton { get => Get(nameof(ShowObfcmSaveButton), true); set => Set(nameof(ShowObfcmSaveButton), value); }
        public bool ShowObfcmShareButton { get => Get(nameof(ShowObfcmShareButton), true); set => Set(nameof(ShowObfcmShareButton), value); }
        public string ObfcmEMailTo { get => Get(nameof(ObfcmEMailTo), string.Empty); set => Set(nameof(ObfcmEMailTo), value); }
        public string ObfcmEMailCC { get => Get(nameof(ObfcmEMailCC), string.Empty); set => Set(nameof(ObfcmEMailCC), value); }
        public string OBDAuthorizationKey { get => Get(nameof(OBDAuthorizationKey), string.Empty); set => Set(nameof(OBDAuthorizationKey), value); }
        public bool UseTestEndpoint { get => Get(nameof(UseTestEndpoint), false); set => Set(nameof(UseTestEndpoint), value); }
        public bool DisplaySaveWarning { get => Get(nameof(DisplaySaveWarning), false); set => Set(nameof(DisplaySaveWarning), value); }

        /// <summary>
        /// The OBFCM debug option is the app's debug mode.
        /// </summary>
        public bool DebugModeActive { get => DebugMode; set => DebugMode = value; }

        /// <summary>
        /// The Synsdata upload addresses, used when UseTestEndpoint is set and when not; the
        /// defaults are the addresses the upload was written with.
        /// </summary>
        public string SynsdataTestEndpoint
        {
            get => Get(nameof(SynsdataTestEndpoint), "https://obfcm-dev.inspection.example:4443/api/obfcm.php");
            set => Set(nameof(SynsdataTestEndpoint), value);
        }

        public string SynsdataEndpoint
        {
            get => Get(nameof(SynsdataEndpoint), "https://obfcm.inspection.example/api/obfcm.php");
            set => Set(nameof(SynsdataEndpoint), value);
        }

        /// <summary>
        /// The adapter serial numbers and their licence keys, as last loaded or saved. A pair list
        /// saved by another instance is taken over when it is saved.
        /// </summary>
        public ObservableCollection<SerialNoKeyPair> SerialNoKeyPairs
        {
            get
            {
                RefreshSerialNoKeyPairs(false);
                return serialNoKeyPairs;
            }
        }

        /// <summary>
        /// Reads the OBFCM settings back from the store, dropping unsaved edits of the pairs.
        /// </summary>
        public void LoadOBD()
        {
            RefreshSerialNoKeyPairs(true);
        }

        /// <summary>
        /// Stores the pairs as they stand; the other OBFCM options are stored when they are set.
        /// </summary>
        public void SaveOBD()
        {
            lock (sync)
            {
                string text = JsonConvert.SerializeObject(serialNoKeyPairs.ToList(), JsonSettings);
                store.AddOrUpdateValue(nameof(SerialNoKeyPairs), text);
                serialNoKeyPairsText = text;
                serialNoKeyPairsLoaded = true;
            }
            SerialNoKeyPairsSaved?.Invoke();
        }

        private void RefreshSerialNoKeyPairs(bool force)
        {
            string text = store.GetValueOrDefault(nameof(SerialNoKeyPairs), null);
            lock (sync)
            {
                if (!force && serialNoKeyPairsLoaded && text == serialNoKeyPairsText)
                {
                    return;
                }
                serialNoKeyPairs.Clear();
                foreach (var pair in Parse(text, () => new List<SerialNoKeyPair>()))
                {
                    serialNoKeyPairs.Add(pair);
                }
                serialNoKeyPairsText = text;
                serialNoKeyPairsLoaded = true;
            }
        }

        #endregion

        #region Load, save, backup

        /// <summary>
        /// The backup Restore uses; after Load and CreateBackup it is the newest backup.
        /// </summary>
        public SettingsBackupItem BackupItem { get; set; }

        /// <summary>
        /// Drops what this instance has parsed, so every value is read from the store again.
        /// </summary>
        public void Load()
        {
            lock (sync)
            {
                cache.Clear();
            }
            LoadOBD();
            string newest = BackupList().LastOrDefault();
            BackupItem = newest == null ? null : new SettingsBackupItem { BackupName = newest };
        }

        /// <summary>
        /// Writes the free settings given to SaveSetting and RemoveSetting; the properties are
        /// stored when they are set.
        /// </summary>
        public void Save()
        {
            lock (sync)
            {
                if (pending.Count == 0)
                {
                    return;
                }
                var keys = Parse(store.GetValueOrDefault(SettingKeysKey, null), () => new List<string>());
                foreach (var setting in pending)
                {
                    if (setting.Value == null)
                    {
                        store.Remove(setting.Key);
                        keys.Remove(setting.Key);
                    }
                    else
                    {
                        store.AddOrUpdateValue(setting.Key, setting.Value);
                        if (!keys.Contains(setting.Key))
                        {
                            keys.Add(setting.Key);
                        }
                    }
                }
                store.AddOrUpdateValue(SettingKeysKey, JsonConvert.SerializeObject(keys));
                pending.Clear();
            }
        }

        Task ISettingsPersistence.Save()
        {
            Save();
            return Task.CompletedTask;
        }

        public void SaveSetting(TSetting aSetting)
        {
            lock (sync)
            {
                pending[aSetting.Key] = aSetting.Value ?? string.Empty;
            }
        }

        public void RemoveSetting(string key)
        {
            lock (sync)
            {
                pending[key] = null;
            }
        }

        public void LoadSetting(TSetting aSetting)
        {
            lock (sync)
            {
                if (pending.TryGetValue(aSetting.Key, out string value))
                {
                    if (value != null)
                    {
                        aSetting.Value = value;
                    }
                    return;
                }
            }
            aSetting.Value = store.GetValueOrDefault(aSetting.Key, aSetting.Value);
        }

        /// <summary>
        /// Puts every setting back to its default: the stored properties and the free settings
        /// are removed. The backups are kept.
        /// </summary>
        public void ClearSettings()
        {
            lock (sync)
            {
                foreach (string key in PropertyKeys)
                {
                    store.Remove(key);
                }
                foreach (string key in Parse(store.GetValueOrDefault(SettingKeysKey, null), () => new List<string>()))
                {
                    store.Remove(key);
                }
                store.Remove(SettingKeysKey);
                pending.Clear();
            }
            Load();
        }

        /// <summary>
        /// The names of the stored backups, oldest first.
        /// </summary>
        public IEnumerable<string> BackupList()
        {
            return Parse(store.GetValueOrDefault(BackupListKey, null), () => new List<string>());
        }

        /// <summary>
        /// Stores the current value of every property setting as a backup named by the time it is
        /// made, and makes it the selected backup.
        /// </summary>
        public void CreateBackup()
        {
            string name = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var values = new Dictionary<string, string>();
            foreach (string key in PropertyKeys)
            {
                string value = store.GetValueOrDefault(key, null);
                if (value != null)
                {
                    values[key] = value;
                }
            }
            lock (sync)
            {
                store.AddOrUpdateValue(BackupKeyPrefix + name, JsonConvert.SerializeObject(values));
                var names = BackupList().ToList();
                names.Remove(name);
                names.Add(name);
                store.AddOrUpdateValue(BackupListKey, JsonConvert.SerializeObject(names));
            }
            BackupItem = new SettingsBackupItem { BackupName = name };
        }

        /// <summary>
        /// Puts the property settings back as the named backup holds them; settings the backup does
        /// not hold return to their defaults. False when there is no such backup.
        /// </summary>
        public bool RestoreSettingsFromBackup(string settingsName)
        {
            if (string.IsNullOrEmpty(settingsName))
            {
                return false;
            }
            string text = store.GetValueOrDefault(BackupKeyPrefix + settingsName, null);
            if (text == null)
            {
                return false;
            }
            var values = Parse(text, () => new Dictionary<string, string>());
            lock (sync)
            {
                foreach (string key in PropertyKeys)
                {
                    if (values.TryGetValue(key, out string value))
                    {
                        store.AddOrUpdateValue(key, value);
                    }
                    else
                    {
                        store.Remove(key);
                    }
                }
            }
            Load();
            BackupItem = new SettingsBackupItem { BackupName = settingsName };
            return true;
        }

        #endregion

        #region Store access

        private T Get<T>(string key, T defaultValue)
        {
            return Get(key, () => defaultValue);
        }

        /// <summary>
        /// The stored value, or a new default when the key is not stored or does not parse. The
        /// parsed value is reused while the stored text stays the same, so a list read twice is
        /// the same list.
        /// </summary>
        private T Get<T>(string key, Func<T> defaultValue)
        {
            string text = store.GetValueOrDefault(key, null);
            lock (sync)
            {
                if (cache.TryGetValue(key, out var cached) && cached.Key == text && cached.Value is T value)
                {
                    return value;
                }
                T result = Parse(text, defaultValue);
                cache[key] = new KeyValuePair<string, object>(text, result);
                return result;
            }
        }

        private void Set<T>(string key, T value)
        {
            lock (sync)
            {
                if (value == null)
                {
                    store.Remove(key);
                    cache.Remove(key);
                    return;
                }
                string text = value is string s ? s : JsonConvert.SerializeObject(value, JsonSettings);
                store.AddOrUpdateValue(key, text);
                cache[key] = new KeyValuePair<string, object>(text, value);
            }
        }

        private static T Parse<T>(string text, Func<T> defaultValue)
        {
            if (text == null)
            {
                return defaultValue();
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)text;
            }
            try
            {
                T result = JsonConvert.DeserializeObject<T>(text, JsonSettings);
                return result == null ? defaultValue() : result;
            }
            catch (JsonException)
            {
                return defaultValue();
            }
        }

        #endregion
    }
}
