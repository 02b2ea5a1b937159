/*
 * Holds the app-wide state of the inspection client and ties together its data service, station
 * link, Bluetooth testers, test queue and current test. The full constructor publishes the
 * instance in the static appControl, loads the reference lists in the background and subscribes to
 * the static WiFi, Bluetooth and brake-tester events. Connection callbacks set the levels in
 * AppStatus, and once the far end reports FCConnected they request the station's data a single
 * time. When the conversation log has no waiting conversations, the lists are reloaded and the
 * queue is requested again. The demo, stand-alone and settings-driven RBT flags decide whether
 * logon, queue refresh and host traffic take place. The Update* methods edit the current test's
 * queue entry, mirror the value on CurrentTest and send it to the host, and SetKLimit derives the
 * smoke limit from that same entry.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;

using CommonServiceLocator;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Events;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.VisualInspection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace TelroZa.Core.AppControl;

public class CoreControl : INotifyPropertyChanged, ITAppControl
{
    /// <summary>
    /// UpdateAvailableTesters assigns a new list here rather than editing this one, so a reference
    /// taken earlier keeps the old testers.
    /// </summary>
    public List<InspectionTester> AvailableTesters = new();
    
    public List<LogEntry> GeneralLog = new();

    public ConversationLog ConvLog = new();

    public IEnumerable<VehicleClass> VehicleClassList;
    
    /// <summary>
    /// This list and TableList are handed to dataService.SetPredefinedListsAsync as the last step
    /// of UpdateDataLists.
    /// </summary>
    public List<PredefinedVehicleFields> PredefinedVehicle6569 = new();

    public List<int> TableList = new();

    /// <summary>
    /// Returns false while no host has been set instead of dereferencing a null CommHost.
    /// </summary>
    public bool BrakeTesterConnected => CommHost == null ? false : CommHost.BrakeTestConnected;
    public bool BrakeTesterRequested => CommHost == null ? false : CommHost.BrakeTesterRequested;
    public CommunicationLog CommLog;

    public TestSlot CurrentTestSlot;

    public KnownBluetoothTesters KnownTesters;

    public Exception LastException;

    public OnBasicSetupReceivedEvent OnBasicSetupReceived;

    public OnExceptionEvent OnException;

    public DoOnLicenseChangedEvent OnLicenseChanged;

    public OnQueueDataReceivedEvent OnQueueDataReceived;

    public TestRecorder Recorder = new();
    /// <summary>
    /// The three mode flags combine as follows. With only stand-alone on, AllowLogonMode is true,
    /// AnonymousMode is true and QueueMode is false. QueueMode is true only when RBT, stand-alone
    /// and demo are all off.
    /// </summary>
    public bool AllowLogonMode => !RBTMode && !DemoMode;

    public bool AnonymousMode => RBTMode || StandAloneMode || DemoMode;

    public bool QueueMode => !RBTMode && !StandAloneMode && !DemoMode;

    public bool CompleteAppControl { get; set; } = true;

    public DeviceType Device { get; set; } = DeviceType.Tablet;

    /// <summary>
    /// Both constructors assign this, so it refers to the most recently constructed instance.
    /// RequestData, SwitchProgramMode and the connection handlers read their state through it.
    /// </summary>
    public static CoreControl appControl { get; private set; }

    public ITAppStatus AppStatus { get; set; }

    public string AppName => "JALRERIX TelroZa for " + Platform;
    public string AppVersion => ReadAppVersion();

    #region Operators

    private IConnectionStatus _connectionStatus;
    private ICommunicationHost commHost;
    private Operator currentOperator;

    private IDataService dataService;
    /// <summary>
    /// Re-entry guard for UpdateDataLists. A call that arrives while a load runs returns at once
    /// and does not wait for that load.
    /// </summary>
    private bool isUpdateingLists;

    public event OperatorChangedEventHandler OperatorChanged;

    #endregion

    public TestSuite AvailableTests { get; set; }

    public IBluetooth Bluetooth { get; set; }

    /// <summary>
    /// The setter subscribes the connection handler to every host assigned here, so the value must
    /// not be null.
    /// </summary>
    public ICommunicationHost CommHost
    {
        get => commHost;
        set
        {
            commHost = value;
            commHost.OnCommunicationStatusChangedEvent += OnConnectionStatusChanged;
        }
    }

    public IConnectionStatus ConnectionStatus
    {
        get => _connectionStatus;
        set
        {
            _connectionStatus = value;
            _connectionStatus.OnConnectionStatusChanged += OnConnectionStatusChanged;
        }
    }

    /// <summary>
    /// OperatorChanged fires before the field is assigned. Handlers receive the new operator as an
    /// argument, but CurrentOperator still returns the old one while they run. Assigning the same
    /// instance raises nothing.
    /// </summary>
    public Operator CurrentOperator
    {
        get => currentOperator;
        set
        {
            if (currentOperator == value)
            {
                return;
            }

            OperatorChanged?.Invoke(value);
            currentOperator = value;
            OnPropertyChanged(nameof(CurrentOperator));
        }
    }

    public ProductsDef CurrentProduct { get; set; }

    public TCurrentTest CurrentTest { get; set; }

    /// <summary>
    /// False both while ProductList is null and while it is empty.
    /// </summary>
    public bool DatabaseLoaded => ProductList?.Any() ?? false;

    public bool DemoMode { get; set; }

    private bool RequestForDataSent;

    /// <summary>
    /// Each read calls GetDispatcher, which by default creates a new MainThreadDispatcher.
    /// </summary>
    public ICoreDispatcher CoreDispatcher => GetDispatcher();

    /// <summary>
    /// True once at least one user is loaded. UserList must already be assigned, because Any on a
    /// null sequence throws.
    /// </summary>
    public bool InitializationDataReceived => UserList.Any();
    private bool _initializing = true;

    public bool Initializing
    {
        get => _initializing;
        set
        {
            if (_initializing == value)
            {
                return;
            }

            _initializing = value;
            OnPropertyChanged(nameof(Initializing));
        }
    }

    public IEnumerable<Lane> LaneList { get; set; }

    private MessageBroker messageBroker;

    public OnUserMessageEvent OnUserMessage { get; set; }

    public string PDAVersion { get; set; }

    public PlatformType Platform { get; set; }

    public IEnumerable<ProductsDef> ProductList { get; set; }

    public TQueue Queue { get; set; }

    public Dictionary<string, QueueObject> QueueArray { get; set; }

    /// <summary>
    /// Read from Settings on every access, so Settings must be set before any mode property is
    /// used.
    /// </summary>
    public bool RBTMode => Settings.RBTMode;

    public TSettings Settings { get; set; }

    public bool StandAloneMode { get; set; }

    public IConnectionUDP UDP { get; set; }

    public IEnumerable<Operator> UserList { get; set; }

    /// <summary>
    /// UserLoggedInChanged fires only on a real change and passes null as the event args.
    /// </summary>
    public bool UserLoggedIn
    {
        get => userLoggedIn;
        set
        {
            if (userLoggedIn == value)
            {
                return;
            }

            userLoggedIn = value;
            UserLoggedInChanged?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Builds a blank test and sets the status of each part enabled in the RBT settings to 4.
    /// Disabled parts keep the defaults of TCurrentTest. For example, with RBTBrake and RBTSpeed
    /// on, only BTStatus and SpeedStatus become 4.
    /// </summary>
    public TCurrentTest CreateRBTTest()
    {
        var result = new TCurrentTest();
        if (Settings.RBTBrake)
        {
            result.BTStatus = 4;
        }

        if (Settings.RBTEmission)
        {
            result.SmokeStatus = 4;
            result.GasStatus = 4;
        }

        if (Settings.RBTObfcm)
        {
            result.OBDStatus = 4;
        }

        if (Settings.RBTSpeed)
        {
            result.SpeedStatus = 4;
        }

        return result;
    }

    /// <summary>
    /// Demo mode passes without any check. Otherwise Settings.IsValidLicense is asked only while
    /// the license is still invalid, so once it succeeds it is not asked again. Setting
    /// ValidLicense triggers the refresh or clear logic in its setter.
    /// </summary>
    public bool PerformLicenseValidation()
    {
        if (DemoMode)
        {
            messageBroker.MessageToUser(UserControlAvailability.Unchange, "DEMO MODE");
            return true;
        }

        if (!ValidLicense)
        {
            ValidLicense = Settings.IsValidLicense();
        }

        if (!ValidLicense)
        {
            messageBroker.MessageToUser(UserControlAvailability.Disable, "No valid \"JALRERIX TelroZa for Android\" license");
        }

        return ValidLicense;
    }

    /// <summary>
    /// All side effects run only on a change of value. OnLicenseChanged fires first. A valid
    /// license then refreshes the queue, while an invalid one empties a non-empty queue list. Last,
    /// the user gets an enable or disable message.
    /// </summary>
    public bool ValidLicense
    {
        get => validLicense;
        set
        {
            if (validLicense == value)
            {
                return;
            }

            validLicense = value;
            OnLicenseChanged?.Invoke();
            if (value)
            {
                RefreshQueue();
            }
            else
            {
                // The clearing is posted through a fresh dispatcher, so it runs on that
                // dispatcher's thread and not inside the setter.
                if (Queue != null && Queue.QueueList.Count > 0)
                {
                    GetDispatcher()
                        .BeginInvoke(
                                     () =>
                                     {
                                         Queue.QueueList.Clear();
                                     });
                }
            }

            if (ValidLicense == true)
            {
                messageBroker.MessageToUser(UserControlAvailability.Enable, "License validated");
            }
            else
            {
                messageBroker.MessageToUser(UserControlAvailability.Disable, Translate("_AppNotLicensed"));
            }
        }
    }

    public TVisualInspection VisualInspection { get; set; }

    public X010BraketestBase X010 { get; set; }

    public X200BraketestBase X200 { get; set; }

    /// <summary>
    /// Selects X200 when MyVar.BrakeSystem is 200 and X010 for every other value. The result is
    /// null until the matching Prepare* method has run.
    /// </summary>
    public BrakeTest Braketest => MyVar.BrakeSystem == 200 ? X200 : X010;

    public IEnumerable<Zone> ZoneList { get; set; }

    public IClipboard Clipboard { get; }

    /// <summary>
    /// Sets only the static instance and the known testers. Settings, the message broker, the data
    /// service and the queue remain null in this case.
    /// </summary>
    public CoreControl()
    {
        appControl = this;
        KnownTesters = KnownBluetoothTesters.Instance;
    }

    /// <summary>
    /// The service locator must already be configured, because the data service is resolved here
    /// and CommunicationLog is built from it.
    /// </summary>
    public CoreControl(ILanManager lanManager, IClipboard clipboard, TSettings settings, MessageBroker messageBroker)
    {
        this.lanManager = lanManager;
        Clipboard = clipboard;
        Settings = settings;
        this.messageBroker = messageBroker;
        appControl = this;
        UserLoggedIn = false;
        KnownTesters = KnownBluetoothTesters.Instance;

        dataService = ServiceLocator.Current.GetInstance<IDataService>();
        ReadAppVersion();
        PDAVersion = "2.61";

        CommLog = new CommunicationLog(dataService);

        // The tests of the current vehicle and the station's queue, which TQueue fills.
        AvailableTests = new TestSuite();
        CurrentTest = new TCurrentTest();
        QueueArray = new Dictionary<string, QueueObject>();
        Queue = new TQueue(this);

        // Loads the reference lists on a pool thread without awaiting. An exception from this
        // first load is not observed by the constructor.
        Task.Run(async () => await UpdateDataLists());

        // Both handlers run whenever the conversation log empties: first ReceiveData, which
        // reloads the lists and refreshes the queue, then the overridable InitialisationCompleted.
        ConvLog.OnNoWaitingConversations += ReceiveData;
        ConvLog.OnNoWaitingConversations += InitialisationCompleted;
        WiFiEvent.WiFiStateChanged += WiFiStateChanged;
        WiFiEvent.WiFiStateLockedToRouterChanged += WiFiStateLockedToRouterChanged;
        BluetoothEvent.BluetoothStateChanged += BluetoothStateChanged;
        CommunicationEvent.BrakeTestConnected += BrakeTestConnectedEvent;
        CommunicationEvent.BrakeTesterGranted += BrakeTesterGrantedEvent;
    }

    /// <summary>
    /// Picks one of three branches by the sender's protocol. The Host branch needs a non-null
    /// connected value; with a null value, a null sender or no appControl, the call falls through
    /// to the last branch. That last branch also handles every Bluetooth sender.
    /// </summary>
    public void OnConnectionStatusChanged(CommunicationBase sender, bool? connected)
    {
        var wifiLevel = ConnectionStatusLevel.closed;
        // On the host link the data request is sent only once FCConnected is true and no earlier
        // request has been accepted.
        if (sender?.Protocol == CommunicationProtocol.Host && connected != null && appControl != null)
        {
            AppStatus.WiFiConnected = UDP.Connected;
            AppStatus.FCConnected = sender.FCConnected;
            if (AppStatus.FCConnected)
            {
                if (!appControl.RequestForDataSent)
                {
                    RequestData();
                }
            }
        }
        else if (sender?.Protocol == CommunicationProtocol.LAN && connected != null && appControl != null)
        {
            AppStatus.WiFiConnected = UDP.Connected;

            if (sender.FCConnected)
            {
                wifiLevel = ConnectionStatusLevel.receiving;
            }
            else
            {
                wifiLevel = ConnectionStatusLevel.open;
            }

            // The WiFi icon and level come from UDP.Connected and the sender's FCConnected through
            // SetWiFiConnectionLevel.
            SetWiFiConnectionLevel(UDP.Connected, sender.FCConnected);
            ConnectionEvent.ConnectionStatusChanged?.Invoke();
        }
        else
        {
            // The level is chosen in this order: receiving if FCConnected, open if merely
            // connected, failed while connecting or reconnecting, and undefined after a requested
            // disconnect. A null connection counts as failed.
            AppStatus.BluetoothConnected = connected;
            if (sender?.Connection != null)
            {
                if (sender.Connection.FCConnected)
                {
                    wifiLevel = ConnectionStatusLevel.receiving;
                }
                else if (sender.Connection.Connected)
                {
                    wifiLevel = ConnectionStatusLevel.open;
                }
                else if (sender.Connection.Intention == ConnectionBase.ConnectIntention.Connect ||
                         sender.Connection.Intention == ConnectionBase.ConnectIntention.Reconnect)
                {
                    wifiLevel = ConnectionStatusLevel.failed;
                }
                else if (sender.Connection.Intention == ConnectionBase.ConnectIntention.Disconnect)
                {
                    wifiLevel = ConnectionStatusLevel.undefined;
                }
            }
            else
            {
                wifiLevel = ConnectionStatusLevel.failed;
            }

            // An inactive Bluetooth adapter overrides whatever level was chosen above and reports
            // failed.
            if (sender?.Protocol == CommunicationProtocol.Bluetooth && !appControl.Bluetooth.Active)
            {
                wifiLevel = ConnectionStatusLevel.failed;
            }

            AppStatus.SetBluetoothConnectionLevel(sender?.Connection?.Protocol ?? ConnectionProtocol.Bluetooth,
                                                  wifiLevel);
            ConnectionEvent.ConnectionStatusChanged?.Invoke();
        }
    }

    public string Translate(string sentence)
    {
        return LanguageManager.Translate(sentence);
    }

    /// <summary>
    /// Does nothing when the current test has no queue entry. Otherwise it stores the raw value
    /// locally, while the host receives 1 only for exactly 1 and 0 for anything else. For example,
    /// 2 is stored as "2" but sent as 0.
    /// </summary>
    public void UpdateCatalysator(int yesNo)
    {
        if (!QueueArray.TryGetValue(CurrentTest.GUID, out var qo))
        {
            return;
        }

        if (qo.Predefined.ContainsKey(1080))
        {
            qo.Predefined[1080] = yesNo.ToString();
        }
        else
        {
            qo.Predefined.Add(1080, yesNo.ToString());
        }

        CurrentTest.HASKATALYSATOR = qo.Predefined[1080];
        CommHost.ChangePredefined(CurrentTest.GUID, 101, 80, 5, yesNo == 1 ? 1 : 0);
    }
        
    public SmokeTestRequirements smokeReq = new();
    public event EventHandler UserLoggedInChanged;

    /// <summary>
    /// Starts from 1.5, or 2 in RBT mode with Danish as the language. The customer branches run
    /// only when the current test has a queue entry. If there is no entry, the default stays,
    /// unless the customer list at the end overrides it.
    /// </summary>
    public SmokeTestRequirements SetKLimit()
    {
        // smokeReq is a single shared instance. Fields set by one customer branch, such as the RPM
        // limits, are not reset by later calls.
        double k = (RBTMode && LanguageManager.LanguageIs(nameof(Language.Danish))) ? 2 : 1.5;
        if (QueueArray.ContainsKey(CurrentTest.GUID))
        {
            var qo = QueueArray[CurrentTest.GUID];
            if (Settings.CustomerIs(Customers.LITHUANIA))
            {
                // Predefined value 1077 is read as DateTime ticks. A missing key or a non-numeric
                // value throws here.
                var firstRegDate = new DateTime(Convert.ToInt64(QueueArray[CurrentTest.GUID].Predefined[1077]));
                if (firstRegDate.Ticks < new DateTime(2008, 7, 1).Ticks)
                {
                    if (CurrentTest.HasTurbo)
                    {
                        k = 3;
                    }
                    else
                    {
                        k = 2.5;
                    }
                }
                else
                {
                    // When parsing fails, double.TryParse sets k to 0, so a missing threshold
                    // falls back to 1.5. For example, "2.5" gives 2.5 and "" gives 1.5.
                    double.TryParse(QueueArray[CurrentTest.GUID].GetPredefinedValue(PreID.AbsorptionCoefficientThreshold).GetNumberFromStrFaster(), out k);
                    if (k <= 0)
                    {
                        k = 1.5;
                    }
                }

                // Each Extra entry is read at index 1. The RPM field is left unchanged when that
                // text is not an integer.
                if (QueueArray[CurrentTest.GUID].Extra.TryGetValue(762, out var result_maxrpm))
                {
                    var maxrpm = 0;
                    if (int.TryParse(result_maxrpm[1], out maxrpm))
                    {
                        smokeReq.PreTestMinRPM = maxrpm;
                    }
                }
                if (QueueArray[CurrentTest.GUID].Extra.TryGetValue(761, out var result_double))
                {
                    var minrpm = 0;
                    if (int.TryParse(result_double[1], out minrpm))
                    {
                        smokeReq.PreTestMaxRPM = minrpm;
                    }
                }
                smokeReq.PreTestOilTemp = 60;
            }
            else if (Settings.CustomerIs(Customers.DK))
            {
                // Registration before the cutoff takes the fixed turbo or non-turbo values.
                // Otherwise a missing or non-positive threshold gives k = 0.
                var firstRegDate = new DateTime(Convert.ToInt64(qo.GetPredefinedValue(PreID.Reg1Date)));

                if (firstRegDate.Ticks < new DateTime(2003, 7, 1).Ticks)
                {
                    k = CurrentTest.HasTurbo ? 3 : 2.5;
                }
                else
                {
                    double.TryParse(qo.GetPredefinedValue(PreID.AbsorptionCoefficientThreshold).GetNumberFromStrFaster(), out k);
                    if (k <= 0)
                    {
                        k = 0;//absorption coefficient is not mentioned
                    }
                }
            }
            else if (Settings.CustomerIs(Customers.GhanaInspection))
            {
                // In this branch a threshold that is missing or not positive falls back to 3 with
                // a turbo and 2.5 without one.
                double.TryParse(QueueArray[CurrentTest.GUID].GetPredefinedValue(PreID.AbsorptionCoefficientThreshold).GetNumberFromStrFaster(), out k);
                if (k <= 0)
                {
                    k = CurrentTest.HasTurbo ? 3 : 2.5;
                }
            }
            else
            {
                double.TryParse(QueueArray[CurrentTest.GUID].GetPredefinedValue(PreID.AbsorptionCoefficientThreshold).GetNumberFromStrFaster(), out k);
                if (k <= 0)
                {
                    k = 1.5;
                }
            }
        }
        // For these customers the turbo-based value replaces every k computed above, whether or
        // not a queue entry exists.
        if (Settings.CustomerIs(Customers.DubaiGalrebex,
                                    Customers.DubaiInspectionTordazo,
                                    Customers.FenbeliaTestingCenter,
                                    Customers.DubaiInspectionLanvoza,
                                    Customers.AbauDhabiInspectioniCALTEVEX,
                                    Customers.DubaiInspectionZENNOZA,
                                    Customers.QatarInspection))
        {
            k = CurrentTest.HasTurbo ? 3 : 2.5;
        }
        smokeReq.K_Limit = k;
        return smokeReq;
    }

    /// <summary>
    /// Stores the new test in X010 so that the Braketest property can return it, and returns the
    /// same object.
    /// </summary>
    public virtual BrakeTest PrepareX010Test(CommunicationBrakeTester comm)
    {
        return X010 = new X010Braketest(comm, CommHost, CoreDispatcher, null);
    }

    public virtual BrakeTest PrepareX200Test(CommunicationBrakeTester comm)
    {
        return X200 = new X200Braketest(comm, CommHost, CoreDispatcher, null);
    }

    /// <summary>
    /// The X210 page shows the X200 test and sends through the X010 test, so both are created on
    /// the same link.
    /// </summary>
    public virtual BrakeTest PrepareX210Test(CommunicationBrakeTester comm)
    {
        X010 = new X010Braketest(comm, CommHost, CoreDispatcher, null);
        return X200 = new X200Braketest(comm, CommHost, CoreDispatcher, null);
    }

    private bool userLoggedIn;
    private bool validLicense;

    public async Task<bool> ReConnect()
    {
        return await UDP.ReConnect();
    }

    /// <summary>
    /// Connects to the station PC (Settings.LaneIP) through the container's station link and host.
    /// </summary>
    public async Task ConnectToPC()
    {
        // UDP and the host are resolved from the container only when not already set. Assigning
        // CommHost subscribes it to the status handler. The tester list is refreshed after the
        // connect completes.
        UDP ??= ServiceLocator.Current.GetInstance<IConnectionUDP>();
        CommHost ??= ServiceLocator.Current.GetInstance<ICommunicationHost>();
        await CommHost.Connect();
        await UpdateAvailableTesters();
    }

    public void Close()
    {
        CommHost?.Disconnect(true);
    }

    public void SettingsOnBrakeTesterSettingsChanged()
    {
        _ = UpdateAvailableTesters();
    }

    /// <summary>
    /// The paired known testers, each device once, as the Bluetooth link finds them for the test
    /// types (the emission query offers them to its gas and smoke slots); then the test slots take
    /// theirs.
    /// </summary>
    public async Task UpdateAvailableTesters()
    {
        // Queries every TestType in enum order. With no Bluetooth service, each query yields
        // nothing and the final list is empty.
        var testers = new List<InspectionTester>();
        foreach (TestType testType in Enum.GetValues<TestType>())
        {
            var found = Bluetooth == null ? new List<InspectionTester>() : await Bluetooth.RetrieveAvailableDevices(testType);
            // A device whose BluetoothName was already kept for an earlier test type is skipped,
            // so the first test type that reports a name keeps it.
            testers.AddRange(found.Where(t => !testers.Any(known => known.BluetoothName == t.BluetoothName)).ToList());
        }
        AvailableTesters = testers;
        AvailableTests.SetVisibleTesters(true);
    }

    public void OnBluetoothConnectionStatusChanged(bool connected)
    {
        BluetoothStateChanged(connected);
    }

    public void OnConnectionLost(bool networkExist)
    {
        // With the network up, this gives the open level; without it, failed. It does so only
        // while WiFi is enabled.
        SetWiFiConnectionLevel(networkExist, false);
    }

    public void UploadBraketestData(BrakeSystemIdentifier brakeSystem, string data)
    {
        CommHost.UploadData(brakeSystem, data);
    }

    /// <summary>
    /// Logged in: asks the host for the queue with 255 and an empty string. Logged out: only
    /// prompts for logon, and only in queue mode. CommHost must be set when logged in.
    /// </summary>
    public void RefreshQueue()
    {
        if (UserLoggedIn)
        {
            CommHost.RequestQueue(255, string.Empty);
        }
        else
        {
            if (QueueMode)
            {
                messageBroker.MessageToUser(UserControlAvailability.Unchange, Translate("_PleaseLogon"));
            }
        }
    }

    /// <summary>
    /// Returns false when the far end is not connected or users are already loaded. Otherwise it
    /// advances the UDP sequence number before requesting, and returns true even if the host
    /// declined.
    /// </summary>
    public bool RequestInitialisationData()
    {
        if (!AppStatus.FCConnected || InitializationDataReceived)
        {
            return false;
        }

        UDP.IncrSequenceNumber();
        RequestData();
        return true;
    }

    /// <summary>
    /// Toggles demo mode and switches the database to match, then drops the loaded visual
    /// inspection. Entering demo disconnects the host and supplies a "Demo" operator if none is
    /// set. Leaving demo reconnects to the host.
    /// </summary>
    public virtual async void SwitchProgramMode()
    {
        DemoMode = !DemoMode;
        await dataService.SwitchDatabase(appControl.DemoMode);
        appControl.VisualInspection = null;
        TVisualInspection.Clear();

        if (DemoMode)
        {
            messageBroker.MessageToUser(UserControlAvailability.Disable, "DEMO MODE");
            CommHost.Disconnect(true);

            if (CurrentOperator == null || CurrentOperator.Guid == null)
            {
                CurrentOperator = new Operator("Demo");
            }

            AvailableTests.EnableDemoTests(true);
        }
        else
        {
            // don't reset the operator if the operator was already logged in before the DEMO mode started
            if (!UserLoggedIn)
            {
                CurrentOperator = null;
            }

            messageBroker.MessageToUser(UserControlAvailability.Enable);
            await CommHost.Connect();
        }
    }

    /// <summary>
    /// Stand-alone mode changes no database or connection. It only enables the demo tests and
    /// supplies an unnamed operator when none is set.
    /// </summary>
    public virtual async void SwitchStandAloneMode()
    {
        appControl.StandAloneMode = !appControl.StandAloneMode;

        if (appControl.StandAloneMode)
        {
            AvailableTests.EnableDemoTests(true);

            if (CurrentOperator == null || CurrentOperator.Guid == null)
            {
                CurrentOperator = new Operator("");
            }
        }
        else
        {
            // don't reset the operator if the operator was already logged in before the stand-alone mode started
            if (!UserLoggedIn)
            {
                CurrentOperator = null;
            }
        }
    }

    /// <summary>
    /// Unlike UpdateCatalysator, this method still sets CurrentTest and notifies the host when the
    /// test has no queue entry. In that case only the local dictionary is skipped.
    /// </summary>
    public void UpdateHeadLampType(int data)
    {
        if (QueueArray.TryGetValue(CurrentTest.GUID, out var qo))
        {
            if (qo.Predefined.ContainsKey(1053))
            {
                qo.Predefined[1053] = data.ToString();
            }
            else
            {
                qo.Predefined.Add(1053, data.ToString());
            }
        }

        CurrentTest.HeadLampType = data;
        CommHost.ChangePredefined(CurrentTest.GUID, 101, 53, 1, data);
    }

    public void UpdateFuelType(int fueltype)
    {
        if (QueueArray.TryGetValue(CurrentTest.GUID, out var qo))
        {
            if (qo.Predefined.ContainsKey(1068))
            {
                qo.Predefined[1068] = fueltype.ToString();
            }
            else
            {
                qo.Predefined.Add(1068, fueltype.ToString());
            }
        }

        CurrentTest.FUELTYPE = fueltype;
        CommHost.ChangePredefined(CurrentTest.GUID, 101, 68, 1, fueltype);
    }

    /// <summary>
    /// Returns early without a queue entry. The stored string is converted back for CurrentTest,
    /// and the host receives 1 only for exactly 1.
    /// </summary>
    public void UpdateTurbo(int yesNo)
    {
        if (!QueueArray.TryGetValue(CurrentTest.GUID, out var qo))
        {
            return;
        }

        if (qo.Predefined.ContainsKey(1079))
        {
            qo.Predefined[1079] = yesNo.ToString();
        }
        else
        {
            qo.Predefined.Add(1079, yesNo.ToString());
        }

        CurrentTest.HASTURBO = qo.Predefined[1079].StringConvert();
        CommHost.ChangePredefined(CurrentTest.GUID, 101, 79, 5, yesNo == 1 ? 1 : 0);
    }

    /// <summary>
    /// Follows the same store, mirror and send order as UpdateTurbo, using predefined key 1127.
    /// </summary>
    public void UpdateParticulateFilter(int yesNo)
    {
        if (!QueueArray.TryGetValue(CurrentTest.GUID, out var qo))
        {
            return;
        }

        if (qo.Predefined.ContainsKey(1127))
        {
            qo.Predefined[1127] = yesNo.ToString();
        }
        else
        {
            qo.Predefined.Add(1127, yesNo.ToString());
        }

        CurrentTest.HASParticulateFilter = qo.Predefined[1127].StringConvert();
        CommHost.ChangePredefined(CurrentTest.GUID, 101, 127, 5, yesNo == 1 ? 1 : 0);
    }

    /// <summary>
    /// Follows the same store, mirror and send order as UpdateTurbo, using predefined key 1128.
    /// </summary>
    public void UpdateFirstRegPre2003(int yesNo)
    {
        if (!QueueArray.TryGetValue(CurrentTest.GUID, out var qo))
        {
            return;
        }

        if (qo.Predefined.ContainsKey(1128))
        {
            qo.Predefined[1128] = yesNo.ToString();
        }
        else
        {
            qo.Predefined.Add(1128, yesNo.ToString());
        }

        CurrentTest.FirstRegPre2003 = qo.Predefined[1128].StringConvert();
        CommHost.ChangePredefined(CurrentTest.GUID, 101, 128, 5, yesNo == 1 ? 1 : 0);
    }

    public virtual void InitialisationCompleted()
    {
    }

    /// <summary>
    /// Loads the lists one after another. If one load fails, the lists assigned before it keep
    /// their new values and the rest keep their old ones. The guard flag is cleared in finally, so
    /// a later call can retry.
    /// </summary>
    public async Task UpdateDataLists()
    {
        if (isUpdateingLists)
        {
            return;
        }

        isUpdateingLists = true;
        try
        {
            UserList = await dataService.GetUserListAsync();
            VehicleClassList = await dataService.GetVehicleClassListAsync();
            ProductList = await dataService.GetProductListAsync(Settings.GUIDLocalStation);
            LaneList = await dataService.GetLaneListAsync();
            ZoneList = await dataService.GetTelroZaListAsync<Zone>();
            await dataService.SetPredefinedListsAsync(PredefinedVehicle6569, TableList);
        }
        catch (Exception ex)
        {
            // Wraps any load failure, keeping the original as the inner exception.
            throw new Exception("Error loading lists", ex);
        }
        finally
        {
            isUpdateingLists = false;
        }
    }

    /// <summary>
    /// Subclasses override this to supply the platform dispatcher. CoreDispatcher and the queue
    /// clearing both call it.
    /// </summary>
    public virtual ICoreDispatcher GetDispatcher()
    {
        return new MainThreadDispatcher();
    }

    #region protected functions

    /// <summary>
    /// Returns a fixed placeholder. AppVersion calls this method on every read.
    /// </summary>
    protected virtual string ReadAppVersion()
    {
        return "1.2.3.4";
    }
    protected virtual TVisualInspection CreateVisualInspection()
    {
        return null;
    }

    /// <summary>
    /// Builds the inspection for the given control and loads it before returning. VisualInspection
    /// is set before Load runs.
    /// </summary>
    protected async Task CreateVisualInspection(ITAppControl control)
    {
        VisualInspection = TVisualInspection.New(control);

        await VisualInspection.Load();
    }

    protected virtual void DoOnBasicSetupReceived()
    {
        OnBasicSetupReceived?.Invoke();
    }

    protected virtual void DoOnException()
    {
        OnException?.Invoke();
    }

    protected virtual void DoOnQueueDataReceived()
    {
        OnQueueDataReceived?.Invoke();
    }

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Without a dispatcher, only the lists are reloaded and the queue is not refreshed. With one,
    /// the reload and then the queue refresh run in that order on the dispatcher.
    /// </summary>
    protected virtual async void ReceiveData()
    {
        if (CoreDispatcher == null)
        {
            await UpdateDataLists();
            return;
        }

        CoreDispatcher.BeginInvoke(async () =>
                                   {
                                       await UpdateDataLists();
                                       RefreshQueue();
                                   });
    }
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    /// <summary>
    /// Sends the request only when the far end is connected and no request has been accepted yet.
    /// </summary>
    public void EnsureDataRequested()
    {
        if (AppStatus.FCConnected && !RequestForDataSent)
        {
            RequestData();
        }
    }

    protected bool RequestData()
    {
        // Cleared first, so a request the host does not accept leaves the flag false and the next
        // connection event tries again.
        RequestForDataSent = false;

        // In demo mode nothing is sent and false is returned. Every other path returns true
        // whether or not the host accepted.
        if (appControl.DemoMode)
        {
            return false;
        }

        if (CommHost.FCConnected)
        {
            if (CommHost.RequestData())
            {
                RequestForDataSent = true;
            }
        }

        return true;
    }

    /// <summary>
    /// Takes the text after the first '-' as a short equipment number. For "ABC-12" that is 12. The
    /// method then finds the equipment type whose BluetoothID occurs in the name, and the equipment
    /// of that type with number 12.
    /// </summary>
    public async Task<string> GetEquipmentGUID(string btname)
    {
        // A name without '-' gives an empty number, and "A-B-3" gives "B". Neither parses, so both
        // go straight to the fallback.
        var nos = btname.Split(new[] { '-' });
        var s = nos.Count() > 1 ? nos[1] : "";
        short s_short = 0;
        if (short.TryParse(s, out s_short))
        {
            try
            {
                var el = await dataService.GetEquipmentAsync();
                var ets = await dataService.GetEquipmentTypesAsync();
                var bet = ets.FirstOrDefault(n => btname.Contains(n.BluetoothID));
                if (bet != null)
                {
                    var equipment = el.FirstOrDefault(n => n.GUIDType == bet.GUID && n.EquipmentNo == s_short);
                    if (equipment != null)
                    {
                        return equipment.GUID;
                    }
                }
            }
            catch
            {
            }
        }

        // Reached when the number does not parse, nothing matches or a lookup throws. It returns
        // the Bluetooth name padded with spaces to the length of MyVar.EmptyGuid.
        return btname.PadRight(MyVar.EmptyGuid.Length);
    }


    /// <summary>
    /// Returns like in PASCAL: if RegNo='' THEN QO.Line1 ELSE RegNo
    /// </summary>
    public string VehicleSubTitle
    {
        get
        {
            // Uses RegNo, falls back to Line1 when RegNo is null or empty, and returns empty when
            // both are. For example, RegNo "" and Line1 "X" give "X".
            if (Queue?.CurrentQueueObject == null)
            {
                return string.Empty;
            }

            var result = Queue.CurrentQueueObject.RegNo;
            result = string.IsNullOrEmpty(result) ? Queue.CurrentQueueObject.Line1 : result;
            result = string.IsNullOrEmpty(result) ? string.Empty : result;
            return result;
        }
    }

    /// <summary>
    /// Disabled WiFi always shows closed. Otherwise: neither link gives failed, WiFi only gives
    /// open, and both give receiving. FCConnected without WiFi matches no case, so the previous
    /// level and icon stay.
    /// </summary>
    public void SetWiFiConnectionLevel(bool wiFiConnected, bool fcConnected)
    {
        if (!AppStatus.WiFiEnabled)
        {
            AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.closed;
            AppStatus.WiFiIcon = "WifiClosed.png";
            return;
        }

        if (!wiFiConnected && !fcConnected)
        {
            AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.failed;
            AppStatus.WiFiIcon = "WiFiFailed.png";
        }
        else if (wiFiConnected && !fcConnected)
        {
            AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.open;
            AppStatus.WiFiIcon = "WiFiOpen.png";
        }
        else if (AppStatus.WiFiEnabled && wiFiConnected && fcConnected)
        {
            AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.receiving;
            AppStatus.WiFiIcon = "WiFiReceiving.png";
        }
    }

    #region EventSubscribers

    /// <summary>
    /// A connected brake tester shows the open level regardless of the current WiFi state.
    /// </summary>
    private void BrakeTestConnectedEvent()
    {
        AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.open;
        ConnectionEvent.ConnectionStatusChanged?.Invoke();
    }

    /// <summary>
    /// Acts only once the tester is granted. It then shows receiving if the tester is also
    /// connected, and open if not.
    /// </summary>
    private void BrakeTesterGrantedEvent()
    {
        if (appControl.CommHost.BrakeTesterGranted)
        {
            if (appControl.CommHost.BrakeTestConnected)
            {
                AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.receiving;
            }
            else
            {
                AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.open;
            }

            ConnectionEvent.ConnectionStatusChanged?.Invoke();
        }
    }

    private void WiFiStateChanged(bool enabled)
    {
        AppStatus.WiFiEnabled = enabled;
        SetWiFiConnectionLevel(AppStatus.WiFiConnected, AppStatus.FCConnected);
        ConnectionEvent.ConnectionStatusChanged?.Invoke();
    }

    private readonly ILanManager lanManager;
    /// <summary>
    /// Static, so only one listening loop runs across all instances. The loop sets it to false
    /// itself after a successful connect.
    /// </summary>
    private static bool runListenerForHostAsync = false;

    /// <summary>
    /// Losing the router lock, with locking enabled, starts the host listener and the icon
    /// blinking. Getting the lock back stops the blinking.
    /// </summary>
    private void WiFiStateLockedToRouterChanged(bool enabled)
    {
        AppStatus.WiFiEnabled = enabled;
        SetWiFiConnectionLevel(AppStatus.WiFiConnected, AppStatus.FCConnected);

        if (!enabled)
        {
            if (Settings.LockToRouterEnabled)
            {
                lock (lockObject)
                {
                    _ = StartListeningForBMHostAsync();
                }
            }
        }
        else
        {
            ConnectionEvent.BlinkWiFiIconChanged?.Invoke(false);
        }

        ConnectionEvent.ConnectionStatusChanged?.Invoke();
    }

    private static object lockObject = new object();

    /// <summary>
    /// Returns at once if a loop is already running. Otherwise it polls the configured network
    /// until it is reachable and ConnectToHost succeeds.
    /// </summary>
    private async Task StartListeningForBMHostAsync()
    {
        if (runListenerForHostAsync)
        {
            return;
        }

        runListenerForHostAsync = true;

        ConnectionEvent.BlinkWiFiIconChanged?.Invoke(true);

        while (runListenerForHostAsync)
        {
            if (await lanManager.IsReachableAsync(Settings.WiFiNetworkName))
            {
                if (lanManager.ConnectToHost(Settings.WiFiNetworkName, Settings.WiFiNetworkPassword))
                {
                    runListenerForHostAsync = false;
                }
            }
        }
    }

    /// <summary>
    /// The Bluetooth level follows the adapter state directly. Enabling the adapter refreshes the
    /// tester list on the dispatcher.
    /// </summary>
    private void BluetoothStateChanged(bool enabled)
    {
        AppStatus.BluetoothConnected = enabled;
        AppStatus.SetBluetoothConnectionLevel(ConnectionProtocol.Bluetooth,
                                              enabled
                                                  ? ConnectionStatusLevel.receiving
                                                  : ConnectionStatusLevel.failed);

        if (enabled)
        {
            CoreDispatcher.BeginInvoke(
                                       () =>
                                       {
                                           _ = UpdateAvailableTesters();
                                       });
        }

        ConnectionEvent.ConnectionStatusChanged?.Invoke();
    }

    /// <summary>
    /// Ignores senders that are not IConnectionStatus. It copies the WiFi and FCConnected flags
    /// into AppStatus and passes FCConnected on to the host, if one is set, before recomputing the
    /// level.
    /// </summary>
    private void OnConnectionStatusChanged(object sender, EventArgs e)
    {
        var conn = sender as IConnectionStatus;
        if (conn == null)
        {
            return;
        }

        AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.closed;
        AppStatus.WiFiConnected = conn.WiFiConnected;
        AppStatus.FCConnected = conn.FCConnected;
        SetWiFiConnectionLevel(conn.WiFiConnected, conn.FCConnected);
        if (CommHost != null)
        {
            CommHost.FCConnected = conn.FCConnected;
        }

        ConnectionEvent.ConnectionStatusChanged?.Invoke();
    }

    #endregion
}
