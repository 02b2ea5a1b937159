/*
 * Decodes binary queue and vehicle messages into QueueObject records and makes one of them the
 * current test. LoadPredefined caches the data-type code for each field id, and these codes drive
 * all decoding. Each receive method therefore loads the caches first when PreVehicle is empty.
 * ReceiveQueue and ReceiveQueueFast rebuild appControl.QueueArray from a whole queue message,
 * carry SaveCount over from the previous QueueList and then replace QueueList with the new
 * records. ReceiveVehicle decodes one record into an existing queue entry and then calls
 * UpdateVehicle, which copies the current entry's values into appControl.CurrentTest. Messages are
 * read with a running offset that starts at 6, two-byte counts and lengths are big-endian, and
 * multi-byte numbers are read with BitConverter in host byte order.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.AppControl
{
    /// <summary>
    /// Holds the predefined field caches and the decoded queue, and keeps appControl.CurrentTest in
    /// line with the selected entry.
    /// </summary>
    public class TQueue
    {
        /// <summary>
        /// Keys below 1000 in QueueObject.Predefined hold values taken from a record header rather
        /// than from its field lists. LoadPredefined shifts vehicle, customer and test ids by 1000,
        /// 2000 and 3000, so for non-negative ids the two sets of keys never meet.
        /// </summary>
        const int GUID = 1;
        const int Vehicleclass = 2;
        const int Testskabelonid = 3;
        const int Lastidx = 4;

        /// <summary>
        /// Each cache maps an offset field id to its DATATYPE code: vehicle ids plus 1000 here,
        /// customer ids plus 2000 and test ids plus 3000 in the two below. This puts all three
        /// kinds in one key space. Only LoadPredefined fills them.
        /// </summary>
        public Dictionary<int, string> PreCustomer;
        public Dictionary<int, string> PreVehicle;
        public Dictionary<int, string> PreTest;
        /// <summary>
        /// Maps a fault item id to its description and is filled by LoadPredefined.
        /// </summary>
        Dictionary<int, string> FieldTypeItems;

        /// <summary>
        /// Queue entry whose values were last copied into appControl.CurrentTest; UpdateVehicle
        /// both reads and replaces it.
        /// </summary>
        public QueueObject CurrentQueueObject;

        /// <summary>
        /// Snapshot of QueueArray's values after the last full queue decode. Its SaveCount values
        /// are copied into the next decode's records that have the same GUID.
        /// </summary>
        public IList<QueueObject> QueueList;

        IDataService dataservice;
        ITAppControl appControl;

        /// <summary>
        /// Gets IDataService from the service locator, so the locator must be set up before
        /// construction. All caches start empty, which makes the first receive call trigger
        /// LoadPredefined.
        /// </summary>
        public TQueue(ITAppControl appControl)
        {
            dataservice = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataService>();
            PreCustomer = new Dictionary<int, string>();
            PreVehicle = new Dictionary<int, string>();
            PreTest = new Dictionary<int, string>();
            FieldTypeItems = new Dictionary<int, string>();
            QueueList = new List<QueueObject>();
            this.appControl = appControl;
        }
        //Load all Pre, field types and fault items
        bool inCriticalSection = false;
        /// <summary>
        /// Shared by LoadPredefined and ReceiveQueue, so a cache reload and a queue rebuild do not
        /// interleave.
        /// </summary>
        protected AsyncLock criticalLock = new AsyncLock();
        public async Task LoadPredefined()
        {
            // While the flag shows a load already inside the lock, a second call returns at once
            // instead of waiting. Its caller may then go on with caches that are still empty.
            if (!inCriticalSection)
            using (await criticalLock.LockAsync())
            {
                inCriticalSection = true;
                try
                {
                    // All four lists are fetched before any cache is cleared. If a fetch throws,
                    // the exception leaves the method with the old cache contents untouched.
                    var pdvfList = await dataservice.GetPredefinedVehicleFieldsAsync();
                    var pdcfList = await dataservice.GetPredefinedCustomerFieldsAsync();
                    var pdtfList = await dataservice.GetPredefinedTestFieldsAsync();
                    var ftiList = await dataservice.GetFieldTypeItemsAsync();
                    PreVehicle.Clear();
                    PreCustomer.Clear();
                    PreTest.Clear();
                    FieldTypeItems.Clear();
                    foreach (var p in pdvfList)
                    {
                        // Dictionary.Add throws on a repeated key; for example, two vehicle fields
                        // with PREDEFINEDFIELDID 5 both map to 1005. The finally block still
                        // resets the flag, but the caches are then only partly filled.
                        PreVehicle.Add(p.PREDEFINEDFIELDID + 1000, p.DATATYPE);
                    }
                    foreach (var p in pdcfList)
                    {
                        PreCustomer.Add(p.PREDEFINEDFIELDID + 2000, p.DATATYPE);
                    }
                    foreach (var p in pdtfList)
                    {
                        PreTest.Add(p.PREDEFINEDFIELDID + 3000, p.DATATYPE);
                    }
                    foreach (var p in ftiList)
                    {
                        FieldTypeItems.Add(p.FAULTITEMID, p.DESCRIPTION);
                    }
                }
                finally
                {
                    // Reset on every exit so later calls are not skipped.
                    inCriticalSection = false;
                }
            }
        }
        /// <summary>
        /// Decodes one record laid out like a ReceiveQueue record and merges it into the QueueArray
        /// entry with the parsed GUID. A record whose GUID is not already queued is dropped. A
        /// message of 6 bytes or less, or any parse error, skips decoding, but UpdateVehicle always
        /// runs at the end.
        /// </summary>
        public async Task ReceiveVehicle(byte[] data)
        {
            List<int> NameList = new List<int>();
            string DataType = string.Empty;
            // Bytes before offset 6 are never read by this method.
            int Place = 6;
            int varint32;
            int id;
            int count = 0;

            if (PreVehicle.Count == 0)
            {
                await LoadPredefined();
            }

            if (data.Length > 6)
            {
                try
                {
                    // This four-byte value is stored later as Lastidx; the two bytes after it are
                    // skipped.
                    varint32 = BitConverter.ToInt32(data, Place);
                    Place += 4;
                    Place += 2;
                    QueueObject sVehicle = new QueueObject();
                    sVehicle.Extra = new Dictionary<int, string[]>();
                    sVehicle.Predefined = new Dictionary<int, string>();
                    // The first count read is replaced at once by the next one, so only the second
                    // two-byte value is used as the vehicle field count.
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    while (0 < count--)
                    {
                        // Each id is two big-endian bytes offset into the vehicle range, so bytes
                        // 00 05 give key 1005. Its DATATYPE is appended to DataType, and a key
                        // missing from PreVehicle throws and abandons the whole record.
                        id = (data[Place] << 8 | data[Place + 1]) + 1000;
                        NameList.Add(id);
                        DataType += PreVehicle[id];
                        Place += 2;
                    }
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    while (0 < count--)
                    {
                        // Customer and test ids follow the same pattern with offsets 2000 and
                        // 3000. NameList and DataType grow in step, so each DATATYPE must be one
                        // character for index i in the value loop to match its id.
                        id = (data[Place] << 8 | data[Place + 1]) + 2000;
                        NameList.Add(id);
                        DataType += PreCustomer[id];
                        Place += 2;
                    }
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    while (0 < count--)
                    {
                        id = (data[Place] << 8 | data[Place + 1]) + 3000;
                        NameList.Add(id);
                        DataType += PreTest[id];
                        Place += 2;
                    }
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    // Extra fields list all ids first and then all type codes, two bytes each.
                    // With count 2 the bytes run id1 id2 type1 type2, and row i pairs id and type.
                    int[,] ExtraList = new int[count, 2];
                    for (int i = 0; i < count; i++)
                    {
                        ExtraList[i, 0] = data[Place] << 8 | data[Place + 1];
                        Place += 2;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        ExtraList[i, 1] = data[Place] << 8 | data[Place + 1];
                        Place += 2;
                    }
                    // The GUID is written to CurrentTest before the record is finished, so it
                    // stays changed even if later parsing fails.
                    appControl.CurrentTest.GUID = data.ByteArrayToString(Place, 38);
                    sVehicle.AssignPredefinedValue(GUID, appControl.CurrentTest.GUID);
                    Place += 38;
                    // The vehicle class is a single byte, stored as its decimal text.
                    sVehicle.AssignPredefinedValue(Vehicleclass, data[Place].ToString());
                    Place += 1;
                    sVehicle.AssignPredefinedValue(Testskabelonid, data.ByteArrayToString(Place, 38));
                    Place += 38;
                    sVehicle.AssignPredefinedValue(Lastidx, varint32.ToString());
                    // Values follow in field order, and the type code at the same index chooses
                    // how each one is read.
                    for (int i = 0; i < DataType.Length; i++)
                    {
                        if (DataType[i] == 'I')
                        {
                            // The two skipped bytes are a length prefix; the value is always read
                            // as a four-byte integer. A 'V' field followed by an 'I' field
                            // therefore uses 2+n bytes and then 2+4 bytes.
                            Place += 2;
                            sVehicle.AssignPredefinedValue(NameList[i], (BitConverter.ToInt32(data, Place).ToString()));
                            Place += 4;
                        }
                        else if (DataType[i] == 'V')
                        {
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;
                            sVehicle.AssignPredefinedValue(NameList[i], (data.ByteArrayToString(Place, count)).AsciiToUnicode());
                            Place += count;
                        }
                        else if (DataType[i] == 'D')
                        {
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;
                            // MyVar.DelphiTime is used as the tick count of the base date. The
                            // double is added to it as days, the result's Ticks are stored as
                            // text, and the offset advances by the prefixed length.
                            var _dt = new DateTime(MyVar.DelphiTime);
                            _dt = _dt.AddDays(BitConverter.ToDouble(data, Place));
                            sVehicle.AssignPredefinedValue(NameList[i], _dt.Ticks.ToString());
                            Place += count;
                        }
                        else if (DataType[i] == 'F')
                        {
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;
                            // The double is rounded to two decimals, so 3.14159 is stored as
                            // "3.14". The offset moves eight bytes, whatever the prefix says.
                            sVehicle.AssignPredefinedValue(NameList[i], Math.Round(BitConverter.ToDouble(data, Place), 2).ToString());
                            Place += 8;
                        }
                        else
                        {
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;
                            // Any other code skips its length-prefixed bytes and stores an empty
                            // string, which keeps later values aligned.
                            sVehicle.AssignPredefinedValue(NameList[i], string.Empty);
                            Place += count;
                        }
                    }

                    // ExtraList.Length counts both columns, so half of it is the number of extra
                    // fields.
                    for (int i = 0; i < ExtraList.Length / 2; i++)
                    {
                        count = data[Place] << 8 | data[Place + 1];
                        Place += 2;
                        // Type 3 holds a date as text. StringConvert and StringToByteArray turn
                        // that text back into the bytes of a double of days, and an empty value is
                        // not added to Extra.
                        if (ExtraList[i, 1] == 3)
                        {
                            if (count > 0)
                            {
                                var _dt = new DateTime(MyVar.DelphiTime);
                                _dt = _dt.AddDays(BitConverter.ToDouble((StringLib.ByteArrayToString(data, Place, count)).StringConvert().StringToByteArray(), 0));
                                sVehicle.Extra.Add(ExtraList[i, 0], new string[] { ExtraList[i, 1].ToString(), _dt.Ticks.ToString() });
                            }
                        }
                        else if (ExtraList[i, 1] == 1)
                        {
                            // Type 1 is an integer of the prefixed length, and any other type is
                            // kept as converted text. Every Extra entry stores its type code as
                            // text beside the value.
                            sVehicle.Extra.Add(ExtraList[i, 0], new string[] { ExtraList[i, 1].ToString(), data.ByteArrayToInt32Ex(Place, count).ToString() });
                        }
                        else
                        {
                            sVehicle.Extra.Add(ExtraList[i, 0], new string[] { ExtraList[i, 1].ToString(), ((data.ByteArrayToString(Place, count)).StringConvert()) });
                        }
                        // Place moves by the prefixed length in every branch, including an empty
                        // date.
                        Place += count;
                    }
                    // A record whose GUID is not already in QueueArray is discarded.
                    if (appControl.QueueArray.ContainsKey(appControl.CurrentTest.GUID))
                    {
                        appControl.QueueArray[appControl.CurrentTest.GUID].CopyFrom(sVehicle);
					}
                }
                catch
                {
                }
            }
            // Runs even when the message was too short or decoding failed, so CurrentTest is
            // refreshed from whatever entry its GUID now points to.
            UpdateVehicle();
        }
        //Look up specified test and try to find GUID in local queue
        //Fill PreValues
        public void UpdateVehicle()
        {
            // A non-null CurrentQueueObject wins over any GUID set earlier, such as the one
            // ReceiveVehicle just parsed, because its GUID is copied into CurrentTest before the
            // lookup below.
            if (CurrentQueueObject != null)
            {
                appControl.CurrentTest.GUID = CurrentQueueObject.GUID;
                MyVar.CurrentClassGroup = CurrentQueueObject.ClassGroupID;
                // The test status is requested only in queue mode, which is read from
                // CoreControl.appControl.
                if (CoreControl.appControl.QueueMode)
                {
                    appControl.CommHost.RequestTestStatus(CurrentQueueObject.GUID);
                }
                // Shows Line1 when the registration number is null or empty.
                appControl.AppStatus.RegNo = string.IsNullOrEmpty(CurrentQueueObject.RegNo) ? CurrentQueueObject.Line1 : CurrentQueueObject.RegNo;
            }
            else
            {
                appControl.AppStatus.RegNo = string.Empty;
            }
            // When the GUID is in QueueArray, that entry becomes CurrentQueueObject and its
            // predefined values fill CurrentTest. Otherwise CurrentTest keeps its values.
            if (appControl.QueueArray.TryGetValue(appControl.CurrentTest.GUID, out QueueObject sVehicle))
            {
                CurrentQueueObject = sVehicle;
                // GUID here is the constant key 1. Entries built by ReceiveQueue and
                // ReceiveQueueFast always add that key.
                appControl.CurrentTest.GUID =  sVehicle.Predefined[GUID];
                appControl.CurrentTest.REGNO = sVehicle.GetPredefinedValue(PreID.RegNo);
                appControl.CurrentTest.HASTURBO = sVehicle.GetPredefinedValue(PreID.HasTurbo);
                appControl.CurrentTest.HASKATALYSATOR = sVehicle.GetPredefinedValue(PreID.HasKatalysator);
                appControl.CurrentTest.LASTIDX = Convert.ToInt32(sVehicle.GetPredefinedIntValue(Lastidx));
                appControl.CurrentTest.FUELTYPE = sVehicle.GetPredefinedIntValue(PreID.FuelType, 0);
                appControl.CurrentTest.Mileage = sVehicle.GetPredefinedValue(PreID.Mileage);
                appControl.CurrentTest.Year = sVehicle.GetPredefinedValue(PreID.Year);
                appControl.CurrentTest.HeadLampType = sVehicle.GetPredefinedIntValue(PreID.HeadLampType, -1);
                var productID = sVehicle.GetPredefinedValue(PreID.GuidProduct);
                // CurrentProduct is replaced only when a product matches by GUIDPRODUCT. With no
                // list or no match, the previous product stays.
                if (appControl.ProductList != null)
                {
                    var product = appControl.ProductList.FirstOrDefault(p => p.GUIDPRODUCT == productID);
                    if (product != null)
                    {
                        appControl.CurrentProduct = product;
                    }
                }
            }
        }
        /// <summary>
        /// Decodes a short queue list with fixed text fields per entry into QueueArray, without
        /// taking criticalLock. Returns true only when parsing succeeds and the sync flag byte is
        /// "T". Returns false when the caches are still empty after loading, or on any parse error.
        /// </summary>
        public async Task<bool> ReceiveQueueFast(byte[] data)
        {
            List<string> GuidList = new List<string>();
            int Place = 6;
            int count;
            int iLocalCount;
            // By default each entry has eight fields: the GUID plus seven strings.
            int fieldCount = 8;
            // This local hides the GUID constant inside the method, so the keys below are written
            // as literal numbers.
            string GUID = string.Empty;
            string REG_NO = string.Empty;
            string VIS_NO = string.Empty;
            string EJER = string.Empty;
            string BRUGER = string.Empty;
            string VEJER = string.Empty;
            string VIN = string.Empty;
            string FIELD7 = string.Empty;
            string Klasse = string.Empty;
            string ExtraIx = string.Empty;

            if (PreVehicle.Count == 0)
            {
                await LoadPredefined();
            }
            if (PreVehicle.Count == 0) return false;

            try
            {
                // The header is a result flag byte, a sync flag byte, then a two-byte entry count.
                string sResult = (data.ByteArrayToString(Place, 1));
                Place += 1;
                var socketSync = (data.ByteArrayToString(Place, 1));
                Place += 1;
                iLocalCount = data[Place] << 8 | data[Place + 1];
                Place += 2;

                // A "T" result clears all existing entries. Any other flag adds the new entries on
                // top of them.
                if (sResult == "T")
                {
                    appControl.QueueArray.Clear();
                }

                if (iLocalCount > 0)
                {
                    // The first 38 bytes are checked without advancing. If they form a GUID,
                    // entries start here with eight fields; otherwise a two-byte mode and a
                    // two-byte field count come first.
                    GUID = (data.ByteArrayToString(Place, 38));
                    if (GuidExtensions.IsGuid(GUID))
                    {
                        fieldCount = 8;
                    }
                    else
                    {
                        var mode = data[Place] << 8 | data[Place + 1];
                        Place += 2;
                        fieldCount = data[Place] << 8 | data[Place + 1];
                        Place += 2;
                    }

                }

                // Each entry is a 38-byte GUID followed by length-prefixed strings in the order
                // REG_NO, VIS_NO, VIN, EJER, VEJER, BRUGER, FIELD7.
                for (int i = 0; i < iLocalCount; i++)
                {
                    QueueObject sVehicle = new QueueObject();
                    sVehicle.Extra = new Dictionary<int, string[]>();
                    sVehicle.Predefined = new Dictionary<int, string>();
                    GUID = (data.ByteArrayToString(Place, 38));
                    Place += 38;
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    REG_NO = (data.ByteArrayToString(Place, count)).AsciiToUnicode();
                    Place += count;
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    VIS_NO = (data.ByteArrayToString(Place, count)).AsciiToUnicode();
                    Place += count;
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    VIN = (data.ByteArrayToString(Place, count)).AsciiToUnicode();
                    Place += count;
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    EJER = (data.ByteArrayToString(Place, count)).AsciiToUnicode();
                    Place += count;
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    VEJER = (data.ByteArrayToString(Place, count)).AsciiToUnicode();
                    Place += count;
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    BRUGER = (data.ByteArrayToString(Place, count)).AsciiToUnicode();
                    Place += count;
                    count = data[Place] << 8 | data[Place + 1];
                    Place += 2;
                    FIELD7 = (data.ByteArrayToString(Place, count)).AsciiToUnicode();
                    Place += count;
                    // A ninth field, Klasse, is present only when fieldCount is above 8. Fields
                    // from index 9 up are read and thrown away, so fieldCount 11 reads Klasse and
                    // then skips two more.
                    if (fieldCount > 8)
                    {
                        count = data[Place] << 8 | data[Place + 1];
                        Place += 2;
                        Klasse = (data.ByteArrayToString(Place, count)).AsciiToUnicode();
                        Place += count;
                    }
                    for (int j = 9; j < fieldCount; j++)
                    {
                        count = data[Place] << 8 | data[Place + 1];
                        Place += 2;
                        ExtraIx = (data.ByteArrayToString(Place, count));
                        Place += count;
                    }
                    // The keys are fixed numbers in the vehicle, customer and test ranges used by
                    // LoadPredefined, plus 1 and 2 for the GUID and vehicle class. Klasse stays
                    // empty when fieldCount is 8.
                    sVehicle.Predefined.Add(1, GUID);
                    GuidList.Add(GUID);
                    sVehicle.Predefined.Add(1069, REG_NO);
                    sVehicle.Predefined.Add(1065, VIS_NO);
                    sVehicle.Predefined.Add(3068, VIN);
                    sVehicle.Predefined.Add(1066, EJER);
                    sVehicle.Predefined.Add(1067, VEJER);
                    sVehicle.Predefined.Add(2065, BRUGER);
                    sVehicle.Predefined.Add(2066, FIELD7);
                    sVehicle.Predefined.Add(2, Klasse);
                    // An exception here or during parsing lands in the catch. Entries added so far
                    // stay in QueueArray, and QueueList is left as it was.
                    appControl.QueueArray.Add(GUID, sVehicle);
				}
                //Keep sync counts
                foreach (var item in QueueList)
                {
                    // SaveCount from the previous list is carried over to each new entry whose
                    // GUID reappears.
                    if (appControl.QueueArray.TryGetValue(item.GUID, out QueueObject q))
                    {
                        q.SaveCount = item.SaveCount;
                    }
                }
                // QueueList is rebuilt from all of QueueArray, so it also holds entries kept from
                // earlier messages when the flag was not "T".
                QueueList = appControl.QueueArray.Values.ToList();
                return socketSync == "T";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds QueueArray from a full queue message in which every record carries its own
        /// field lists, extra fields and typed values. Returns false on any parse error. Returns
        /// true otherwise, including when the caches could not be loaded.
        /// </summary>
        public async Task<bool> ReceiveQueue(byte[] data)
        {
            List<int> NameList = new List<int>();
            List<string> FieldList = new List<string>();
            string DataType = "";
            int Place = 6;
            int count;
            int id = 0;
            int iLocalCount;
            string GUID = string.Empty;


            if (PreVehicle.Count == 0)
            {
                await LoadPredefined();
            }

            if (PreVehicle.Count > 0)
            {
                // The lock is held for the whole rebuild, so LoadPredefined cannot clear the
                // caches mid-decode. LoadPredefined is awaited before the lock is taken, so this
                // path never waits on itself.
                using (await criticalLock.LockAsync())
                {
                    try
                    {
                        // The header is a four-byte value that every record stores as Lastidx,
                        // followed by a two-byte record count.
                        int varint32 = BitConverter.ToInt32(data, Place);
                        Place += 4;
                        iLocalCount = data[Place] << 8 | data[Place + 1];
                        Place += 2;
                        // Cleared before decoding, so a failure part way through leaves only the
                        // records decoded so far.
                        appControl.QueueArray.Clear();
                        for (int i = 0; i < iLocalCount; i++)
                        {
                            QueueObject sVehicle = new QueueObject();
                            // Each record opens with a two-byte value that the vehicle field count
                            // overwrites unread.
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;
                            DataType = "";
                            NameList.Clear();
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;
                            while (0 < count--)
                            {
                                id = (data[Place] << 8 | data[Place + 1]) + 1000;
                                // An unknown vehicle id gets type "X", which the value loop
                                // handles like any other unknown code. Its length-prefixed bytes
                                // are skipped and an empty string is stored, which keeps NameList
                                // and DataType aligned.
                                if (PreVehicle.ContainsKey(id))
                                {
                                    NameList.Add(id);
                                    DataType += PreVehicle[id];
                                }
                                else
                                {
                                    NameList.Add(id);
                                    DataType += "X";
                                }
                                Place += 2;
                            }
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;

                            // Customer ids must be in PreCustomer; a missing one throws and makes
                            // the method return false.
                            while (0 < count--)
                            {
                                id = (data[Place] << 8 | data[Place + 1]) + 2000;
                                NameList.Add(id);
                                DataType += PreCustomer[id];
                                Place += 2;
                            }
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;

                            try
                            {
                                while (0 < count--)
                                {
                                    id = (data[Place] << 8 | data[Place + 1]) + 3000;
                                    NameList.Add(id);
                                    DataType += PreTest[id];
                                    Place += 2;
                                }

                            }
                            catch (Exception e)
                            {
                                // The rethrow names the missing test key, so wire id 5 is reported
                                // as 3005. The outer catch still turns it into a false result.
                                throw new Exception("Key " + id + " not found in PreTest", e);
                            }
                            count = data[Place] << 8 | data[Place + 1];
                            Place += 2;
                            // The extra-field table has the same layout as in ReceiveVehicle: all
                            // ids first, then all type codes.
                            int[,] ExtraList = new int[count, 2];
                            for (int j = 0; j < count; j++)
                            {
                                ExtraList[j, 0] = data[Place] << 8 | data[Place + 1];
                                Place += 2;
                            }
                            for (int j = 0; j < count; j++)
                            {
                                ExtraList[j, 1] = data[Place] << 8 | data[Place + 1];
                                Place += 2;
                            }
                            // The GUID, vehicle class byte and template GUID follow the
                            // extra-field table, and the GUID becomes the record's QueueArray key.
                            GUID = (data.ByteArrayToString(Place, 38));
                            sVehicle.Predefined.Add(1, GUID);
                            Place += 38;
                            sVehicle.Predefined.Add(Vehicleclass, (data[Place]).ToString());
                            Place += 1;
                            var GUID_SKABELONMODUL = (data.ByteArrayToString(Place, 38));
                            sVehicle.Predefined.Add(Testskabelonid, GUID_SKABELONMODUL);
                            FieldList.Add(GUID_SKABELONMODUL);
                            Place += 38;
                            sVehicle.Predefined.Add(Lastidx, varint32.ToString());
                            // Values are read by type code as in ReceiveVehicle, with two
                            // differences. 'F' advances by the prefixed length rather than eight
                            // bytes, and a 'D' whose double cannot be read keeps the base date.
                            for (int j = 0; j < DataType.Length; j++)
                            {
                                if (DataType[j] == 'I')
                                {
                                    Place += 2;
                                    sVehicle.Predefined.Add(NameList[j], (BitConverter.ToInt32(data, Place).ToString()));
                                    Place += 4;
                                }
                                else if (DataType[j] == 'V')
                                {
                                    count = data[Place] << 8 | data[Place + 1];
                                    Place += 2;
                                    sVehicle.Predefined.Add(NameList[j], (data.ByteArrayToString(Place, count)).AsciiToUnicode());
                                    Place += count;
                                }
                                else if (DataType[j] == 'D')
                                {
                                    count = data[Place] << 8 | data[Place + 1];
                                    Place += 2;
                                    var _dt = new DateTime(MyVar.DelphiTime);
                                    // If the double cannot be read, the ticks of MyVar.DelphiTime
                                    // itself are stored.
                                    try
                                    {
                                        _dt = _dt.AddDays(BitConverter.ToDouble(data, Place));
                                    }
                                    catch
                                    {

                                    }
                                    sVehicle.Predefined.Add(NameList[j], _dt.Ticks.ToString());
                                    Place += count;
                                }
                                else if (DataType[j] == 'F')
                                {
                                    count = data[Place] << 8 | data[Place + 1];
                                    Place += 2;
                                    sVehicle.Predefined.Add(NameList[j], Math.Round(BitConverter.ToDouble(data, Place), 2).ToString());
                                    Place += count;
                                }
                                else
                                {
                                    count = data[Place] << 8 | data[Place + 1];
                                    Place += 2;
                                    sVehicle.Predefined.Add(NameList[j], string.Empty);
                                    Place += count;
                                }
                            }

                            // Each extra value is a length-prefixed field whose type code chooses
                            // date, integer or text, as in ReceiveVehicle.
                            for (int j = 0; j < ExtraList.Length / 2; j++)
                            {
                                count = data[Place] << 8 | data[Place + 1];
                                Place += 2;

                                if (ExtraList[j, 1] == 3)
                                {
                                    if (count > 0)
                                    {
                                        var _dt = new DateTime(MyVar.DelphiTime);
                                        var number = BitConverter.ToDouble((data.ByteArrayToString(Place, count)).StringConvert().StringToByteArray(), 0);
                                        _dt = _dt.AddDays(number);
                                        sVehicle.Extra.Add(ExtraList[j, 0], new string[] { ExtraList[j, 1].ToString(), _dt.Ticks.ToString() });
                                    }
                                }
                                else if (ExtraList[j, 1] == 1)
                                {
                                    sVehicle.Extra.Add(ExtraList[j, 0], new string[] { ExtraList[j, 1].ToString(), (data.ByteArrayToInt32Ex(Place, count)).ToString() });
                                }
                                else
                                {
                                    sVehicle.Extra.Add(ExtraList[j, 0], new string[] { ExtraList[j, 1].ToString(), ((data.ByteArrayToString(Place, count)).StringConvert()) });
                                }
                                Place += count;



                            }
                            // The record is added only after all its values and extras are read.
                            appControl.QueueArray.Add(GUID, sVehicle);
                        }



                        //Keep sync counts
                        foreach (var item in QueueList)
                        {
                            // SaveCount survives the rebuild for records whose GUID reappears.
                            // Records missing from the new message go away with the old list.
                            if (appControl.QueueArray.TryGetValue(item.GUID, out QueueObject q))
                            {
                                q.SaveCount = item.SaveCount;
                            }
                        }
                        QueueList = appControl.QueueArray.Values.ToList();
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            // Also reached when PreVehicle is still empty, so true does not by itself mean the
            // queue was decoded.
            return true;
        }
    }
}
