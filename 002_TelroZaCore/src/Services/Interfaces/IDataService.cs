using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TelroZa.Core.Services.Interfaces
{
    /// <summary>
    /// Declared here but used by ISoftwareKeyboardService.
    /// </summary>
    public delegate void SoftwareKeyboardEventHandler(object sender, SoftwareKeyboardEventArgs args);

    /// <summary>
    /// Interface for databaseservice. Used to define methods that exist on all supported platforms (Xamarin, Maui...).
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// Deletes all data from the database.
        /// </summary>
        void DeleteDatabaseAll();

        /// <summary>
        /// Adds a photo to the database.
        /// </summary>
        Task AddPhotoAsync(Photo photo);

        /// <summary>
        /// Deletes the photo from the database.
        /// </summary>
        Task DeletePhotoAsync(Photo photo);

        /// <summary>
        /// Gets all logged faults.
        /// </summary>
        Task<IEnumerable<Photo>> GetFaultPhotosAsync();

        /// <summary>
        /// Adds a gas to the database.
        /// </summary>
        Task AddGasAsync(Gas gas);

        /// <summary>
        /// Adds light record to the database.
        /// </summary>
        Task AddLightRecordAsync(LightRecord light);

        /// <summary>
        /// Adds a noise to the database.
        /// </summary>
        Task AddNoiseAsync(Noise noise);

        /// <summary>
        /// Adds a smoke to the database.
        /// </summary>
        Task AddSmokeAsync(SmokeItem smokeItem);

        /// <summary>
        /// Adds a demo packet to the database.
        /// </summary>
        Task AddDemoPacket(DemoCommPacket packet);

        /// <summary>
        /// Deletes demo packets from the database.
        /// </summary>
        Task DeleteDemoPackets(string equipmentName, int packetTypeId);

        /// <summary>
        /// Reads demo packets from database.
        /// </summary>
        Task<IEnumerable<DemoCommPacket>> GetDemoPacketListAsync(string equipmentName, int packetTypeId);

        /// <summary>
        /// Adds a visual inspection fault to the database.
        /// </summary>
        Task AddVisualInspectionFaultAsync(VisualInspectionFault item);

        /// <summary>
        /// Adds a list of visual inspection faults to the database.
        /// </summary>
        Task AddVisualInspectionFaultsAsync(IEnumerable<VisualInspectionFault> items);

        /// <summary>
        /// Adds a list of visual inspection faults to a separate database table that matches
        /// the Model.VisualInspectionFault db table schema at the station.  This eliminates the need to convert data when
        /// it is sent and received.
        /// </summary>
        Task AddVisualInspectionFaultsAsyncRaw(IEnumerable<VisualInspectionFault> items);

        /// <summary>
        /// Adds a visual inspection field to the database.
        /// </summary>
        Task AddVisualInspectionFieldAsync(VisualInspectionField item);

        /// <summary>
        /// Adds a list of visual inspection fields to the database.
        /// </summary>
        Task AddVisualInspectionFieldsAsync(IEnumerable<VisualInspectionField> fieldList);

        /// <summary>
        /// Deletes the fault from the database.
        /// </summary>
        Task DeleteFaultAsync(VisualInspectionFault fault);

        /// <summary>
        /// Deletes the visual inspection fault from the database.
        /// </summary>
        Task DeleteVisualInspectionFaultsAsync(string guid);

        /// <summary>
        /// Deletes all gas entries except those with the listed ids.
        /// </summary>
        Task DeleteGasExceptIdsAsync(List<string> IDsExceptions);

        /// <summary>
        /// Deletes all visual inspection faults except those with the listed ids.
        /// </summary>
        Task DeleteVIFaultsExceptIdsAsync(List<string> IDsExceptions);

        /// <summary>
        /// Deletes all visual inspection fields except those with the listed ids.
        /// </summary>
        Task DeleteVIFieldsExceptIdsAsync(List<string> IDsExceptions);

        /// <summary>
        /// Executes a command that inserts an item into the VISUAL_INSPECTION_FAULT_RAW table.  The commandText
        /// string will include '?' wildcards for each data column to be to inserted.  The objectsToBind parameter is
        /// an array of 64 bit variables.
        /// </summary>
        Task ExecuteInsertInTelroza(string commandText, object[] objectsToBind);

        /// <summary>
        /// Executes a command that inserts an item into the VISUAL_INSPECTION_FIELD_RAW table.  The commandText
        /// string will include '?' wildcards for each data column to be to inserted.  The objectsToBind parameter is
        /// an array of 64 bit variables.
        /// </summary>
        Task ExecuteInsertInVisual(string commandText, object[] objectsToBind);

        /// <summary>
        /// Gets the BM guid.
        /// </summary>
        Task<string> GetBMGuidAsync();

        /// <summary>
        /// Gets the list of class groups.
        /// </summary>
        Task<IEnumerable<CLASSGROUP>> GetClassGroupsAsync();

        /// <summary>
        /// Gets the list of EquipmentTypes.
        /// </summary>
        Task<IEnumerable<EquipmentType>> GetEquipmentTypesAsync();

        /// <summary>
        /// Gets the list of Equipment.
        /// </summary>
        Task<IEnumerable<Equipment>> GetEquipmentAsync();

        /// <summary>
        /// Gets the list of Faults.
        /// </summary>
        Task<IEnumerable<FAULTS>> GetFaultsAsync();

        /// <summary>
        /// Gets the field type.
        /// </summary>
        Task<int> GetFieldTypeAsync(int fieldType);

        /// <summary>
        /// Gets a list of FieldTypeItems.
        /// </summary>
        Task<IEnumerable<FieldTypeItems>> GetFieldTypeItemsAsync();

        /// <summary>
        /// Gets a list of FieldTypeItems
        /// </summary>
        Task<IEnumerable<FieldTypeItems>> GetFieldTypeItemsAsync(int fieldType);

        /// <summary>
        /// Gets a list of FieldTypeItems
        /// </summary>
        Task<IEnumerable<FieldTypeItems>> GetFieldTypeItemsAsync(int fieldType, int faultItemId);

        /// <summary>
        /// Gets the list with specified predicates.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate">Database columns to filter on.</param>
        /// <param name="orderbydecending">Column to order by decending.</param>
        /// <param name="takeCount">Number of entries to take.</param>
        Task<IEnumerable<T>> GetTelroZaListAsync<T>(
            Expression<Func<T, bool>> predicate = null, 
            Expression<Func<T, int>> orderbydecending = null, 
            int takeCount = 0) where T : new();

        /// <summary>
        /// Gets a list of Gas.
        /// </summary>
        Task<IEnumerable<Gas>> GetGasAsync();

        /// <summary>
        /// Gets the list of Gas with specifed parameters.
        /// </summary>
        Task<IEnumerable<Gas>> GetGasAsync(string testGUID, int testID);

        /// <summary>
        /// Gets a list of LightRecords.
        /// </summary>
        Task<IEnumerable<LightRecord>> GetHeadlightsAsync(string testGUID);

        /// <summary>
        /// Gets a list of LocationItems.
        /// </summary>
        Task<IEnumerable<LocationItem>> GetLocationItemsAsync();

        /// <summary>
        /// Gets a list of Locations.
        /// </summary>
        Task<IEnumerable<Location>> GetLocationsAsync();

        /// <summary>
        /// Gets the list of Locations with supplied predicates.
        /// </summary>
        Task<IEnumerable<Location>> GetLocationsWhereTextAsync(List<int> IDList);

        /// <summary>
        /// Gets the Noise list;
        /// </summary>
        Task<IEnumerable<Noise>> GetNoiseAsync();

        /// <summary>
        /// Gets a list of Noises.
        /// </summary>
        Task<IEnumerable<Noise>> GetNoiseAsync(string testGUID);

        /// <summary>
        /// Gets the list of Predefined Customer fields.
        /// </summary>
        Task<IEnumerable<PredefinedCustomerFields>> GetPredefinedCustomerFieldsAsync();

        /// <summary>
        /// Gets the list of Predefined Test fields.
        /// </summary>
        Task<IEnumerable<PredefinedTestFields>> GetPredefinedTestFieldsAsync();

        /// <summary>
        /// Gets the list of Predefined Vehicle Fields.
        /// </summary>
        Task<IEnumerable<PredefinedVehicleFields>> GetPredefinedVehicleFieldsAsync();

        /// <summary>
        /// Gets the list of ProductsDef.
        /// </summary>
        Task<IEnumerable<ProductsDef>> GetProductListAsync(string GuidLocalStation);

        /// <summary>
        /// Gets the list of Reasons.
        /// </summary>
        Task<IEnumerable<REASON>> GetReasonsAsync();

        /// <summary>
        /// Gets the list of Smoke.
        /// </summary>
        Task<IEnumerable<SmokeItem>> GetSmokeAsync(string testGUID);

        /// <summary>
        /// Gets the list of TempFaults.
        /// </summary>
        Task<IEnumerable<VisualInspectionFault>> GetTempFaultsAsync(string templateguid, string testuid);

        /// <summary>
        /// Gets the list of TempFaults.
        /// </summary>
        Task<IEnumerable<VisualInspectionFault>> GetTempFaultsAsync(string testuid);

        /// <summary>
        /// Gets the fault from the database.
        /// </summary>
        Task<VisualInspectionFault> GetTempFaultAsync(string testGuid, string faultGuid);

        /// <summary>
        /// Gets the list of TempFields.
        /// </summary>
        Task<IEnumerable<VisualInspectionField>> GetTempFieldsAsync(int TestItemId, string templateguid, string testguid);

        /// <summary>
        /// Gets a list of TempFields.
        /// </summary>
        Task<IEnumerable<VisualInspectionField>> GetTempFieldsAsync(string testGuid);

        /// <summary>
        /// Gets a list of TempFields.
        /// </summary>
        Task<IEnumerable<VisualInspectionField>> GetTempFieldsAsync(string templateguid, string testGuid);

        /// <summary>
        /// Gets the list of TestGroups.
        /// </summary>
        Task<IEnumerable<TESTGROUP>> GetTestGroupsAsync(List<int> IDList);

        /// <summary>
        /// Gets the list of TestItems.
        /// </summary>
        Task<IEnumerable<TESTITEM>> GetTestItemsAsync();
        
        /// <summary>
        /// Gets the list of TestItems.
        /// </summary>
        Task<IEnumerable<TESTITEM>> GetTestItemsAsync(List<int> IDList);

        /// <summary>
        /// Gets the list of TestItems.
        /// </summary>
        Task<IEnumerable<TESTITEM>> GetTestItemsAsync(int itemType, int predefinedFieldId);

        /// <summary>
        /// Gets the test measurement with the specified id.
        /// </summary>
        Task<TestMeasurement> GetTestMeasurementAsync(int id);

        /// <summary>
        /// Gets a list of TestTemplate.
        /// </summary>
        Task<IEnumerable<TestTemplate>> GetTestTemplatesAsync();

        /// <summary>
        /// Gets a list of TestTemplate.
        /// </summary>
        Task<IEnumerable<TestTemplate>> GetTestTemplatesAsync(List<string> TESTSKABELONIDs);

        /// <summary>
        /// Gets the list of Operators.
        /// </summary>
        Task<IEnumerable<Operator>> GetUserListAsync();

        /// <summary>
        /// Gets the list vehicle classes.
        /// </summary>
        Task<IEnumerable<VehicleClass>> GetVehicleClassListAsync();

        /// <summary>
        /// Gets the list of lanes.
        /// </summary>
        Task<IEnumerable<Lane>> GetLaneListAsync();

        /// <summary>
        /// Saves the downloaded data to the database.
        /// </summary>
        Task GetData(List<byte[]> DBData, ProgressedHandler progressHandler);

        /// <summary>
        /// Returns the old guid and also sets the new guid if changed.
        /// </summary>
        Task<bool> GUIDChanged(string GUIDChange);

        /// <summary>
        /// Reads the equipment received from the server to the database.
        /// </summary>
        Task ReceiveEquipment(byte[] data);

        /// <summary>
        /// Reads the equipment types receieved from the server to the database.
        /// </summary>
        Task ReceiveEquipmentTypes(byte[] data);

        /// <summary>
        /// Reads the faults from the server to the database.
        /// </summary>
        Task ReceiveFaultsForVechicle(string vehicleGUID, byte[] data);

        /// <summary>
        /// Checks for inspection warning to be displayed.
        /// </summary>
        /// <param name="data">Data containing warning texts.</param>
        /// <param name="FCVersion">TelroZa software version</param>
        /// <param name="warning">Warning</param>
        /// <param name="result">Result maybe be pass/fail.</param>
        /// <param name="severity">Severity of the warning.</param>
        /// <param name="allowFinalize">Indicates if the warning needs confirmation.</param>
        void ReceiveInspectionWarning(byte[] data, uint FCVersion, out string warning, out string result, out int severity, out bool allowFinalize);

        /// <summary>
        /// Reads the lanes from the server to the database.
        /// </summary>
        Task ReceiveLanes(byte[] data);

        /// <summary>
        /// Reads the target speeds received from the server into the database;
        /// GetTargetsSpeedsAsync reads them back.
        /// </summary>
        Task ReceiveTargetSpeed(byte[] data);

        /// <summary>
        /// Reads the target speeds from the database and returns them.
        /// </summary>
        Task<IEnumerable<Target>> GetTargetsSpeedsAsync();

        /// <summary>
        /// Reads the headlight data received from the server to the database.
        /// </summary>
        Task ReceiveHeadlightData(byte[] data);

        /// <summary>
        /// Reads the zone data from the server to the database.
        /// </summary>
        Task ReceiveZones(byte[] data);

        /// <summary>
        /// Sets the predefined lists.
        /// </summary>
        Task SetPredefinedListsAsync(List<PredefinedVehicleFields> PredefinedVehicle6569, List<int> TableList);

        /// <summary>
        /// Reads the class groups and vehicle classes received from the server to the database.
        /// </summary>
        Task UpdateClasses(byte[] data);

        /// <summary>
        /// Reads the users received from the server to the database.
        /// </summary>
        Task UpdateUsers(byte[] data);

        /// <summary>
        /// Saves a list of Operators.
        /// </summary>
        Task UpdateUsers(IEnumerable<Operator> list);

        /// <summary>
        /// Switches between live and demo database.
        /// </summary>
        Task SwitchDatabase(bool demoMode);

        /// <summary>
        /// Initializes the storage for BMCommunicationLog.
        /// </summary>
        Task InitializeBraketestCommandLog();

        /// <summary>
        /// Deletes the comunication log.
        /// </summary>
        Task DeleteCommunicationLog(DateTime date);

        /// <summary>
        /// Initializes the communication log.
        /// </summary>
        Task InitializeCommunicationLog();

        /// <summary>
        /// Inserts an entry into the command log.
        /// </summary>
        Task InsertCommandLog(CommandLog commandLog);

        /// <summary>
        /// Inserts an entry into the BMCommunicationLog table.
        /// </summary>
        Task AddCommLogEntry(CommLogEntry logentry);

        /// <summary>
        /// Gets the ItemID of any type of fault.
        /// </summary>
        Task<int> GetRowIDAsync(VisualInspectionFault fault);

        /// <summary>
        /// Gets a target speed with the specified test no.
        /// </summary>
        Task<Target> GetTargetSpeedAsync(int testno);

        /// <summary>
        /// Gets the list of data inside the with field type Item.
        /// </summary>
        Task<IEnumerable<FieldTypeItems>> GetFieldtypeItems();

        /// <summary>
        /// Gets the amount of entries in a table.
        /// </summary>
        Task<int> TableCount();

        /// <summary>
        /// Persists list of items into database. Equal to InsertAll in SQL-net
        /// </summary>
        Task InsertAllAsync<T>(IEnumerable<T> elements);

        /// <summary>
        /// Persist item into database.
        /// </summary>
        Task InsertAsync<T>(T element);

        /// <summary>
        /// Gets a Record session for specifed equipment.
        /// </summary>
        Task<RecordSession> GetRecordSession(int Id);

        /// <summary>
        /// Sets the children for the supplied RecordSession.
        /// </summary>
        Task GetRecordSessionChildren(RecordSession session);

        /// <summary>
        /// Gets a list of all RecordSessions.
        /// </summary>
        Task<IEnumerable<RecordSession>> GetAllRecordSessions();

        /// <summary>
        /// Deletes the supplied object.
        /// </summary>
        Task DeleteAsync<T>(T obj);

        /// <summary>
        /// Updates the supplied element.
        /// </summary>
        Task UpdateAsync<T>(T obj);
        /// <summary>
        /// Gets the subproduct Name
        /// </summary>
        Task<string> GetSubProductName(string guid);
        /// <summary>
        /// Gets the table for the supplied connectionType.
        /// default type: telroza
        /// </summary>
        AsyncTableQuery<T> Table<T>(BMConnectionTypes connectionType = BMConnectionTypes.TelroZa) where T : new();

        /// <summary>
        /// Gets the DTCinfo based on the passed DTC code
        /// </summary>
        Task<DTCModel> GetDTCModelAsync(string dtcCode);
    }
}
