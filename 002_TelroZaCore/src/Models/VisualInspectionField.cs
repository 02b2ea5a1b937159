/*
 * Maps one visual inspection field of a test to the SQLite table TEMPFIELD and presents it to the
 * UI. An attached template Item, which is not stored, supplies the ID, field type, name and
 * predefined ID; stored values take over when no Item is attached or a value was set explicitly.
 * The dropdown properties keep the selection, DropDownId and Data in step.
 */
namespace TelroZa.Core.Models
{
    using SQLite;
    using System.Collections.Generic;
    using System.Linq;
    using VisualInspection;

    [Table("TEMPFIELD")]
    public class VisualInspectionField : VisualInspectionElement
    {
        private bool isVerfied;
        private int testItemId;
        private int fieldType;
        private int truefieldType;
        private string data;

        // For Dropdowns combobox
        private IEnumerable<FieldTypeItems> dropDownItems;

        private FieldTypeItems selectedDropDownItem;

        public VisualInspectionField()
        {
            Comments = string.Empty;
            // Going through the setter leaves the list non-null for the index property; with
            // DropDownId still 0, no lookup runs.
            DropDownItems = new List<FieldTypeItems>();
        }

        public VisualInspectionField(VisualInspectionItem item) : this()
        {
            Item = item;
        }

        /// <summary>
        /// Not persisted, so it has to be attached after loading; Name, PredefinedFieldId and
        /// TrueFieldType with no stored value dereference it.
        /// </summary>
        [Ignore]
        public VisualInspectionItem Item { get; set; }

        [Column(nameof(IsVerified))]
        public override bool IsVerified
        {
            get
            {
                return isVerfied;
            }

            set
            {
                if (isVerfied != value)
                {
                    isVerfied = value;
                    OnPropertyChanged(nameof(IsVerified));
                }
            }
        }

        /// <summary>
        /// GUID, TESTGUID and TESTITEMID together form the unique index VIFieldIdx, allowing one
        /// row per template, test and item.
        /// </summary>
        [Column("GUID")]
        [Indexed(Name = "VIFieldIdx", Unique = true, Order = 1)]
        public string TemplateGuid { get; set; }

        [Column("TESTGUID")]
        [Indexed(Name = "VIFieldIdx", Unique = true, Order = 2)]
        public string TestGuid { get; set; }

        [Column("COMMENTS")]
        public string Comments { get; set; }

        [Column("LENGTHCOM")]
        public int CommentsLength
        {
            get { return (Comments ?? string.Empty).Length; }
        }

        [Column("TESTITEMID")]
        [Indexed(Name = "VIFieldIdx", Unique = true, Order = 3)]
        public int TestItemId
        {
            get
            {
                // An attached Item's ID wins; the stored value is used only while no Item is
                // attached.
                return Item != null ? Item.ID : this.testItemId;
            }
            set
            {
                this.testItemId = value;
            }
        }

        [Column("FIELDTYPE")]
        public int FieldType
        {
            // With nothing set (0) the Item's type is returned; once a nonzero type is set, that
            // stored value is returned even with an Item attached.
            get
            {
                // For the slightly-different-physical-printed-report-layouts, the template item type is always 100. This
                // check is used to store the actual item type in the database.
                return Item != null && this.fieldType == 0 ? (int)Item.FieldType : this.fieldType;
            }
            set
            {
                this.fieldType = value;
            }
        }

        [Ignore]
        public int TrueFieldType
        {
            get
            {
                // Zero or negative stored values fall back to the Item's field type.
                return (this.truefieldType > 0 ? this.truefieldType : (int)Item.FieldType);
            }
            set
            {
                truefieldType = value;
            }
        }

        [Column("FIELDTYPEID")]
        public int FieldTypeId { get; set; }

        [Column("DROPDOWNID")]
        public int DropDownId { get; set; }

        [Column("DATA")]
        public string Data {
            get
            {
                return data;
            }
            set {
                data = value;
                OnPropertyChanged("Data");
            }
        }

        [Ignore]
        public override string Name
        {
            get
            {
                // Reads from Item while the setter writes base.Name, so an assigned name is not
                // what this getter returns.
                return Item.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [Ignore]
        public string Name2
        {
            get
            {
                // An item of type 103 with predefined field 65 gives 65 + (103 - 100) * 1000 =
                // 3065 and shows the label "in miles".
                if (PredefinedFieldId == 3065)
                    return "in miles";

                return string.Empty;
            }
        }

        [Ignore]
        public int PredefinedFieldId
        {
            get
            {
                return Item.PredefinedFieldId + (((int)Item.ItemType - 100) * 1000);
            }
        }

        /// <summary>
        /// Dropdown Menu in Mobile Interface
        /// </summary>
        [Ignore]
        public IEnumerable<FieldTypeItems> DropDownItems
        {
            get
            {
                return dropDownItems;
            }

            set
            {
                this.dropDownItems = value;
                // A DropDownId loaded earlier reselects its item here, so it must be set before
                // the list, and with a nonzero ID the list must not be null. No match yields a
                // null selection.
                if (DropDownId != 0)
                {
                    this.SelectedDropDownItem = this.dropDownItems.FirstOrDefault(i => i.FAULTITEMID == DropDownId);
                }
            }
        }

        /// <summary>
        /// Either store the id of selected item in DB or the Description
        /// </summary>
        [Ignore]
        public  FieldTypeItems SelectedDropDownItem
        {
            get
            {
                return selectedDropDownItem;
            }

            set
            {
                selectedDropDownItem = value;

                // Null only clears the selection; DropDownId and Data keep their old values.
                if (value != null)
                {
                    DropDownId = SelectedDropDownItem.FAULTITEMID;

                    Data = SelectedDropDownItem.DESCRIPTION;
                }
            }
        }

        /// <summary>
        /// Get/Set the index of selected item form the list
        /// </summary>
        [Ignore]
        public int SelectedDropDownItemIndex
        {
            get
            {
                if (SelectedDropDownItem == null)
                {
                    return -1;
                }
                else
                {
                    // Linear search by FAULTITEMID; the first match's index is returned, or -1 if
                    // the item is no longer in the list.
                    for (int i = 0; i < dropDownItems.Count(); i++)
                    {
                        if (dropDownItems.ElementAt(i).FAULTITEMID == SelectedDropDownItem.FAULTITEMID)
                        {
                            return i;
                        }
                    }
                    return -1;
                }
            }
            set
            {
                // An in-range index stores the item's CODE in Data, overriding the DESCRIPTION the
                // selection setter wrote, unless CODE is empty. Any other index clears the
                // selection and DropDownId but keeps Data.
                if (value < dropDownItems.Count() && value >= 0)
                {
                    SelectedDropDownItem = dropDownItems.ElementAt(value);
                    DropDownId = SelectedDropDownItem.FAULTITEMID;
                    if (SelectedDropDownItem.CODE != string.Empty)
                    {
                        Data = SelectedDropDownItem.CODE;
                    }
                    else
                    {
                        Data = SelectedDropDownItem.DESCRIPTION;
                    }
                }
                else
                {
                    SelectedDropDownItem = null;
                    DropDownId = 0;
                }
                OnPropertyChanged("SelectedDropDownItemIndex");
            }
        }

        public override string ToString()
        {
            // Uses the raw stored field type and item ID, not the Item-derived values.
            return string.Join(",", new object[] { TemplateGuid, TestGuid, Data, fieldType, testItemId });
        }

        [Ignore]
        public override bool RectangleIcon
        {
            get
            {
                return true;
            }
        }

        public VisualInspectionField Clone()
        {
            // Copies display and entry values only. The list is set before the index so the index
            // resolves against it, and Data comes after the index so the source's Data wins over
            // what the index setter wrote. GUIDs, Item and IDs are not copied.
            var retval = new VisualInspectionField
            {
                Name = Name,
                Items = Items,
                DropDownItems = DropDownItems,
                SelectedDropDownItemIndex = SelectedDropDownItemIndex,
                Data = Data,
                Comments = Comments
            };
            return retval;
        }
    }
}
