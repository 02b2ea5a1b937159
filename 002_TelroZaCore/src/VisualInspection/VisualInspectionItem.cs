/*
 * Wraps a TESTITEM record as an element of the inspection tree, reading ID, place, type and ID
 * lists from the record. The verified state lives in a VisualInspectionField cached in viField,
 * which is reused only while it matches this item and the current test's template and test GUIDs.
 * If it does not match, the cache is dropped and DataField rebuilds it through CreateField, which
 * searches in-memory fields, then stored temp fields, then makes a new field, and loads its value.
 * SaveAttachedFieldChanges writes the cached field back through the data service. Child Items hold
 * either faults or fields, told apart by the type of the first child.
 */
using System.Threading.Tasks;
using CommonServiceLocator;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using SQLite;
using System.Linq;
using System.Collections.Generic;

namespace TelroZa.Core.VisualInspection
{
    /// <summary>
    /// Numeric field type codes; the FieldType property casts the value StringLib.StringSearch
    /// returns at index 1 of FIELDTYPES to this enum, so a number outside these members still casts
    /// without error.
    /// </summary>
    public enum FieldType
    {
        Unknown = 0,
        Text = 1,
        OnOff = 2,
        IDLevel = 3,
        IDLocation = 4,
        CurrentMeasurement = 5,
        IDReason = 6,
        StatusOK = 7,
        OnOff_legacy = 8,
        IDReasonNo = 9,
        IDReasonQuery = 10,
        IDLevelNo = 11,
        NoCheck = 12
    }

    public class VisualInspectionItem : VisualInspectionElement
    {
        /// <summary>
        /// Resolved from CurrentTest on each check, so changing the current test makes a cached
        /// field stale.
        /// </summary>
        private readonly ITAppControl appControl;
        private readonly IDataService dataService;
        /// <summary>
        /// Cached data field for this item; null until DataField or CreateField fills it, and reset
        /// to null when it no longer matches the current test.
        /// </summary>
        private VisualInspectionField viField;

        /// <summary>
        /// Chains to the private constructor for the services, then stores the record that every
        /// record-backed property reads.
        /// </summary>
        public VisualInspectionItem(TESTITEM testItem, ITAppControl appControl) : this(appControl) {
            ItemBehind = testItem;
        }

        /// <summary>
        /// Defaults to true, so these items report a rectangle icon while the base element always
        /// reports false.
        /// </summary>
        private bool rectangleItem = true;

        /// <summary>
        /// Private constructor setting up the app control and the data service
        /// </summary>
        private VisualInspectionItem(ITAppControl appControl) {
            this.appControl = appControl;
            // Resolved once at construction, so IDataService must be registered before any item is
            // created.
            dataService = ServiceLocator.Current.GetInstance<IDataService>();
        }
        
        /// <summary>
        /// Field type as enum
        /// </summary>
        public FieldType FieldType => (FieldType) StringLib.StringSearch(StringLib.StringConvert(ItemBehind.FIELDTYPES), 1);
        
        [IgnoreAttribute]
        public override bool IsVerified {
            get {
                // The cached field counts only if it has this item's ID and the current test's
                // template and test GUIDs; otherwise it is discarded.
                if (viField != null && viField.TestItemId == ID &&
                    viField.TemplateGuid == appControl.CurrentTest.TESTSKABELONID &&
                    viField.TestGuid == appControl.CurrentTest.GUID)
                {
                    return viField.IsVerified;
                }

                // If some errors is found, remove and set up a new data field
                viField = null;

                // DataField rebuilds and loads the field synchronously when the cache was cleared.
                return DataField.IsVerified;
            }
            set {
                // Uses the same match rule as the getter, so a stale field is never written.
                if (viField != null && viField.TestItemId == ID &&
                    viField.TemplateGuid == appControl.CurrentTest.TESTSKABELONID &&
                    viField.TestGuid == appControl.CurrentTest.GUID)
                {
                    viField.IsVerified = value;
                }
                else {
                    viField = null;
                    DataField.IsVerified = value;
                }

                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Save the changes made for the connected field for this item to the db
        /// </summary>
        public async Task SaveAttachedFieldChanges()
        {
            // Nothing is saved if the field was never loaded or has not been marked changed.
            if (viField != null && viField.IsChanged)
                await dataService.AddVisualInspectionFieldAsync(viField);
        }

        private async Task CreateField() {
            // Lookup order: fields already held by appControl.VisualInspection, then temp fields
            // from the data service, then a new field bound to this item.
            viField = appControl.VisualInspection.Fields.FirstOrDefault(f =>
                f.TestItemId == ID && f.TemplateGuid == appControl.CurrentTest.TESTSKABELONID &&
                f.TestGuid == appControl.CurrentTest.GUID);
            if (viField == null) {
                viField = (await dataService.GetTempFieldsAsync(ID, appControl.CurrentTest.TESTSKABELONID,
                    appControl.CurrentTest.GUID)).FirstOrDefault();
            }
            if (viField == null) {
                viField = new VisualInspectionField(this);
            }
            else {
                // A field found in memory or storage gets this item as its back-reference only if
                // it has none.
                if (viField.Item == null)
                    viField.Item = this;
            }

            // The GUIDs are stamped after lookup, so the match checks in IsVerified pass for this
            // field afterwards.
            viField.TemplateGuid = appControl.CurrentTest.TESTSKABELONID;
            viField.TestGuid = appControl.CurrentTest.GUID;

            // The value is loaded only after the GUIDs are set.
            await appControl.VisualInspection.LoadFieldValue(viField);
        }

        /// <summary>
        /// Returns whether or not the item (testitem) has faults
        /// </summary>
        /// <returns>true if there is faults related to this item. If not - false</returns>
        public bool HasFaults => Items != null && Items.Count > 0 && Items[0].GetType() == typeof(VisualInspectionFault);

        /// <summary>
        /// Clear all faults the item has
        /// </summary>
        public void ClearFaults()
        {
            // Clears only when the first child is a fault, so a list of fields is left untouched.
            if (HasFaults)
                Items.Clear();            
        }

        /// <summary>
        /// Judges the whole list by the exact runtime type of the first child; a subclass of
        /// VisualInspectionField would not count.
        /// </summary>
        public bool HasFields => Items != null && Items.Count > 0 && Items[0].GetType() == typeof(VisualInspectionField);

        /// <summary>
        /// Read-only override, so the ID of -1 set by the base constructor is not what this
        /// returns.
        /// </summary>
        public override int ID => ItemBehind.ITEMID;

        public ItemType ItemType => (ItemType) ItemBehind.ITEMTYPE;

        public override string Name {
            get
            {
                var name = ItemBehind.DESCRIPTION;
                // A description of "-" is replaced by the description of the group named in
                // EXISTSINGROUP, or by a padded dash when no group matches.
                if (name == "-") {
                    var tg = appControl.VisualInspection.TestGroupList.Where(tg => tg.GROUPID == ItemBehind.EXISTSINGROUP)
                            .FirstOrDefault();
                    if (tg != null)
                        name = tg.DESCRIPTION;
                    else
                        name = "     -     ";
                }

                return name;
            }
        }

        /// <summary>
        /// Blocks the calling thread until CreateField completes, then returns the cached field.
        /// </summary>
        public VisualInspectionField DataField {
            get {
                if (viField == null) {
                    Task.Run(async () => { await CreateField(); }).Wait();
                }

                return viField;
            }
        }
        
        public VisualInspectionItem Self => this;

        public override int Place => ItemBehind.PLACE;
        
        /// <summary>
        /// Each read parses FAULTS into a new list, so changes to the returned list are not kept.
        /// </summary>
        public List<int> PossibleFaultsIds {
            get {
                var possibleFaultsIds = new List<int>();
                StringLib.StringToIDList(ref possibleFaultsIds, ItemBehind.FAULTS);
                return possibleFaultsIds; 
            }
        }

        public List<int> PossibleLocationsIds {
            get {
                var possibleLocationsIds = new List<int>();
                StringLib.StringToIDList(ref possibleLocationsIds, ItemBehind.WHEREONVEHICLE);
                return possibleLocationsIds;
            }
        }

        public List<int> PossibleReasonsIds {
            get {
                var possibleReasons = new List<int>();
                StringLib.StringToIDList(ref possibleReasons, ItemBehind.REASON);
                return possibleReasons;
            }
        }

        public int PredefinedFieldId => ItemBehind.PREDEFINEDFIELDID;

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public override bool RectangleIcon {
            get => rectangleItem;
            set {
                if (rectangleItem != value) {
                    rectangleItem = value;
                    OnPropertyChanged();
                }
            }
        }

        public int TestMeasurementID => ItemBehind.TESTMEASUREMENT;

        /// <summary>
        /// The item that handles the databse until to/from
        /// </summary>
        private TESTITEM ItemBehind { get; set; }

    }
}
