/*
 * Builds and keeps the in-memory tree for a visual inspection and moves its faults and fields
 * between the data service, the queue and the network. Load fetches templates once, along with
 * shared lookup lists of fault types, reasons and locations. It then builds one template element
 * per template of the current product, holding nested groups, items, faults and fields. Saved
 * faults are read into rawFaults and merged into the shared Faults list by AddRawFault as items
 * are placed. SendFaultLog turns the current test's faults and fields into one length-prefixed
 * string and sends it over UDP, while ReceiveFaultLog parses an incoming log and stores its faults
 * when the queue's save count changed. Faults, Fields, the photo cache and the lookup lists are
 * static, and receiveLock stops loading saved data from overlapping the parsing of a received log.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using CoreControl = TelroZa.Core.AppControl.CoreControl;

#endregion

namespace TelroZa.Core.VisualInspection
{
    /// <summary>
    /// The constructor is private, so instances come only from New, and each new instance resets
    /// the static Faults and Fields lists for every other instance.
    /// </summary>
    public class TVisualInspection
    {
        #region Static Variables
        private static int instanceCounter = 0;
        /// <summary>
        /// Takes the counter's value before incrementing, so the first instance gets 0, the second
        /// 1, and so on; it is only passed to DebugWriteLine.
        /// </summary>
        public int InstanceNo = instanceCounter++;
        /// <summary>
        /// When true, ReceiveFaultLog still updates save counts but does not store the received
        /// faults or raise FaultsReceived.
        /// </summary>
        public static bool Active = false;
        public static readonly string FAULT_GUID_QUERYSTRING_PARAM = "FaultGuid";

        #endregion

        #region Public Variables
        public List<TESTITEM> TestItemList;
        /// <summary>
        /// Created anew by LoadTemplates; while it is null, Load fetches the templates and lookup
        /// lists, and SelectTemplate fills it with one child per matching template.
        /// </summary>
        public VisualInspectionElement rootElement;
        /// <summary>
        /// Replaced on every LoadInspectionItems call, so it holds the class groups read for the
        /// most recent template.
        /// </summary>
        public IEnumerable<CLASSGROUP> ClassGroupList = new List<CLASSGROUP>();
        /// <summary>
        /// Holds only the groups of the template processed last, since each LoadInspectionItems
        /// call overwrites it.
        /// </summary>
        public IEnumerable<TESTGROUP> TestGroupList;
        public Dictionary<int, TTestRecord> GroupList = new Dictionary<int, TTestRecord>();
        public Dictionary<int, VIGuideItem> GuideList = new Dictionary<int, VIGuideItem>();
        public Dictionary<int, TTestRecord> ItemList = new Dictionary<int, TTestRecord>();
        /// <summary>
        /// Navigation stack for the inspection screens; CurrentElement reads its top, and an empty
        /// stack means the root is current.
        /// </summary>
        public ObservableStack<VisualInspectionElement> viStack = new ObservableStack<VisualInspectionElement>();
        #endregion

        #region Private Variables
        private AutoResetEvent faultsReceivedAutoResetEvent = new AutoResetEvent(true);
        /// <summary>
        /// Set when the instance is built and used by SendFaultLog as the start time and as the
        /// base for the elapsed duration.
        /// </summary>
        private DateTime StartTime = DateTime.Now;
        /// <summary>
        /// Saved faults for the current test, filled by LoadSavedData and matched to items by
        /// ItemId while LoadInspectionItems places them.
        /// </summary>
        private List<VisualInspectionFault> rawFaults;
        private IDataService dataservice;
        private ITAppControl appControl;
        public bool ActiveEdit = false;
        private static bool receivingData = false;
        /// <summary>
        /// Holds the instance most recently made by New, until Clear sets it to null.
        /// </summary>
        private static TVisualInspection VIsingleton = null;
        /// <summary>
        /// Taken by LoadSavedData and by the parsing part of ReceiveFaultLog, so a received log is
        /// not parsed while saved data is being loaded into the lists.
        /// </summary>
        private readonly AsyncLock receiveLock = new AsyncLock();
        #endregion

        #region Static Properties
        /// <summary>
        /// The four lookup lists are shared by all instances, loaded only when null or empty, and
        /// read by AddRawFault to attach choices to new faults; Clear sets them back to null.
        /// </summary>
        public static IEnumerable<FAULTS> AllFaults { get; private set; }
        public static IEnumerable<LocationItem> AllLocationItems { get; private set; }
        public static IEnumerable<Location> AllLocations { get; private set; }
        public static IEnumerable<REASON> AllReasons { get; private set; }
        /// <summary>
        /// Set when SendFaultLog builds a log and when ReceiveFaultLog stores received faults;
        /// Clear resets it to DateTime.MinValue.
        /// </summary>
        public static DateTime LastDateWhenVisualInspectionWasSentToPC { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// Raised only from ReceiveFaultLog, after received faults have been written to the data
        /// service.
        /// </summary>
        public event EventHandler FaultsReceived;

        public VisualInspectionElement CurrentElement
        {
            get
            {
                // The element on top of the navigation stack is current; with an empty stack the
                // root element is used, which is null before Load.
                if (viStack.Count() > 0)
                    return viStack.Peek();
                return rootElement;
            }
        }
        /// <summary>
        /// Set by DeleteFault and cleared at the end of SendFaultLog.
        /// </summary>
        public bool PendingChanges;
        /// <summary>
        /// Static backing field, so the Faults property of every instance reads the same list.
        /// </summary>
        private static List<VisualInspectionFault> statFaults;
        public List<VisualInspectionFault> Faults
        {
            get { return statFaults; }
            private set { statFaults = value; }
        }

        /// <summary>
        /// Static backing field shared by every instance's Fields property, in the same way as
        /// statFaults.
        /// </summary>
        private static List<VisualInspectionField> statFields;
        public List<VisualInspectionField> Fields
        {
            get { return statFields; }
            private set { statFields = value; }
        }
        /// <summary>
        /// Stays null until LoadTemplates runs; Load only selects templates when it is set.
        /// </summary>
        public IEnumerable<TestTemplate> TestTemplates { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Photo cache keyed by fault GUID and shared by all instances; it is filled at type
        /// start-up and by AddFaultPhotoToList, and trimmed by DeleteOldPhotos.
        /// </summary>
        private static Dictionary<string, Photo> photoDictionary = new Dictionary<string, Photo>();
        /// <summary>
        /// Assigning new lists through the Faults and Fields setters replaces the static lists, so
        /// faults and fields built by an earlier instance are dropped for all instances.
        /// </summary>
        private TVisualInspection(ITAppControl appControl)
        {
            rawFaults = new List<VisualInspectionFault>();
            Faults = new List<VisualInspectionFault>();
            Fields = new List<VisualInspectionField>();
            dataservice = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataService>();
            this.appControl = appControl;
        }

        /// <summary>
        /// Each call builds a fresh instance and stores it as the current one; the caller still has
        /// to run Load before the tree is usable.
        /// </summary>
        public static TVisualInspection New(ITAppControl appControl)
        {
            VIsingleton = new TVisualInspection(appControl);
            return VIsingleton;
        }

        /// <summary>
        /// Resets only the static lookups, the stored instance and the sent date; Faults, Fields
        /// and the photo cache keep their contents, and the next Load refetches the lookups because
        /// they are null.
        /// </summary>
        public static void Clear()
        {
            VIsingleton = null;
            AllFaults = null;
            AllLocationItems = null;
            AllLocations = null;
            AllReasons = null;
            LastDateWhenVisualInspectionWasSentToPC = DateTime.MinValue;
        }

        /// <summary>
        /// Starts filling the photo cache without waiting, so the cache may still be empty when the
        /// first instance reads it.
        /// </summary>
        static TVisualInspection()
        {
            InitializePhotoList();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated fault GUID, which stops filling the cache at that
        /// photo.
        /// </summary>
        private static async Task InitializePhotoList()
        {
            var dataservice = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataService>();
            var photos = await dataservice.GetFaultPhotosAsync();
            foreach (var photo in photos)
            {
                photoDictionary.Add(photo.FaultGuid, photo);
            }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Templates are loaded first because LoadTemplates creates rootElement. The lookups must
        /// be in place before SelectTemplate, since AddRawFault reads them while items are placed.
        /// A later call with rootElement already set skips loading and only rebuilds the template
        /// tree.
        /// </summary>
        public async Task Load()
        {
            if (rootElement == null)
            {
                await LoadTemplates();
                await LoadFaults();
               await LoadReasons();
                await LoadLocations();
            }

            // SelectTemplate clears the root even when there is no current product, leaving an
            // empty tree in that case.
            if (TestTemplates != null)
            {
                await SelectTemplate(appControl.CurrentProduct);
            }
        }

        /// <summary>
        /// Builds one template's subtree. The template's item, guide and group ID strings become
        /// lists. Groups for the current class group are nested into a hierarchy, items are hung
        /// under their group, and each item gets its saved faults and its first matching field.
        /// Guide items are collected and then ordered by the guide ID list.
        /// </summary>
        public async Task LoadInspectionItems(VisualInspectionTestTemplate viTestTemplate)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var templateGroupIDs = new List<int>();
            var templateItemIDs = new List<int>();
            var templateGuideIDs = new List<int>();

            viTestTemplate.Reset();

            // The item IDs select which test items are fetched, the guide IDs pick guide items and
            // their order, and the group IDs select which test groups are fetched.
            StringLib.StringToIDList(ref templateItemIDs, viTestTemplate.ItemBehind.TESTITEMS);
            StringLib.StringToIDList(ref templateGuideIDs, viTestTemplate.ItemBehind.GUIDEDTESTITEMS);
            StringLib.StringToIDList(ref templateGroupIDs, viTestTemplate.ItemBehind.TESTGROUPS);

            ClassGroupList = await dataservice.GetClassGroupsAsync();
            // GroupIDNum is the ID of the first class group that contains the current class group,
            // or 0 when none does; groups and items are kept only if they list that ID.
            int GroupIDNum = ClassGroupInList(ClassGroupList, MyVar.CurrentClassGroup);
            var Groups = new Dictionary<int, VisualInspectionGroup>();
            TestGroupList = await dataservice.GetTestGroupsAsync(templateGroupIDs);
            if (TestGroupList != null)
            {
                var List = new List<TESTGROUP>();
                // Groups are taken in order of EXISTSINGROUP; Groups.Add throws if two fetched
                // groups share a GROUPID.
                var query = from g in TestGroupList orderby g.EXISTSINGROUP select g;
                foreach (var gl in query)
                {
                    var testGroup = new VisualInspectionGroup(gl);
                    if (gl.ClassGroupIDExist(GroupIDNum))
                        Groups.Add(gl.GROUPID, testGroup);
                }

                // A group whose GroupID is nonzero and found among the kept groups is nested one
                // level below that entry, using the entry's level at the time it is visited: under
                // a group already at level 2 it gets 3. Any other group hangs directly under the
                // template at level 2, below the template's level 1.
                foreach (var parent in Groups.Values)
                {
                    VisualInspectionGroup rootParent;
                    if (parent.GroupID != 0 && Groups.TryGetValue(parent.GroupID, out rootParent))
                    {
                        parent.Level = rootParent.Level + 1;
                        rootParent.Items.Add(parent);
                    }
                    else
                    {
                        parent.Level = 2;
                        viTestTemplate.Items.Add(parent);
                    }
                }
            }
            var testItemList=await dataservice.GetTestItemsAsync(templateItemIDs);
            if (testItemList != null)
            {
                
                int count = 0;
                foreach (var tl in testItemList)
                {
                    var item = new VisualInspectionItem(tl, appControl);
                    count++;
                    // Any exception while placing one item is dropped, and the loop continues with
                    // the next item.
                    try
                    {
                        // An item is placed only when it lists GroupIDNum and its EXISTSINGROUP
                        // group was kept above; other items are left out of the tree.
                        if (tl.ClassGroupIDExist(GroupIDNum))
                        {
                            VisualInspectionGroup parentItem;
                            Groups.TryGetValue(tl.EXISTSINGROUP, out parentItem);
                            if (parentItem != null)
                            {
                                var itemSub = new VisualInspectionItem(tl, appControl);
                                itemSub.Level = parentItem.Level + 1;
                                parentItem.Items.Add(itemSub);
                                // Each saved fault for this item ID is bound to the item and
                                // merged through AddRawFault, which returns either the fault
                                // already in Faults with the same GUID or the new one, so the item
                                // holds that fault once.
                                var visualInspectionFaults = rawFaults.Where(f => f.ItemId == itemSub.ID);
                                foreach (var fault in visualInspectionFaults)
                                {
                                    fault.Item = itemSub;
                                    var newFault = AddRawFault(fault);
                                    if (!itemSub.Items.Contains(newFault))
                                    {
                                        itemSub.Items.Add(newFault);
                                    }
                                }
                                if (visualInspectionFaults.Count() > 0)
                                {
                                    // DebugWriteLine has an empty body, so this call only
                                    // evaluates its arguments, including a second pass over the
                                    // fault query.
                                    DebugWriteLine("group ID: {0} parentItem.ID: {1} itemSub.ID: {2} Fault count: {3}", tl.ITEMID, parentItem.ID, itemSub.ID, visualInspectionFaults.Count());
                                }

                                // Only the first loaded field with this item's ID is attached; any
                                // further field for the same item stays in Fields without a place
                                // in the tree.
                                var field = Fields.FirstOrDefault(f => f.TestItemId == itemSub.ID);
                                if (field != null)
                                {
                                    field.Item = itemSub;
                                    itemSub.Items.Add(field);
                                }

                                // Guide items are gathered in the order the items arrive and
                                // sorted afterwards.
                                if (templateGuideIDs.Contains(itemSub.ID))
                                {
                                    viTestTemplate.Guide.Add(itemSub);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            // Sorting by the template's guide ID order is only needed when there are at least two
            // guide items.
            if (viTestTemplate.Guide.Count > 1)
            {
                viTestTemplate.SortGuide(templateGuideIDs);
            }
        }

        /// <summary>
        /// Save vehicle photo (if any) to db
        /// </summary>
        public async Task SaveFaultPhoto(string testGuid, string faultGuid, Byte[] data)
        {
            // The fault must match both the test GUID and the fault GUID; without a match the
            // image is not stored. With a match the whole fault is written again with the new
            // image.
            var fault = Faults.FirstOrDefault(f => f.TestGuid == testGuid && f.FaultGuid == faultGuid);
            if (fault != null)
            {
                fault.Image1 = data;
                await dataservice.AddVisualInspectionFaultAsync(fault);
            }
        }

        /// <summary>
        /// Only the first image seen for a fault GUID is cached and stored; later images for the
        /// same GUID leave the cache and store unchanged. AddPhotoAsync is not awaited, so the
        /// method returns before the write ends.
        /// </summary>
        public void AddFaultPhotoToList(VisualInspectionFault fault)
        {
            if (fault.Image1 != null && !photoDictionary.ContainsKey(fault.FaultGuid))
            {
                var photo = new TelroZa.Core.Models.Photo() { TestGuid = fault.TestGuid, FaultGuid = fault.FaultGuid, FaultImage = fault.Image1 };
                photoDictionary.Add(fault.FaultGuid, photo);
                dataservice.AddPhotoAsync(photo);
            }
        }

        /// <summary>
        /// Deletes every cached photo whose test GUID is not among the given queue objects, first
        /// from the store and then from the cache. Being async void, it cannot be awaited, and
        /// callers get control back at the first await.
        /// </summary>
        public static async void DeleteOldPhotos(IList<QueueObject> faultsToBeSavedToDB)
        {
            var dataservice = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataService>();
            var deletelist = new List<TelroZa.Core.Models.Photo>();
            // The loop walks a copy of the cache values, so the cache can be changed during the
            // awaits without breaking the enumeration.
            foreach (var photo in photoDictionary.Values.ToList())
            {
                if (faultsToBeSavedToDB.FirstOrDefault(f => f.GUID == photo.TestGuid) == null)
                {
                    await dataservice.DeletePhotoAsync(photo);
                    deletelist.Add(photo);
                }
            }
            // Removal from the cache waits until every delete for the stored photos has run.
            foreach (var photo in deletelist)
            {
                photoDictionary.Remove(photo.FaultGuid);
            }
        }

        /// <summary>
        /// Appends the saved faults and fields of a test to rawFaults and Fields under receiveLock.
        /// The lists are appended to, not replaced, so callers clear them first, as SelectTemplate
        /// does.
        /// </summary>
        public async Task LoadSavedData(string testGUID)
        {
            using (var releaser = await receiveLock.LockAsync())
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();


                // Faults are looked up by the given test GUID and get their image from the photo
                // cache when one is cached under their fault GUID.
                var faultsToLoad = await this.LoadSavedFaults(testGUID);
                if (faultsToLoad != null)
                {
                    foreach (var fault in faultsToLoad)
                    {
                        // add picture, if any
                        if (photoDictionary.ContainsKey(fault.FaultGuid))
                            fault.Image1 = photoDictionary[fault.FaultGuid].FaultImage;
                    }
                    rawFaults.AddRange(faultsToLoad);
                }

                // Fields are read for the current test's GUID, not for the testGUID argument.
                var fieldsToLoad = await LoadSavedFields(appControl.CurrentTest.GUID);
                if (fieldsToLoad != null)
                {
                    Fields.AddRange(fieldsToLoad);
                }
            }
        }



        /// <summary>
        /// Sends the fault log for the current test as one string built from parts. The header
        /// holds test, BM, operator, empty and template GUIDs, then start time, send time and
        /// duration, then the fault record count and field record count as two-byte values. After
        /// the header come the fault records, the field records and the current queue object's save
        /// count. After sending it requests the vehicle data again and clears PendingChanges.
        /// </summary>
        public async Task SendFaultLog(string templateGUID = "")
        {
            string tmpData;
            string dummyStr1;
            string asciiComments;
            int tot = 0;
            byte[] tmpArr = null;
            var OutData = new List<string>();

            OutData.Add(appControl.CurrentTest.GUID);
            OutData.Add(await dataservice.GetBMGuidAsync());
            OutData.Add(appControl.CurrentOperator.Guid);
            OutData.Add(MyVar.EmptyGuid);
            // An empty argument falls back to the current test's template ID, or to an empty
            // string when that is null.
            if (templateGUID == "")
                templateGUID = appControl.CurrentTest.TESTSKABELONID ?? "";
            OutData.Add(templateGUID);
            // The send time is taken once, so the duration is exactly send time minus StartTime.
            LastDateWhenVisualInspectionWasSentToPC = DateTime.Now;
            OutData.Add(StringLib.ConvertToDelphiTime(StartTime));
            OutData.Add(StringLib.ConvertToDelphiTime(LastDateWhenVisualInspectionWasSentToPC));
            OutData.Add(StringLib.ConvertToDelphiTime(LastDateWhenVisualInspectionWasSentToPC - StartTime));

            // Each fault of the current test gives one record per selected location, or one record
            // when none is selected. Three locations give 3 and none gives 1, matching the loop
            // below that writes the records.
            tot = 0;
            foreach (var fault in Faults)
            {
                if (appControl.CurrentTest.GUID == fault.TestGuid)
                {
                    tot += Math.Max(fault.SelectedLocationIds.Count(), 1);
                }
            }
            OutData.Add(StringLib.ReturnTwoByte(tot));

            // A field is counted only when both its template GUID and test GUID match, the same
            // filter used when writing field records below.
            tot = 0;
            foreach (var visualField in Fields)
            {
                if (templateGUID == visualField.TemplateGuid && appControl.CurrentTest.GUID == visualField.TestGuid)
                    tot += 1;
            }

            OutData.Add(StringLib.ReturnTwoByte(tot));

            foreach (var fault in Faults)
            {
                if (appControl.CurrentTest.GUID != fault.TestGuid)
                    continue;

                // Each fault image goes out through CommHost before that fault's records, and the
                // method waits one second after each image.
                bool useOldImageFormat = true;

                if (fault.Image1 != null && useOldImageFormat)
                {
                    appControl.CommHost.SendImage(new ImageData(fault.TestGuid, fault.FaultGuid, fault.Image1));
                    await Task.Delay(1000);
                }

                // One record is written per selected location; with no locations a single record
                // is written with location ID 0.
                var count = Math.Max(fault.SelectedLocationIds.Count(), 1);
                for (var i = 0; i < count; i++)
                {
                    int locationItemId = 0;
                    if (fault.SelectedLocationIds.Count() > 0)
                    {
                        locationItemId = fault.SelectedLocationIds[i];
                    }
                 

                    dummyStr1 = UnicodeHelper.UnicodeToAscii(fault.Measurement);
                    int extraLength = 0;
                    // The record length is the comment length plus 14 header bytes (2+4+2+4+2),
                    // the measurement length, and 38 for the GUID when FCVersion is at least
                    // 0x02000500. With a 4-character comment and no measurement that gives 56.
                    // Older versions give 4+12 = 16, because they drop the 2-byte measurement
                    // length when the measurement is empty, and the total becomes 4+14+n once a
                    // measurement of length n is present.
                    if (appControl.Settings.FCVersion >= 0x02000500)
                    {
                        extraLength = 38; // guid: 36 + 2
                        OutData.Add(StringLib.ReturnTwoByte(fault.Comments.Length + (2 + 4 + 2 + 4 + 2) + dummyStr1.Length + extraLength));
                    }
                    else if (dummyStr1.Length > 0)
                        OutData.Add(StringLib.ReturnTwoByte(fault.Comments.Length + (2 + 4 + 2 + 4 + 2) + dummyStr1.Length + extraLength));
                    else
                        OutData.Add(StringLib.ReturnTwoByte(fault.Comments.Length + (2 + 4 + 2 + 4) + extraLength));
                    OutData.Add(StringLib.ReturnTwoByte(fault.ItemId));  // piece
                    OutData.Add(StringLib.ReturnTwoByte(fault.SelectedFault.FAULTSID));  // type

                    // With location groups, the location ID is sent as the group and the item is
                    // 0. With location items, the fault's group ID is sent as the group and the
                    // location ID as the item. With neither, both are 0.
                    var visualfaultlocationgroupid = 0;
                    var visualfaultlocationitemid = 0;
                    if (fault.HasLocationGroups)
                    {
                        // main group id
                        visualfaultlocationgroupid = locationItemId;
                    }
                    else 
                    {
                        if (fault.HasLocationItems)
                        { // we have a group (0 is the dummy) and an item inside the group
                            visualfaultlocationitemid = locationItemId;
                            visualfaultlocationgroupid = fault.LocationGroupId;
                        }
                    }
					
                    OutData.Add(StringLib.ReturnTwoByte(visualfaultlocationgroupid));  // Main Location if any
                    OutData.Add(StringLib.ReturnTwoByte(visualfaultlocationitemid));  // Location if any		
               
                    // A fault without a chosen reason sends reason ID 0.
                    OutData.Add(StringLib.ReturnTwoByte(fault.SelectedReason == null ? 0 : fault.SelectedReason.UNIQUEID)); // Cause if any

                    asciiComments = UnicodeHelper.UnicodeToAscii(fault.Comments);
                    OutData.Add(StringLib.ReturnTwoByte(asciiComments.Length));
                    // From version 0x02000500 the measurement length is always written, followed
                    // by the fault GUID when it has 38 characters and MyVar.EmptyGuid otherwise.
                    // Older versions write the measurement length only when there is a
                    // measurement. Comment and measurement text follow only when they are
                    // non-empty.
                    if (appControl.Settings.FCVersion >= 0x02000500)
                    {
                        OutData.Add(StringLib.ReturnTwoByte(dummyStr1.Length));
                        if (fault.FaultGuid.Length == 38)
                            OutData.Add(fault.FaultGuid);
                        else
                            OutData.Add(MyVar.EmptyGuid);       // dummy guid
                    }
                    else
                    {
                        if (dummyStr1.Length > 0)
                            OutData.Add(StringLib.ReturnTwoByte(dummyStr1.Length));
                    }
                    if (asciiComments.Length > 0)
                        OutData.Add(asciiComments);
                    if (dummyStr1.Length > 0)
                        OutData.Add(dummyStr1);
                }
            }

            foreach (var visualField in Fields)
            {
                if (templateGUID != visualField.TemplateGuid || appControl.CurrentTest.GUID != visualField.TestGuid)
                    continue;

                // A placeholder length of CommentsLength + 12 is written first, and tot records
                // the list size just after it, so OutData[tot - 1] is that placeholder and each
                // handled field type overwrites it. Types outside the switch keep the placeholder,
                // and so does a MemoText field whose Data is null.
                OutData.Add(StringLib.ReturnTwoByte(visualField.CommentsLength + 12));
                tot = OutData.Count;
                OutData.Add(StringLib.ReturnTwoByte(visualField.TestItemId));
                // A field type of 8 is written and handled as type 2; every other value is used
                // unchanged.
                var fieldType = (Core.FieldType)(visualField.FieldType == 8 ? 2 : visualField.FieldType);
                OutData.Add(StringLib.ReturnTwoByte((byte)fieldType));
                long milliTicks;
                DateTime localTime;

                switch (fieldType)
                {
                    // Text that does not convert to an int is sent as 0. The 4 bytes from
                    // BitConverter are appended as a string, and the length becomes 6 +
                    // CommentsLength + 4, for example 15 for a 5-character comment.
                    case Core.FieldType.NumText:
                        int inumData;
                        try
                        {
                            inumData = Convert.ToInt32(visualField.Data);
                        }
                        catch
                        {
                            inumData = 0;
                        }
                        tmpArr = BitConverter.GetBytes(inumData);

                        dummyStr1 = StringLib.ByteArrayToString(tmpArr, 0, tmpArr.Length);
                        OutData.Add(dummyStr1);
                        OutData[tot - 1] = StringLib.ReturnTwoByte(6 + visualField.CommentsLength + 4); // calc length
                        break;
                    // The value's length goes out as two bytes before the text, and the record
                    // length adds Data.Length plus those 2 bytes.
                    case Core.FieldType.AlfaText:
                    case Core.FieldType.DropDownEdit:
                        OutData.Add(StringLib.ReturnTwoByte(visualField.Data.Length));
                        OutData.Add(UnicodeHelper.UnicodeToAscii(visualField.Data));
                        OutData[tot - 1] = StringLib.ReturnTwoByte(6 + visualField.CommentsLength + visualField.Data.Length + 2); // calc length
                        break;
                    // Data is read as a DateTime tick count and sent as a Delphi time of 8 bytes.
                    // A non-numeric value makes Convert.ToInt64 throw, which ends the whole send.
                    case Core.FieldType.DateField:
                        milliTicks = Convert.ToInt64(visualField.Data);
                        localTime = new DateTime(milliTicks);
                        OutData.Add(StringLib.ConvertToDelphiTime(localTime));
                        OutData[tot - 1] = StringLib.ReturnTwoByte(6 + visualField.CommentsLength + 8); // calc length
                        break;
                    // An empty value is sent as 0.0; otherwise the text is converted to a double,
                    // and its 8 bytes are appended.
                    case Core.FieldType.DecimalText:
                        tmpArr = BitConverter.GetBytes(string.IsNullOrEmpty(visualField.Data) ? 0.0 : Convert.ToDouble(visualField.Data));
                        OutData.Add(StringLib.ByteArrayToString(tmpArr, 0, tmpArr.Length));
                        OutData[tot - 1] = StringLib.ReturnTwoByte(6 + visualField.CommentsLength + 8); // calc length
                        break;
                    // The raw Data string is appended as the value and counted as one byte in the
                    // record length.
                    case Core.FieldType.CheckBoxField:
                        OutData.Add(visualField.Data);
                        OutData[tot - 1] = StringLib.ReturnTwoByte(6 + visualField.CommentsLength + 1); // calc length
                        break;
                    // Both types send only the selected drop-down ID as two bytes.
                    case Core.FieldType.StandardFault:
                    case Core.FieldType.DropDown:
                        OutData.Add(StringLib.ReturnTwoByte(visualField.DropDownId));
                        OutData[tot - 1] = StringLib.ReturnTwoByte(6 + visualField.CommentsLength + 2); // calc length
                        break;
                    case Core.FieldType.MemoText:
                        if (visualField.Data != null)
                        {
                            OutData.Add(StringLib.ReturnTwoByte(visualField.Data.Length));
                            OutData.Add(UnicodeHelper.UnicodeToAscii(visualField.Data));
                            OutData[tot - 1] =
                                StringLib.ReturnTwoByte(6 + visualField.CommentsLength + visualField.Data.Length + 2); // calc length
                        }
                        break;
                }

                // Every field record ends with its comment length and comment text; a null
                // converted comment counts as length 0.
                dummyStr1 = UnicodeHelper.UnicodeToAscii(visualField.Comments);
                OutData.Add(StringLib.ReturnTwoByte((dummyStr1 ?? string.Empty).Length));
                OutData.Add(dummyStr1);
            }
         
            // save as latest
            var count1 = appControl.Queue.CurrentQueueObject.SaveCount;
            // The current queue object's save count closes the log.
            OutData.Add(StringLib.ReturnTwoByte(count1));

            tmpData = "";
            foreach (var st in OutData)
            {
                tmpData += st;
            }
            // The UDP source byte is chosen by the same 0x02000500 version threshold used for the
            // record layout.
            var source = appControl.Settings.FCVersion >= 0x02000500 ? (byte)1 : (byte)200;
            appControl.UDP.Send(source, CommSend.FaultLog, tmpData, true);
            OutData.Clear();
            appControl.CommHost.RequestVehicle(appControl.CurrentTest.LASTIDX, 100, 100, appControl.CurrentTest.GUID);

            PendingChanges = false;
        }

        /// <summary>
        /// The test ID comes from the current element's template. When the current element is not a
        /// template, GetTestIDForVITestTemplate falls back to Visual1. Cancel sends status 2 and
        /// EndCurrentTest sends status 4.
        /// </summary>
        public void CancelCurrentTest()
        {
            appControl.UDP.SetStatus(appControl.Settings.FCVersion, appControl.CurrentTest.GUID, (byte)GetTestIDForVITestTemplate(CurrentElement as VisualInspectionTestTemplate), 2);
        }
        public void EndCurrentTest()
        {
            appControl.UDP.SetStatus(appControl.Settings.FCVersion, appControl.CurrentTest.GUID, (byte)GetTestIDForVITestTemplate(CurrentElement as VisualInspectionTestTemplate), 4);
        }

        /// <summary>
        /// Maps the template's PLACE values 1 to 10 onto Visual1 to Visual10; a null template or
        /// any other PLACE gives Visual1.
        /// </summary>
        public TestID GetTestIDForVITestTemplate(VisualInspectionTestTemplate viTestTemplate)
        {
            var testID = TestID.Visual1;
            if (viTestTemplate != null)
            {
                switch (viTestTemplate.ItemBehind.PLACE)
                {
                    case 1:
                        testID = TestID.Visual1;
                        break;
                    case 2:
                        testID = TestID.Visual2;
                        break;
                    case 3:
                        testID = TestID.Visual3;
                        break;
                    case 4:
                        testID = TestID.Visual4;
                        break;
                    case 5:
                        testID = TestID.Visual5;
                        break;
                    case 6:
                        testID = TestID.Visual6;
                        break;
                    case 7:
                        testID = TestID.Visual7;
                        break;
                    case 8:
                        testID = TestID.Visual8;
                        break;
                    case 9:
                        testID = TestID.Visual9;
                        break;
                    case 10:
                        testID = TestID.Visual10;
                        break;
                }
            }

            return testID;
        }
        #region Database calls;

        /// <summary>
        /// Removes the fault from the store only; the in-memory Faults list and the tree keep it,
        /// and PendingChanges marks that a send is due.
        /// </summary>
        public async Task DeleteFault(VisualInspectionFault fault)
        {
            await dataservice.DeleteFaultAsync(fault);
            PendingChanges = true;
        }

        /// <summary>
        /// The two-argument overloads also filter by template GUID; the single-argument ones return
        /// everything saved for the test.
        /// </summary>
        public async Task<IEnumerable<VisualInspectionFault>> LoadSavedFaults(string templateguid, string testguid)
        {
            return await dataservice.GetTempFaultsAsync(templateguid, testguid);
        }

        public async Task<IEnumerable<VisualInspectionFault>> LoadSavedFaults(string testguid)
        {
            return await dataservice.GetTempFaultsAsync(testguid);
        }

        public async Task<IEnumerable<VisualInspectionField>> LoadSavedFields(string templateguid, string testguid)
        {
            return await dataservice.GetTempFieldsAsync(templateguid, testguid);
        }
        public async Task<IEnumerable<VisualInspectionField>> LoadSavedFields(string testguid)
        {
            return await dataservice.GetTempFieldsAsync(testguid);
        }

        /// <summary>
        /// Reads a received fault log starting 4 bytes into the data. Logs with an empty template
        /// GUID are ignored. Otherwise all fault records are parsed under receiveLock, and a
        /// trailing two-byte save count, when present, updates the queue entries. The parsed faults
        /// are stored, and FaultsReceived raised, only when that count differs from the queue
        /// entry's count and no inspection is active. For example, with a stored count of 3 and a
        /// received 4 the faults are saved, while a received 3 discards them.
        /// </summary>
        public async Task ReceiveFaultLog(byte[] data)
        {
            var extractor = new FaultFieldValueExtractor(data, 4);
            var date = (DateTime)extractor.GetGlobalValue(FaultFieldValueExtractor.DATE_PROPERTY);
            var TestGUID = (string)extractor.GetGlobalValue(FaultFieldValueExtractor.TESTGUID_PROPERTY);
            var TemplateGUID = (string)extractor.GetGlobalValue(FaultFieldValueExtractor.TEMPLATEGUID_PROPERTY);
            var saveCountChanged = false;

            if (TemplateGUID != MyVar.EmptyGuid)
            {
                using (var releaser = await receiveLock.LockAsync())
                {
                    receivingData = true;
                    var faultsToBeSavedToDB = new List<VisualInspectionFault>();
                    while (extractor.NewRecord())
                    {
                        var fault = new VisualInspectionFault();
                        fault.Load(extractor);
                        faultsToBeSavedToDB.Add(fault);
                    }

                    //save in powerpacket
                    if (extractor.MoreData(2))
                    {
                        var powerPackCount = extractor.ExtractInt(2);
                        var testFromQueue = appControl.Queue.QueueList.FirstOrDefault(q => q.GUID == TestGUID);
                        if (testFromQueue != null)
                        {
                            saveCountChanged = testFromQueue.SaveCount != powerPackCount;
                            if (saveCountChanged)
                                testFromQueue.SaveCount = powerPackCount; // only use physical saved ones
                        }
                        // The QueueArray entry takes the received count whether or not it changed,
                        // unlike the QueueList entry above.
                        QueueObject testFromArray = null;
                        if (appControl.QueueArray.TryGetValue(TestGUID, out testFromArray))
                        {
                            testFromArray.SaveCount = powerPackCount;
                        }

                        if (saveCountChanged && !VisualInspection.TVisualInspection.Active)
                        {
                            await SaveFaultsRaw(faultsToBeSavedToDB);

                            LastDateWhenVisualInspectionWasSentToPC = DateTime.Now;
                            OnFaultsReceived();
                        }
                    }
                }
            }
        }

        public async Task SaveFault(VisualInspectionFault fault)
        {
            await dataservice.AddVisualInspectionFaultAsync(fault);
        }

        /// <summary>
        /// Writes the whole shared Faults list, including faults of other tests it may hold.
        /// </summary>
        public async Task SaveFaults()
        {
            await dataservice.AddVisualInspectionFaultsAsync(Faults);
        }

        /// <summary>
        /// An empty list skips the data service call.
        /// </summary>
        public async Task SaveFaultsRaw(List<VisualInspectionFault> faultsToBeSavedToDB)
        {
            if (faultsToBeSavedToDB.Count <= 0)
                return;
            
            await dataservice.AddVisualInspectionFaultsAsyncRaw(faultsToBeSavedToDB);
        }

        /// <summary>
        /// Keeps one field per template GUID, test GUID and item ID in the shared Fields list,
        /// replacing an older object with the same key. It then attaches the field to the current
        /// element, marks the current item verified, stores it, and copies its value into the queue
        /// object's predefined slot. Finally it sends the fault log for the field's template, so
        /// each saved field triggers a full send.
        /// </summary>
        public async Task SaveField(VisualInspectionField viField)
        {
            if (!appControl.VisualInspection.Fields.Contains(viField))
            {
                // replace item with same id
                var existingField = appControl.VisualInspection.Fields.FirstOrDefault(f => f.TemplateGuid == viField.TemplateGuid &&
                                                                                      f.TestGuid == viField.TestGuid &&
                                                                                      f.TestItemId == viField.TestItemId);
                if (existingField != null)
                {
                    if (existingField != viField)
                    {
                        appControl.VisualInspection.Fields.Remove(existingField);
                        appControl.VisualInspection.Fields.Add(viField);
                    }
                }
                else
                {
                    appControl.VisualInspection.Fields.Add(viField);
                }
            }

            if (!appControl.VisualInspection.CurrentElement.Items.Contains(viField))
            {
                appControl.VisualInspection.CurrentElement.Items.Add(viField);
            }

            // set testitem OK
            var currentItem = appControl.VisualInspection.CurrentElement as VisualInspectionItem;
            if (currentItem != null)
                currentItem.IsVerified = true;

            await dataservice.AddVisualInspectionFieldAsync(viField);

            CoreControl.appControl.Queue.CurrentQueueObject.AssignPredefinedValue(viField.PredefinedFieldId, viField.Data);
            await SendFaultLog(viField.TemplateGuid);
        }

        /// <summary>
        /// Stores the field without updating lists, the queue or sending a log.
        /// </summary>
        public async Task SaveFieldDB(VisualInspectionField field)
        {
            await dataservice.AddVisualInspectionFieldAsync(field);
        }

        #endregion
        #endregion

        #region Private Methods

        /// <summary>
        /// Merges a saved fault into Faults by fault GUID. When a fault with that GUID already
        /// exists, the new data is merged into it and the existing object is returned. Otherwise
        /// the new fault gets the lookup lists, and its reason, fault type, location item and
        /// location group are preselected from its stored IDs. AllReasons, AllFaults and the
        /// location lists must be loaded first, and SingleOrDefault throws if two entries match the
        /// same ID.
        /// </summary>
        private VisualInspectionFault AddRawFault(VisualInspectionFault fault)
        {
            var queryFault = fault;

            var existingFault = Faults.FirstOrDefault(f => f.FaultGuid == fault.FaultGuid);

            if (existingFault != null)
            {
                existingFault.MergeWith(fault);

                queryFault = existingFault;
            }
            else
            {
                fault.AttachReasons(AllReasons.ToList());
                fault.SelectedReason = AllReasons.SingleOrDefault(r => r.UNIQUEID == fault.ReasonId);

                fault.AttachFaults(AllFaults.ToList());
                fault.SelectedFault = AllFaults.SingleOrDefault(f => f.FAULTSID == fault.FaultLevel);

                fault.AttachLocations(AllLocations, AllLocationItems);

                var selectedSubGroup = fault.PossibleLocationItems.SingleOrDefault(l => l.LocationGroupId == fault.LocationGroupId && l.ID == fault.LocationItemId);
                if (selectedSubGroup != null)
                    selectedSubGroup.IsSelected = true;

                var selectedLocationGroup = fault.PossibleLocationGroups.SingleOrDefault(l => l.ID == fault.LocationGroupId);
                if (selectedLocationGroup != null)
                    selectedLocationGroup.IsSelected = true;
            }

            // Only a new fault reaches this add, because an existing match is already in Faults.
            if (!Faults.Contains(queryFault))
            {
                Faults.Add(fault);
            }

            return queryFault;
        }

        /// <summary>
        /// Returns the ID of the first class group that contains classGroupNum, or 0 when none does
        /// or the list is empty.
        /// </summary>
        private int ClassGroupInList(IEnumerable<CLASSGROUP> classGroupList, int classGroupNum)
        {
            int retVal = 0;
            foreach (var clg in classGroupList)
            {
                if (clg.ClassGroupIDExist(classGroupNum))
                {
                    retVal = clg.CLASSGROUPID;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Empties the shared Faults list as well as the fault lists of the given items.
        /// </summary>
        private void ClearFaults(List<VisualInspectionItem> list)
        {
            Faults.Clear();
            foreach (var item in list)
            {
                item.ClearFaults();
            }
        }

        private void ClearItems(ObservableCollection<VisualInspectionItem> items)
        {
            foreach (var item in items)
            {
                item.Items.Clear();
            }
        }

        /// <summary>
        /// Collects every VisualInspectionItem below the element, depth first, into items, creating
        /// the collection when null. Template elements are walked through OverviewItems and all
        /// other elements through Items; non-item children are descended into.
        /// </summary>
        private void GetListOfVisualInspectionItems(VisualInspectionElement itemsIn, ref ObservableCollection<VisualInspectionItem> items)
        {
            if (items == null)
                items = new ObservableCollection<VisualInspectionItem>();

            if (itemsIn != null)
            {
                if (itemsIn is VisualInspectionTestTemplate)
                {
                    foreach (var item in ((VisualInspectionTestTemplate)itemsIn).OverviewItems)
                    {
                        if (item is VisualInspectionItem)
                        {
                            items.Add((VisualInspectionItem)item);
                        }
                        else
                        {
                            this.GetListOfVisualInspectionItems(item, ref items);
                        }
                    }
                }
                else
                {
                    foreach (var item in itemsIn.Items)
                    {
                        if (item is VisualInspectionItem)
                        {
                            items.Add((VisualInspectionItem)item);
                        }
                        else
                        {
                            this.GetListOfVisualInspectionItems(item, ref items);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for the first item with the given ID, walking templates through
        /// OverviewItems and other elements through Items. It returns null when none matches;
        /// itemsIn must not be null.
        /// </summary>
        private VisualInspectionItem GetVisualInspectionItem(VisualInspectionElement itemsIn, int ItemID)
        {
            VisualInspectionItem retVal = null;

            if (itemsIn is VisualInspectionTestTemplate)
            {
                foreach (var item in ((VisualInspectionTestTemplate)itemsIn).OverviewItems)
                {
                    if (item is VisualInspectionItem)
                    {
                        if (item.ID == ItemID)
                        {
                            retVal = (VisualInspectionItem)item;
                        }
                    }
                    else
                    {
                        retVal = this.GetVisualInspectionItem(item, ItemID);
                    }
                    if (retVal != null)
                        return retVal;
                }
            }
            else
            {
                foreach (var item in itemsIn.Items)
                {
                    if (item is VisualInspectionItem)
                    {
                        if (item.ID == ItemID)
                        {
                            retVal = (VisualInspectionItem)item;
                        }
                    }
                    else
                    {
                        retVal = this.GetVisualInspectionItem(item, ItemID);
                    }
                    if (retVal != null)
                        return retVal;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fills a field's value from the current queue object. Field types above 5, other than 9,
        /// are resolved once through the data service, with the original kept in TrueFieldType, and
        /// the equality check stops a second resolve. Numeric zero, -1 or unparsable values become
        /// empty. For drop-down types the item list is built and the selected index found. Nothing
        /// happens without a current queue object, and any exception inside is dropped.
        /// </summary>
        public async Task LoadFieldValue(VisualInspectionField viField)
        {
            var fieldType = viField.FieldType;
            var productarray = appControl.Queue.CurrentQueueObject;
            if (productarray != null)
            {
                if ((byte)fieldType > 5 && (byte)fieldType != 9 && viField.TrueFieldType == viField.FieldType)
                {
                    fieldType = await dataservice.GetFieldTypeAsync(fieldType);
                    viField.TrueFieldType = viField.FieldType;
                    viField.FieldType = fieldType;
                }
                try
                {
                    var value = "";
                    // Maintenance fields read the queue object's extra value for the item; all
                    // others read the predefined value for their PreID.
                    if (viField.PredefinedFieldId == (int)PreID.PRE_Mainteinance)
                    {
                        value = productarray.GetExtraValue(viField.TestItemId);
                    }
                    else
                    {
                        value = StringLib.StringConvert(productarray.GetPredefinedValue((PreID)viField.PredefinedFieldId));
                    }

                    if (value == null)
                        value = "";

                    // field is lane
                    if (viField.PredefinedFieldId == (int)PreID.PRE_LANE && appControl.LaneList.Any())
                        viField.FieldType = (int)Core.FieldType.StandardFault;
                    // field is fuel type
                    else if (viField.PredefinedFieldId == (int)PreID.PRE_FUELTYPE)
                        viField.FieldType = (int)Core.FieldType.DropDown;

                    if (fieldType == (int)Core.FieldType.NumText)
                    {
                        int number;
                        var success = Int32.TryParse(value, out number);

                        // hack to remove data = -1 or 0
                        if (!success || number == -1 || number == 0)
                            value = string.Empty;
                    }
                    else if (fieldType == (int)Core.FieldType.DecimalText)
                    {
                        double number;
                        var success = Double.TryParse(value, out number);

                        // hack to remove data = -1.0 or 0.0
                        if (!success || number == -1.0f || number == 0.0f)
                            value = string.Empty;
                    }
                    viField.Data = value;

                    // Lane fields list the app's lanes by GUID and name, fuel fields list
                    // FuelTypeList entries by key and name, and other drop-downs load the items of
                    // TrueFieldType.
                    if (((Core.FieldType)viField.FieldType).IsDropDown())
                    {
                        IEnumerable<FieldTypeItems> dropDownList = null;
                        if (viField.PredefinedFieldId == (int)PreID.PRE_LANE)
                        {
                            var lanes = new List<FieldTypeItems>();
                            foreach (var lane in appControl.LaneList)
                            {
                                lanes.Add(new FieldTypeItems() { CODE = lane.GUID, DESCRIPTION = lane.Name });
                            }
                            dropDownList = lanes;
                        }
                        else if (viField.PredefinedFieldId == (int)PreID.PRE_FUELTYPE)
                        {
                            var fueltypes = new List<FieldTypeItems>();
                            var fuelList = new FuelTypeList();

                            foreach (var fuelType in fuelList.FueltypeNames)
                            {
                                fueltypes.Add(new FieldTypeItems(){FAULTITEMID = fuelType.Key, CODE = fuelType.Key.ToString(), DESCRIPTION = fuelType.Value});
                            }
                            dropDownList = fueltypes;
                        }
                        else
                        {
                            dropDownList = await dataservice.GetFieldTypeItemsAsync(viField.TrueFieldType);
                        }
                        
                        // DropDown
                        if (viField.FieldType == (int) Core.FieldType.StandardFault &&
                            appControl.Platform == PlatformType.WinPhone)
                        {
                            var newList = new List<FieldTypeItems>();
                            newList.Add(new FieldTypeItems());
                            foreach (var items in dropDownList)
                            {
                                newList.Add(items);
                            }
                            viField.DropDownItems = newList;
                        }
                        else
                        {
                            viField.DropDownItems = dropDownList;
                        }
                        // The first entry whose CODE, DESCRIPTION or FAULTITEMID text equals Data
                        // is selected, and -1 means no match. With Data "3" and an entry at index
                        // 2 whose FAULTITEMID is 3, the index is 2, or 3 on WinPhone with the
                        // blank first entry.
                        var tmpInt = -1;
                        for (var y = 0; y < viField.DropDownItems.Count(); y++)
                        {
                            if (viField.DropDownItems.ElementAt(y).CODE == viField.Data ||
                                viField.DropDownItems.ElementAt(y).DESCRIPTION == viField.Data ||
                                viField.DropDownItems.ElementAt(y).FAULTITEMID.ToString() == viField.Data)
                            {
                                tmpInt = y;
                                break;
                            }
                        }
                        viField.SelectedDropDownItemIndex = tmpInt;

                    }
                }
                catch { }
            }
        }


        /// <summary>
        /// Finds the item in the tree and reuses or creates its field, and a new field gets the
        /// current test's GUIDs and its loaded value. Only NumText, which stores the number as
        /// text, and the drop-down types, which store it as DropDownId, are accepted and optionally
        /// saved. Other types return false, but a newly created field stays in Fields; an unknown
        /// item ID returns false.
        /// </summary>
        public async Task<bool> SetFieldValue(int ItemID, int value, bool saveToDB = true)
        {
            var item = GetVisualInspectionItem(rootElement, ItemID);
            if (item != null)
            {
                // A stored field whose Item is null is skipped here.
                var field = Fields.FirstOrDefault(f => f.Item != null && f.Item.ID == item.ID);
                if (field == null)
                {
                    field = new VisualInspectionField(item);
                    field.TemplateGuid = appControl.CurrentTest.TESTSKABELONID;
                    field.TestGuid = appControl.CurrentTest.GUID;
                    field.FieldTypeId = ItemID;
                    await LoadFieldValue(field);
                    Fields.Add(field);
                }

                //handle only fieldtypes valid for test results
                switch (field.FieldType)
                {
                    case (byte)Core.FieldType.NumText:
                        field.Data = value.ToString();
                        break;
                    case (byte)Core.FieldType.DropDownEdit:
                    case (byte)Core.FieldType.DropDown:
                    case (byte)Core.FieldType.StandardFault:
                        field.DropDownId = value;
                        break;
                    default:
                        return false;
                }
                if (saveToDB)
                    await SaveFieldDB(field);

                return true;
            }
            return false;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Fetches fault types only when none are held, so an empty result is fetched again on the
        /// next Load.
        /// </summary>
        private async Task LoadFaults()
        {
            if (AllFaults == null || AllFaults.Count() == 0)
                AllFaults = await dataservice.GetFaultsAsync();
        }

        /// <summary>
        /// Location items are reloaded together with locations, and only when no locations are
        /// held.
        /// </summary>
        private async Task LoadLocations()
        {
            if (AllLocations == null || AllLocations.Count() == 0)
            {
                AllLocationItems = await dataservice.GetLocationItemsAsync();
                AllLocations = await dataservice.GetLocationsAsync();
            }
        }

        private async Task LoadReasons()
        {
            if (AllReasons == null || AllReasons.Count() == 0)
                AllReasons = await dataservice.GetReasonsAsync();
        }
        /// <summary>
        /// Replaces the root with an empty element on every call, dropping any earlier tree.
        /// </summary>
        private async Task LoadTemplates()
        {
            rootElement = new VisualInspectionElement();
            TestTemplates = await dataservice.GetTestTemplatesAsync();
        }

        /// <summary>
        /// Rebuilds the root's children for a product. Saved faults and fields for the current test
        /// are reloaded into the cleared lists. Then each of the product's templates, or every
        /// template in demo mode, gets an element built by LoadInspectionItems and appended in
        /// TestTemplates order. The shared Faults list is not cleared here, so faults with a GUID
        /// already present are merged into that object.
        /// </summary>
        private async Task SelectTemplate(ProductsDef product)
        {
            rootElement.Items.Clear();
            if (product != null)
            {
                rawFaults.Clear();
                Fields.Clear();
                await LoadSavedData(appControl.CurrentTest.GUID);
                DebugWriteLine("Instance No {0}",InstanceNo);
                foreach (var template in TestTemplates)
                {
                    if (product.ContainsTestTemplate(template.TESTSKABELONID) || appControl.DemoMode)
                    {
                        DebugWriteLine("Template GUID: {0}", template.TESTSKABELONID);
                        var viTestTemplate = new VisualInspectionTestTemplate()
                        {
                            ItemBehind = template,
                            Name = template.DESCRIPTION,
                            Level = 1,
                            Place = template.PLACE,
                        };
                        await LoadInspectionItems(viTestTemplate);
                        rootElement.Items.Add(viTestTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ID of the first class group whose CLASSESINCLASSGROUP string contains
        /// ClassGroupNum, or 0 when none does.
        /// </summary>
        private async Task<int> LoadClassGroups(int ClassGroupNum)
        {
            int ClassGroupIDNum = 0;
            foreach (var classGroup in await dataservice.GetClassGroupsAsync())
            {
                if (ClassGroupSearch(StringLib.StringConvert(classGroup.CLASSESINCLASSGROUP), ClassGroupNum))
                {
                    ClassGroupIDNum = classGroup.CLASSGROUPID;
                    break;
                }
            }
            return ClassGroupIDNum;
        }

        /// <summary>
        /// StringSearch with index 0 gives the entry count, and indexes 1 to that count are
        /// compared with ClassGroupNum. An empty string or no match returns false.
        /// </summary>
        private bool ClassGroupSearch(string ClassGroup, int ClassGroupNum)
        {
            int g;
            bool tmpbool = false;
            if (ClassGroup == "")
                return tmpbool;
            var antal = StringLib.StringSearch(ClassGroup, 0);
            for (g = 1; g <= antal; g++)
            {
                if (StringLib.StringSearch(ClassGroup, g) == ClassGroupNum)
                {
                    tmpbool = true;
                    return tmpbool;
                }
            }
            return tmpbool;
        }


        /// <summary>
        /// Rebuilds MyVar.ItemList from all test items, keyed by ITEMID; Add throws if two items
        /// share an ID.
        /// </summary>
        private static async Task LoadItemList()
        {
            var dataservice = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataService>();
            MyVar.ItemList.Clear();
            var query = await dataservice.GetTestItemsAsync();
            foreach (var items in query)
            {
                TTestRecord item = default(TTestRecord);
                item.ID = items.ITEMID;
                item.Description = items.DESCRIPTION;
                item.Code = items.CODE;
                item.ExistsInGroup = items.EXISTSINGROUP;
                item.Place = items.PLACE;
                item.ClassGroup = items.CLASSGROUP;
                item.WhereOnVehicle = items.WHEREONVEHICLE;
                item.Reason = items.REASON;
                item.Choice = items.CHOICE;
                item.Faults = items.FAULTS;
                item.FieldTypes = items.FIELDTYPES;
                item.Itemtype = items.ITEMTYPE;
                item.Predefinedfieldid = items.PREDEFINEDFIELDID;
                item.TestMeasurement = items.TESTMEASUREMENT;
                MyVar.ItemList.Add(item.ID, item);
            }
        }

        /// <summary>
        /// Gathers the item IDs of the current product's ten template slots and finds the class
        /// group of the current class group, loading the shared item list if it is empty. It
        /// returns the first item, in template order, whose class groups include that group, whose
        /// predefined field ID matches, and whose item type is 103; it returns -1 when there is
        /// none.
        /// </summary>
        public async Task<int> ActualPredefinedFieldID(int Predefinedfieldid)
        {
            var query =
                await
                    dataservice.GetTestTemplatesAsync(new List<string>()
                    {
                        appControl.CurrentProduct.GUIDTESTSKABELON1,
                        appControl.CurrentProduct.GUIDTESTSKABELON2,
                        appControl.CurrentProduct.GUIDTESTSKABELON3,
                        appControl.CurrentProduct.GUIDTESTSKABELON4,
                        appControl.CurrentProduct.GUIDTESTSKABELON5,
                        appControl.CurrentProduct.GUIDTESTSKABELON6,
                        appControl.CurrentProduct.GUIDTESTSKABELON7,
                        appControl.CurrentProduct.GUIDTESTSKABELON8,
                        appControl.CurrentProduct.GUIDTESTSKABELON9,
                        appControl.CurrentProduct.GUIDTESTSKABELON10
                    });

            var Template = string.Empty;
            var TmpItems = new List<int>();
            var TmpCount = 0;
            foreach (var dummyrecord in query)
            {
                Template = StringLib.StringConvert(dummyrecord.TESTITEMS);
                TmpCount = StringLib.StringSearch(Template, 0);
                for (int i = 1; i <= TmpCount; i++)
                {
                    TmpItems.Add(StringLib.StringSearch(Template, i));
                }
            }
            var GroupIDNum = await LoadClassGroups(MyVar.CurrentClassGroup);
            if (MyVar.ItemList.Count == 0)
            {
                await LoadItemList();
            }
            for (int i = 0; i < TmpItems.Count; i++)
            {
                TTestRecord item;
                if (MyVar.ItemList.TryGetValue(TmpItems[i], out item))
                {
                    if (ClassGroupSearch(StringLib.StringConvert(item.ClassGroup), GroupIDNum))
                        if ((item.Predefinedfieldid == Predefinedfieldid) && (item.Itemtype == 103))
                            return item.ID;
                }
            }

            return -1;
        }

        /// <summary>
        /// The handler is copied to a local first, so it cannot become null between the check and
        /// the call if a subscriber leaves meanwhile.
        /// </summary>
        private void OnFaultsReceived()
        {
            var handler = FaultsReceived;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The body is empty, so debug calls have no output.
        /// </summary>
        private void DebugWriteLine(string message, params object[] args)
        {
        }
        #endregion
    }
}
