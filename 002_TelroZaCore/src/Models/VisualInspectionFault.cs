/*
 * Represents one visual-inspection fault as a row of the SQLite table TEMPFAULT, and as an
 * observable object for the inspection screen. Load fills the stored columns from a
 * FieldValueExtractor. The Attach methods then fill the fault's lists of possible faults, reasons
 * and locations by matching the linked Item's id lists against shared library lists. Some getters
 * give a live selection precedence over the stored id: FaultLevel follows SelectedFault and
 * ReasonId follows SelectedReason. TestMeasurement and GetRowID resolve IDataService through the
 * service locator and block on its async calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommonServiceLocator;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.VisualInspection;
using SQLite;

namespace TelroZa.Core.Models
{
    [Table("TEMPFAULT")]
    public class VisualInspectionFault : VisualInspectionElement, ITransferable, INotifyPropertyChanged, IChangeTracking
    {
        private string comments;
        private int faultLevel;
        private string templateGuid;
        private string faultGuid;
        private VisualInspectionItem item;
        private int itemId;
        private int locationGroupId;
        private int locationItemId;
        private string measurement;
        private int reasonId;
        private FAULTS selectedFault;
        private REASON selectedReason;
        private string testGuid;
        private TestMeasurement testMeasurement;
        private bool isVerfied;
        private int id;
        private readonly object notifyingObjectIsChangedSyncRoot = new object();

        /// <summary>
        /// Comments, Measurement and FaultGuid start as empty strings, so the first read of
        /// FaultGuid generates a fresh id.
        /// </summary>
        public VisualInspectionFault()
        {
            PossibleReasons = new List<REASON>();
            PossibleFaults = new List<FAULTS>();
            PossibleLocationItems = new ObservableCollection<VisualInspectionLocationItem>();
            // Hooking the collection lets each location item added later report its own
            // PropertyChanged to OnNotifiedOfPropertyChanged, so a change to an item's IsSelected
            // reaches this fault.
            PossibleLocationItems.CollectionChanged += PossibleLocationItems_CollectionChanged;
            PossibleLocationGroups = new List<VisualInspectionLocationGroup>();
            Comments = string.Empty;
            Measurement = string.Empty;
            FaultGuid = string.Empty;

            PropertyChanged += this.OnNotifiedOfPropertyChanged;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the collections and defaults exist before
        /// Item is assigned.
        /// </summary>
        public VisualInspectionFault(VisualInspectionItem item) : this()
        {
            Item = item;
            PropertyChanged += this.OnNotifiedOfPropertyChanged;
            PossibleLocationItems.CollectionChanged += PossibleLocationItems_CollectionChanged;
        }

        #region Properties
        [Column("COMMENTS")] public string Comments
        {
            get { return comments; }
            set
            {
                if (comments != value)
                {
                    comments = value;
                    OnPropertyChanged("Comments");
                }
            }
        }

        /// <summary>
        /// When SelectedFault is set, the getter returns that fault's FAULTSID and ignores the
        /// stored value. The setter only updates the backing field and raises no PropertyChanged.
        /// </summary>
        [Column("FAULTLEVEL")] public int FaultLevel
        {
            get { return SelectedFault == null ? faultLevel : SelectedFault.FAULTSID; }
            set
            {
                if (faultLevel != value)
                {
                    faultLevel = value;
                }
            }
        }

        /// <summary>
        /// Reads true whenever the linked Item has fields, even if the stored flag is false.
        /// Reading it therefore needs a non-null Item.
        /// </summary>
        [Ignore] public override bool IsVerified
        {
            get { return isVerfied || Item.HasFields; }
            set
            {
                if (isVerfied != value)
                {
                    isVerfied = value;
                    OnPropertyChanged("IsVerified");
                }
            }
        }

        [Column("GUID")] public string TemplateGuid
        {
            get { return templateGuid; }
            set
            {
                if (templateGuid != value)
                {
                    templateGuid = value;
                }
            }
        }

        /// <summary>
        /// The three upper-case properties are mapped columns stored as given, with no change
        /// notification.
        /// </summary>
        [Column("IMAGEINDEX")] public int IMAGEINDEX { get; set; }
        [Column("LENGTHCOM")] public int LENGTHCOM { get; set; }
        [Column("LENGTHMEA")] public int LENGTHMEA { get; set; }

        /// <summary>
        /// On first read of an empty value the getter creates an upper-case GUID wrapped in braces,
        /// such as "{0A1B...}". That is 36 characters plus 2 braces, which is the 38 characters
        /// Load reads for this column.
        /// </summary>
        [Column("GUIDFAULTLOG")]
        public string FaultGuid
        {
            get
            {
                if (string.IsNullOrEmpty(faultGuid))
                {
                    faultGuid = $"{{{Guid.NewGuid()}}}".ToUpper();
                }

                return faultGuid;
            }
            set
            {
                if (faultGuid != value)
                {
                    faultGuid = value;
                }
            }
        }

        /// <summary>
        /// Reading ID while it is 0 throws, so an unsaved fault must not have ID read. Use
        /// Persistent to test for that case.
        /// </summary>
        [PrimaryKey]
        [Column("ID")]
        public int ID
        {
            get
            {
                if (id == 0)
                {
                    throw new Exception("ID = 0 error");
                }
                return id;
            }
            set { id = value; }
        }

        /// <summary>
        /// Reads the backing field directly, so it can test for an unsaved fault without triggering
        /// the exception in ID.
        /// </summary>
        public bool Persistent => id > 0;

        /// <summary>
        /// Runs the async row-id lookup on a pool thread and blocks with Wait until it finishes.
        /// The result is 0 if the service yields 0.
        /// </summary>
        private int GetRowID()
        {
            var rowid = 0;
            var dataService = ServiceLocator.Current.GetInstance<IDataService>();
            System.Threading.Tasks.Task.Run(async () =>
            {
                rowid = await dataService.GetRowIDAsync(this);
            }).Wait();
            return rowid;
        }

        [Ignore] public bool HasLocationGroups => PossibleLocationGroups.Count > 0;
        [Ignore] public bool HasLocationItems => PossibleLocationItems.Count > 0;
        [Ignore] public bool HasLocations => PossibleLocationGroups.Count > 0 || PossibleLocationItems.Count > 0;

        /// <summary>
        /// True only when an Item is linked and its TestMeasurementID is positive; this gates the
        /// lazy load in TestMeasurement.
        /// </summary>
        [Ignore]
        public bool HasTestMeasurement
        {
            get
            {
                if (Item != null && Item.TestMeasurementID > 0)
                {
                    return true;
                }
                return false;
            }
        }

        [Ignore]
        public VisualInspectionItem Item
        {
            get { return item; }
            set
            {
                if (item != value)
                {
                    item = value;
                }
            }
        }

        /// <summary>
        /// With an Item linked, this returns Item.ID; the stored itemId is only used while Item is
        /// null, such as right after Load.
        /// </summary>
        [Column("TESTITEMID")] public int ItemId
        {
            get { return Item == null ? itemId : Item.ID; }
            set
            {
                if (itemId != value)
                {
                    itemId = value;
                }
            }
        }

        [Column("WHEREGRP")] public int LocationGroupId
        {
            get { return locationGroupId; }
            set
            {
                if (locationGroupId != value)
                {
                    locationGroupId = value;
                    OnPropertyChanged("LocationGroupId");
                }
            }
        }

        [Column("WHEREITEM")] public int LocationItemId
        {
            get { return locationItemId; }
            set
            {
                if (locationItemId != value)
                {
                    locationItemId = value;
                    OnPropertyChanged("LocationItemId");
                }
            }
        }

        [Column("MEASUREMENT")]
        public string Measurement
        {
            get { return measurement; }
            set
            {
                if (measurement != value)
                {
                    measurement = value;
                    OnPropertyChanged("Measurement");
                }
            }
        }

        /// <summary>
        /// Picks a validation pattern from the test measurement's field type, so it needs
        /// TestMeasurement to be non-null. Numeric and decimal types use the shared StringLib
        /// patterns; alphanumeric and every other type use a word-characters-only pattern.
        /// </summary>
        [Ignore]
        public string MeasurementFieldRegex
        {
            get
            {
                switch ((FieldType) TestMeasurement.FieldType)
                {
                    case FieldType.NumText:
                        return NoDecimalPointRegex;
                    case FieldType.DecimalText:
                        return OnlyOneDecimalPointRegex;
                    case FieldType.AlfaText:
                        return "/^\\w+$/";
                    default:
                        return "/^\\w+$/";
                }
            }
        }

        /// <summary>
        /// Reads come from the linked Item, while writes go to the base class. A value set here is
        /// therefore not what a later read returns.
        /// </summary>
        [Ignore]
        public override string Name
        {
            get { return Item.Name; }
            set { base.Name = value; }
        }

        [Ignore] public List<FAULTS> PossibleFaults { get; private set; }

        [Ignore] public List<VisualInspectionLocationGroup> PossibleLocationGroups { get; private set; }

        [Ignore] public ObservableCollection<VisualInspectionLocationItem> PossibleLocationItems { get; private set; }

        /// <summary>
        /// The getter joins the ids of the selected location items in ascending order, each with a
        /// leading semicolon. For example, selected ids 7 and 3 give ";3;7". SQLite maps private
        /// properties only if told to, and this one is also marked Ignore.
        /// </summary>
        [Ignore]
        private string LocationItems
        {
            get
            {
                var selected = "";
                foreach (var location in PossibleLocationItems.Where(l => l.IsSelected).OrderBy(l => l.ID).ToList())
                {
                    selected += $";{location.ID}";
                }
                return selected;
            }
            set
            {
                var locationItemsIds = value.Split(';').ToList();

                foreach (var item in locationItemsIds)
                {
                    int.TryParse(item, out var cur_id);
                }
            }
        }

        [Ignore] public List<REASON> PossibleReasons { get; private set; }

        /// <summary>
        /// Like FaultLevel, this returns SelectedReason.UNIQUEID once a reason is selected, and the
        /// stored reasonId only before that.
        /// </summary>
        [Column("REASON")] public int ReasonId
        {
            get { return SelectedReason == null ? reasonId : SelectedReason.UNIQUEID; }
            set
            {
                if (reasonId != value)
                {
                    reasonId = value;
                }
            }
        }

        /// <summary>
        /// Always true for a fault, overriding the base element's value.
        /// </summary>
        [Ignore] public override bool RectangleIcon => true;

        [Ignore]
        public FAULTS SelectedFault
        {
            get { return selectedFault; }
            set
            {
                if (selectedFault != value)
                {
                    selectedFault = value;
                    OnPropertyChanged("SelectedFault");
                }
            }
        }

        /// <summary>
        /// Location items take priority over groups. When items exist, only selected item ids are
        /// returned, even if that list is empty. When neither exists the list is a single 0. For
        /// example, groups 2 and 5 with only 5 selected and no items give [5].
        /// </summary>
        [Ignore]
        public List<int> SelectedLocationIds
        {
            get
            {
                var selected = new List<int>();

                if (HasLocationItems)
                {
                    foreach (var item in PossibleLocationItems.Where(i => i.IsSelected == true))
                    {
                        selected.Add(item.ID);
                    }
                }
                else if (HasLocationGroups)
                {
                    foreach (var group in PossibleLocationGroups.Where(i => i.IsSelected == true))
                    {
                        selected.Add(group.ID);
                    }
                }
                else
                {
                    selected.Add(0);
                }

                return selected;
            }
        }

        [Ignore]
        public REASON SelectedReason
        {
            get { return selectedReason; }
            set
            {
                if (selectedReason != value)
                {
                    selectedReason = value;
                    OnPropertyChanged("SelectedReason");
                }
            }
        }

        [Column("TESTGUID")] public string TestGuid
        {
            get { return testGuid; }
            set
            {
                if (testGuid != value)
                {
                    testGuid = value;
                }
            }
        }

        /// <summary>
        /// Has no Column or Ignore attribute, so SQLite-net maps it under its property name.
        /// </summary>
        public byte[] Image1 { get; set; }


        /// <summary>
        /// Loaded once through the data service and cached in the field, blocking on the async
        /// call. While HasTestMeasurement is false the getter returns null, and it tries again on
        /// each read.
        /// </summary>
        [Ignore]
        public TestMeasurement TestMeasurement
        {
            get
            {
                if (testMeasurement == null)
                {
                    if (HasTestMeasurement && HasTestMeasurement)
                    {
                        var dataService = ServiceLocator.Current.GetInstance<IDataService>();
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            var TestMeasurement = await dataService.GetTestMeasurementAsync(Item.TestMeasurementID);
                            testMeasurement = TestMeasurement;
                        }).Wait();
                    }
                }
                return testMeasurement;
            }
        }

        [Ignore] private string NoDecimalPointRegex => StringLib.NoDecimalPointRegex;
        [Ignore] private string OnlyOneDecimalPointRegex => StringLib.OnlyOneDecimalPointRegex;
        #endregion

        /// <summary>
        /// Rebuilds PossibleFaults in the order of Item.PossibleFaultsIds. Ids with no match in the
        /// library list are skipped, and SingleOrDefault throws if the library holds two faults
        /// with the same FAULTSID.
        /// </summary>
        public void AttachFaults(List<FAULTS> faults)
        {
            PossibleFaults.Clear();

            foreach (var faultId in Item.PossibleFaultsIds)
            {
                var PossibleFaultFromLib = faults.SingleOrDefault(f => f.FAULTSID == faultId);

                if (PossibleFaultFromLib != null)
                {
                    PossibleFaults.Add(PossibleFaultFromLib);
                }
            }
        }

        /// <summary>
        /// Every fault element reports that it has faults.
        /// </summary>
        public override bool HasFaults()
        {
            return true;
        }

        /// <summary>
        /// Casts the selected fault's SYMBOL to the FaultLevel enum, so SelectedFault must be set
        /// before this is called.
        /// </summary>
        public override FaultLevel GetFaultLevel()
        {
            return (FaultLevel)SelectedFault.SYMBOL;
        }

        /// <summary>
        /// Both lists are cleared first, so repeated calls do not accumulate entries.
        /// </summary>
        public void AttachLocations(IEnumerable<Location> locationGroups, IEnumerable<LocationItem> locationItems)
        {
            PossibleLocationItems.Clear();
            PossibleLocationGroups.Clear();

            var numOfpossibleLocationsIds = Item.PossibleLocationsIds.Count;
            foreach (var locationGroupId in Item.PossibleLocationsIds)
            {
                var locationGroup = locationGroups.FirstOrDefault(lg => lg.UNIQUEID == locationGroupId);
                // Only groups with an empty SKABELONITEMS become selectable groups; ids with no
                // matching group are ignored.
                if (locationGroup != null && string.IsNullOrEmpty(locationGroup.SKABELONITEMS))
                {
                    PossibleLocationGroups.Add(new VisualInspectionLocationGroup(locationGroup));
                }
            }
            // Location items are used only as a fallback, when no group qualified. They come from
            // the group named by the last id in Item.PossibleLocationsIds. For example, with ids
            // [4, 9] and neither group qualifying, the items whose LocationGroupId is 9 are
            // listed.
            if (PossibleLocationGroups.Count == 0 && numOfpossibleLocationsIds > 0)
            {
                var tempLocationItems = locationItems.Where(l => l.LocationGroupId == Item.PossibleLocationsIds[numOfpossibleLocationsIds - 1]);

                foreach (var item in tempLocationItems)
                {
                    PossibleLocationItems.Add(new VisualInspectionLocationItem(item));
                }
            }
        }

        /// <summary>
        /// The REASON objects are shared with the caller and added here by reference. Clearing
        /// IsSelected on the whole library list first means no reason arrives already selected.
        /// </summary>
        public void AttachReasons(List<REASON> reasons)
        {
            foreach (var reason in reasons)
            {
                reason.IsSelected = false;
            }

            PossibleReasons.Clear();

            // Keeps the order of Item.PossibleReasonsIds. Unknown ids are skipped, and duplicate
            // UNIQUEIDs in the library make SingleOrDefault throw.
            foreach (var reasonId in Item.PossibleReasonsIds)
            {
                var PossibleReasonFromLib = reasons.SingleOrDefault(r => r.UNIQUEID == reasonId);

                if (PossibleReasonFromLib != null)
                {
                    PossibleReasons.Add(PossibleReasonFromLib);
                }
            }
        }

        /// <summary>
        /// Merges two VisualInspectionFault into one. Before merging both VisualInspectionFaults need to have the same 'GUIDFAULTLOG'.
        /// After merge the location of the given fault is also selected in the current fault's possible locations.
        /// </summary>
        /// <param name="fault"></param>
        public void MergeWith(VisualInspectionFault fault)
        {
            if (FaultGuid != fault.FaultGuid)
            {
                throw new Exception("Faults need to have the same GUIDFAULTLOG!");
            }

            // A fault at the same item and group adds nothing, so the method returns before the
            // location check. This is why a fault without locations can still merge with an
            // identical one.
            if (LocationItemId == fault.LocationItemId && LocationGroupId == fault.LocationGroupId)
            {
                return;
            }

            if (!HasLocations)
            {
                throw new Exception("Current fault does not have locations");
            }

            // The item must match on both its own id and its group id. The group lookup below is
            // independent, so either, both or neither may end up selected, and no match is not an
            // error.
            var locationItem = PossibleLocationItems.SingleOrDefault(l => l.ID == fault.LocationItemId && l.LocationGroupId == fault.LocationGroupId);
            if (locationItem != null)
            {
                locationItem.IsSelected = true;
            }

            var locationGroup = PossibleLocationGroups.SingleOrDefault(l => l.ID == fault.LocationGroupId);
            if (locationGroup != null)
            {
                locationGroup.IsSelected = true;
            }
        }

        /// <summary>
        /// Produces a comma-separated line of the template, test and fault guids, the item id, and
        /// then the base element's text.
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", TemplateGuid, TestGuid, FaultGuid, ItemId, base.ToString());
        }

        /// <summary>
        /// Keeps subscriptions in step with the collection: added items are hooked and removed
        /// items unhooked, as reported in NewItems and OldItems.
        /// </summary>
        private void PossibleLocationItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (VisualInspectionLocationItem item in e.NewItems)
                {
                    item.PropertyChanged += this.OnNotifiedOfPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (VisualInspectionLocationItem item in e.OldItems)
                {
                    item.PropertyChanged -= this.OnNotifiedOfPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Reads only if the extractor reports more data for 54, and otherwise leaves the fault
        /// unchanged. The field order is fixed and must match the source layout: skip 2, then the
        /// item, fault level, group, location item and reason, and then two lengths.
        /// </summary>
        public void Load(FieldValueExtractor oExtractor)
        {
            if (oExtractor.MoreData(54))
            {
                oExtractor.Skip(2);
                // The two guids come from values held by the extractor for the whole source, not
                // from this record's data.
                TemplateGuid = (string)oExtractor.GetGlobalValue(FaultFieldValueExtractor.TEMPLATEGUID_PROPERTY);
                TestGuid = (string)oExtractor.GetGlobalValue(FieldValueExtractor.TESTGUID_PROPERTY);
                ItemId = oExtractor.ExtractInt(2);
                FaultLevel = oExtractor.ExtractInt(2);
                LocationGroupId = oExtractor.ExtractInt(2);
                LocationItemId = oExtractor.ExtractInt(2);
                ReasonId = oExtractor.ExtractInt(2);
                // These two values are the lengths of the comment and measurement strings read at
                // the end. For example, num = 5 makes Comments exactly the next 5 characters.
                int num = oExtractor.ExtractInt(2);
                int num2 = oExtractor.ExtractInt(2);
                // A braced GUID is 38 characters, the same format the FaultGuid getter generates.
                FaultGuid = oExtractor.ExtractString(38);
                Comments = oExtractor.ExtractString(num);
                Measurement = oExtractor.ExtractString(num2);
            }
        }
    }
}
