/*
 * Runs one brake test session over a brake-tester connection. Start subscribes the receive methods
 * to the connection's events, and Stop removes them. Received config data is loaded into
 * TesterConfig, and the first time a test is active it also triggers sending the test map.
 * UploadData packs test identity, timing and result datasets into one byte message for the
 * communication host. Many receive methods here are empty virtual hooks that do nothing unless a
 * subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class BrakeTest : TestBase
    {
        /// <summary>
        /// Hides the base property with a typed view. The getter casts whatever the base holds, so
        /// it throws InvalidCastException if the base was given a different communication type.
        /// </summary>
        public new CommunicationBrakeTester Communication
        {
            get => (CommunicationBrakeTester) base.Communication;
            set => base.Communication = value;
        }
        public OnUploadDataEventHandler OnUploadData;
        public BraketestConfig TesterConfig;
        public BrakeSystemIdentifier BrakeSystemID { get; protected set; }
        /// <summary>
        /// Static, so every BrakeTest instance shares these two config objects.
        /// </summary>
        protected static BraketestConfig X010Config = new TX010Config();
        protected static BraketestConfig X200Config = new TX200Config();
        private ICoreDispatcher coreDispatcher;
        /// <summary>
        /// Start resets this to 0. RetryConfigRequest allows attempts 0 through 3 only.
        /// </summary>
        protected int configRequestAttempts;
        public ICoreDispatcher CoreDispatcher => coreDispatcher;
        public IGuideCommandHandler GuideCommandHandler;
        private bool testmapsent;
        public OnKeydataReceivedForNewTestEventHandler
            OnKeydataReceivedForNewTest;
        public OnConfigDataReceivedEventHandler OnConfigDataReceived;
        public bool GuideEval { get; set; }
        public BraketesterUnits Units = new BraketesterUnits();
        public BrakeTest(CommunicationBrakeTester communication,
            ICommunicationHost communicationHost,
            ICoreDispatcher coreDispatcher) : base(communication, communicationHost)
        {
            this.coreDispatcher = coreDispatcher;
            TypeID = TestType.Brake;
            Communication = communication;
            Initialize();
        }

        /// <summary>
        /// Only X200 testers report a version, read from the shared static X200 config. Every other
        /// system gives 0.
        /// </summary>
        public int EPromVersion => BrakeSystemID == BrakeSystemIdentifier.X200 ? ((TX200Config) X200Config).EPromVer : 0;

        public bool RetryConfigRequest()
        {
            // A retry is allowed only while the config is not yet loaded and fewer than 4 attempts
            // have been counted. AutoDownloadConfig is always true, so it never blocks a retry
            // here.
            return !TesterConfig.Loaded && 
                   configRequestAttempts < 4 &&
                   AutoDownloadConfig;
        }

        protected bool AutoDownloadConfig => true;

        protected virtual void Initialize()
        {
            // Clears the flag so the next received config sends the test map.
            testmapsent = false;
        }

        // object base post data
        public BraketestRealtime RealTimeData => getRealtimeData();
        protected virtual BraketestRealtime getRealtimeData()
        {
            return null;
        }

        public virtual void ReceiveGuideTextData(byte[] data)
        {
        }

        public virtual void ReceiveRealtimeData(byte[] data, bool useLittleEndian)
        {
        }

        public virtual void ReceiveKeyData(byte[] data, int startindex,
            DataAccretion status)
        {
        }

        // object base receive
        public virtual BraketestConfig ReceiveConfigData(byte[] data)
        {
            // The config is parsed according to the protocol of the current connection, then its
            // units are copied into Units before anyone is notified.
            TesterConfig.Load(data, Communication.Connection.Protocol);
            TesterConfig.UpdateUnits(Units);
            // The test map goes out only once per instance. SendTestMap sets the flag unless no
            // test is active, so config arriving while the test GUID is empty will try again
            // later.
            if (!testmapsent)
            {
                SendTestMap();
            }

            OnConfigDataReceived?.Invoke(TesterConfig);

            return TesterConfig;
        }

        public virtual void ReceiveGuideData(byte[] data)
        {
        }

        public async void UploadData(BrakeSystemIdentifier brakeSystem, List<string> data)
        {
            var i = 0;

            // The message is built as one string in fixed order: test GUID, user GUID, tester name
            // padded to GUID length, then start, end and duration as Delphi times.
            var str = CoreControl.appControl.CurrentTest.GUID; // PX Test ind. guid
            str += MyVar.UserGuid;
            str += MyVar.CurrentBTname.PadRight(MyVar.EmptyGuid.Length);
            str += StringLib.ConvertToDelphiTime(StartTime); // Starttime
            str += StringLib.ConvertToDelphiTime(DateTime.Now); // Endtime
            str += StringLib.ConvertToDelphiTime(DateTime.Now.Subtract(StartTime));
            // Duration
            str += ((char) data.Count()).ToString(); // No of submitdatasets
            // After the single count character, the datasets are appended in list order. For
            // example, 3 datasets add the character with code 3 and then the three strings.
            for (i = 0; i < data.Count(); i++)
            {
                // actual numbers i.e. iterations
                str += data[i];
            }

            // Convert string to bytes
            var byteData = new byte[str.Length];
            i = 0;
            foreach (var c in str)
            {
                // Each character is narrowed to its low byte, so the string maps one-to-one onto
                // bytes.
                var b = (byte) c;
                byteData[i] = b;
                i++;
            }

            // Send upload data to complete communication module
            if (CommunicationHost != null)
            {
                CommunicationHost.UploadData(BrakeSystemID, byteData);
            }
        }

        private void SendTestMap()
        {
            // With no active test there is nothing to map. Returning early keeps testmapsent false
            // so a later call can retry.
            if (CoreControl.appControl.CurrentTest.GUID == MyVar.EmptyGuid) return;

            if (CoreControl.appControl.Queue.CurrentQueueObject != null)
            {
                var numberOfAxles = CoreControl.appControl
                    .Queue.CurrentQueueObject.NumberOfAxles;

                Communication.SendTestMap(numberOfAxles);
            }

            // The flag is set even when no queue object exists and nothing was sent.
            testmapsent = true;
           
        }

        // object base commands
        public override async Task<bool> Start()
        {
            // Stop runs first and unsubscribes every handler, so repeated Start calls leave each
            // handler registered exactly once.
            await Stop();
            
            Communication.OnRealTimeData += ReceiveRealtimeData;
            Communication.OnKeyData += ReceiveKeyData;
            Communication.OnGuideData += ReceiveGuideData;
            Communication.OnGuideTextData += ReceiveGuideTextData;
            Communication.OnConfigData += ReceiveConfigData;
            Communication.OnUploadData += UploadData;

            configRequestAttempts = 0;
            // GuideCommandHandler must be assigned before Start, because Start dereferences it.
            GuideCommandHandler.Reset();

            return await base.Start();
        }

        public override async Task Stop()
        {
            // Unregister event handlers
            Communication.OnRealTimeData -= ReceiveRealtimeData;
            Communication.OnKeyData -= ReceiveKeyData;
            Communication.OnGuideData -= ReceiveGuideData;
            Communication.OnGuideTextData -= ReceiveGuideTextData;
            Communication.OnConfigData -= ReceiveConfigData;
            Communication.OnUploadData -= UploadData;

            await base.Stop();
        }

        public void ApplyQuickCommands()
        {
            GuideCommandHandler.ApplyQuickCommands();
        }

        public void AddRemoveQuickCommand(object command)
        {
            GuideCommandHandler.AddRemoveQuickCommand(command);
        }

        public List<int> GuideCommandsAsInt => GuideCommandHandler.GetGuideCommandsAsIntList();

        protected void DoOnKeydataReceivedForNewTest()
        {
            OnKeydataReceivedForNewTest?.Invoke();
        }

        public virtual void ReloadConfig()
        {
        }
    }
}
