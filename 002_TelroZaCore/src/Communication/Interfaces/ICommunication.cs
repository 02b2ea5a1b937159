using TelroZa.Core.AppControl;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroZa.Core.Communication.Interfaces
{
    /// <summary>
    /// target defaults to 0 when the caller gives no target value.
    /// </summary>
    public delegate void ProgressedHandler(string tableName, int progress, int target = 0);

    /// <summary>
    /// Minimal contract: the underlying connection and the test-end signal. ICommunicationHost
    /// builds on it.
    /// </summary>
    public interface ICommunication
    {
        /// <summary>
        /// Read-only, so consumers cannot swap the connection through this interface.
        /// </summary>
        IConnectionBase Connection { get; }

        event OnSignalEventHandler OnTestEnd;
    }

    /// <summary>
    /// Interface used by consumers of the communication (ViewModels)
    /// </summary>
    public interface ICommunicationHost : ICommunication
    {
        /// <summary>
        /// stayoffline defaults to false. Pass true to disconnect and stay offline.
        /// </summary>
        void Disconnect(bool stayoffline = false);

        void CheckConnection();

        Task<bool> Connect();

        /// <summary>
        /// Reconnect is separate from Connect, so calls can tell a first connect from a retry.
        /// </summary>
        Task<bool> Reconnect();

        /// <summary>
        /// Pushes a known connection state in, as opposed to CheckConnection, which asks for it.
        /// </summary>
        void ConnectionStatusChanged(bool connected);

        /// <summary>
        /// Creates a new Vehicle Ref File or Table (if Vehicle not yet existed)
        /// </summary>
        /// <param name="CurrentClass"></param>
        /// <param name="CurrentTable"></param>
        /// <param name="FieldID"></param>
        /// <param name="data"></param>
        /// <param name="GUID"></param>
        void CreateNewVehicle(byte CurrentClass, byte CurrentTable, int FieldID, string data, string GUID);

        /// <summary>
        /// Overload that creates the vehicle from explicit identifiers instead of one table field.
        /// CreateOption, TestTypeID and TestSubTypeID are single bytes.
        /// </summary>
        void CreateNewVehicle(byte CurrentClass, string RegNo, string VinNo, string VehicleMake, string VehicleModel, string ProductGUID, string DTPNo, byte CreateOption, byte TestTypeID, byte TestSubTypeID);

        /// <summary>
        /// Gives up the brake tester, the counterpart of BrakeTesterRequested and
        /// BrakeTesterGranted.
        /// </summary>
        void DropBrakeTester();

        /// <summary>
        /// When test status is received.
        /// </summary>
        /// <param name="data"></param>
        void ReceiveTestStatus(byte[] data);

        /// <summary>
        /// Refreshes the queue.
        /// </summary>
        void RefreshQueue();

        /// <summary>
        /// Gets data from FC. Returns true in case of difference between local data and FC data.
        /// </summary>
        /// <returns></returns>
        bool RequestData();

        void RequestDBVersion();

        void RequestEquipment();

        void RequestEquipmentTypes();

        void RequestInspectionWarning();

        void RequestLanes();

        /// <summary>
        /// type is a single byte. GUID selects the entry the queue request is about.
        /// </summary>
        void RequestQueue(byte type, string GUID);

        /// <summary>
        /// Requests FC values of Setup pages.
        /// </summary>
        void RequestSetup();

        void RequestTargets();

        /// <summary>
        /// Apparently used by Automated tests.
        /// </summary>
        void RequestTestStatus(string GuidTest);

        /// <summary>
        /// Request list of Users from FC
        /// </summary>
        void RequestUserList();

        /// <summary>
        /// lastIdx, currentTable and fieldID describe where a paged vehicle lookup continues.
        /// </summary>
        void RequestVehicle(int lastIdx, byte currentTable, int fieldID, string data);

        void RequestVehicleClasses();

        void RequestVisualDatabase();

        void RequestZone();

        /// <summary>
        /// Sends tyre data as raw bytes, the counterpart of ReceiveTyreData.
        /// </summary>
        void SendVehicleTyreData(byte[] data);

        /// <summary>
        /// Signals FC the current Bluetooth state.
        /// </summary>
        /// <param name="update">True if Bluetooth is on. False if off.</param>
        /// <returns></returns>
        void UpdateConnectionStatus(bool update);

        /// <summary>
        /// Two overloads upload the same data as text or as raw bytes. Choose the one that matches
        /// the wire format.
        /// </summary>
        void UploadData(BrakeSystemIdentifier brakeSystem, string data);

        void UploadData(BrakeSystemIdentifier brakeSystem, byte[] data);

        /// <summary>
        /// Reports a status change for a test type.
        /// </summary>
        void SetStatus(TestID testtype, TestStatusChange teststatus);

        /// <summary>
        /// The field value is passed as an int in data1. Compare ChangeExtra, which passes raw
        /// bytes.
        /// </summary>
        void ChangePredefined(string GuidTest, byte TableType, byte PredefinedID, byte fieldtype, int data1);

        /// <summary>
        /// Settable here while IConnectionStatus exposes it read-only, so state can change only
        /// through this side.
        /// </summary>
        bool FCConnected { get; set; }

        /// <summary>
        /// Read-only: granting is decided outside the consumer. Request the tester first.
        /// </summary>
        bool BrakeTesterGranted { get; }

        /// <summary>
        /// Settable, unlike BrakeTesterGranted and BrakeTesterRequested.
        /// </summary>
        bool BrakeTestConnected { get; set; }

        bool BrakeTesterRequested { get; }

        /// <summary>
        /// Apparently used by automated tests.
        /// </summary>
        event OnSignalEventHandler OnVehicleNotInQueue;

        /// <summary>
        /// Unused throughout all versions.
        /// </summary>
        event OnSignalEventHandler OnBraketestEnd;

        /// <summary>
        /// Used by test automation to know when user lists are received from fc
        /// </summary>
        event OnSignalEventHandlerNonAsync OnUserListReceived;

        /// <summary>
        /// Called when communication needs an update on availability status
        /// </summary>
        event OnCommunicationStatusChangedEventHandler OnCommunicationStatusChangedEvent;

        /// <summary>
        /// Raised when queue data arrives.
        /// </summary>
        event OnQueueDataReceivedEvent OnQueueDataReceived;

        /// <summary>
        /// Raised when the database download changes state.
        /// </summary>
        event OnDatabaseDownloadStateChangedEvent OnDatabaseDownloadStateChanged;

        /// <summary>
        /// Raised when result warning text is received.
        /// </summary>
        event OnTextDataReceivedEvent OnResultWarningReceived;

        /// <summary>
        /// Raised once headlight data has been saved.
        /// </summary>
        event OnHeadlightDataSavedEventHandler OnHeadlightDataSaved;

        /// <summary>
        /// A plain Action with no payload. Handlers must read the status elsewhere.
        /// </summary>
        event Action OnTestStatusReceived;

        /// <summary>
        /// Event that notifies of subproducts. i.e. Suspension & Brakes
        /// </summary>
        event OnSubProductsReceivedEventHandler OnSubProductsReceivedEvent;

        /// <summary>
        /// Event that notifies of subproducts that were accepted by FC.
        /// </summary>
        event OnSubProductsAcceptedEventHandler OnSubProductsAcceptedEvent;

        /// <summary>
        /// Raised when the status of a vehicle creation comes back.
        /// </summary>
        event OnCreateNewVehicleStatusReceivedEventHandler OnCreateNewVehicleStatusReceivedEvent;

        /// <summary>
        /// Ends the brake test.
        /// </summary>
        void EndBraketest();

        /// <summary>
        /// Returns whether the speed log was sent. startTime anchors the speed samples.
        /// </summary>
        Task<bool> SendSpeedLog(IList<InspectionTest.SpeedData> speeddata, DateTime startTime);

        /// <summary>
        /// Tells the other side which vehicle is selected, by GUID.
        /// </summary>
        void SendVehicleSelected(string guid);

        /// <summary>
        /// Sends one image.
        /// </summary>
        void SendImage(ImageData image);

        /// <summary>
        /// Takes in received tyre data as raw bytes.
        /// </summary>
        void ReceiveTyreData(byte[] data);

        /// <summary>
        /// Takes in received tachograph data as raw bytes.
        /// </summary>
        void ReceiveTachograph(byte[] data);

        /// <summary>
        /// Unlike ChangePredefined, the value goes as raw bytes so any field type fits.
        /// </summary>
        void ChangeExtra(string GuidTest, int ItemID, byte FieldType, byte[] data1);

        /// <summary>
        /// When using subproducts i.e. brake, suspension.
        /// </summary>
        /// <param name="guidTest"></param>
        /// <param name="guidOperator"></param>
        void RequestSubProductStatus(string guidTest, string guidOperator);

        /// <summary>
        /// When user has selected one or more subProducts. i.e. Brakes, Suspension
        /// </summary>
        /// <param name="guidTest"></param>
        /// <param name="guidOperator"></param>
        /// <param name="lstSubProducts"></param>
        void SendSelectedSubProduct(string guidTest, string guidOperator, IList<Models.SubProductItem> lstSubProducts);

        /// <summary>
        /// Enters the brake test for the given test and operator, the pair to ExitBraketest.
        /// </summary>
        void EnterBraketest(string testGUID, string operatorGUID);

        /// <summary>
        /// Leaves the brake test.
        /// </summary>
        void ExitBraketest();
    }
}
