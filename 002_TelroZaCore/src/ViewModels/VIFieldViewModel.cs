/*
 * Edits the data field of the current visual-inspection item. InitializeViewModelAsync takes the
 * item's DataField, notes its trimmed original text and dropdown selection, and keeps a clone for
 * Cancel. The field type chooses which editor is visible. The typed properties convert between the
 * bound control and the string Data, which holds "T" or "F" for checkboxes and DateTime ticks for
 * dates. For predefined field 3065 the user can switch between km and miles, which converts the
 * stored integer. Save runs ValidateData and hands the field to the global CoreControl app
 * control, while Cancel writes the clone's values back.
 */
namespace TelroZa.Core.ViewModels
{
    using TelroZa.Core.AppControl.Interfaces;
    using TelroZa.Core.Helpers;
    using TelroZa.Core.Interfaces;
    using TelroZa.Core.Models;
    using TelroZa.Core.Services.Interfaces;
    using TelroZa.Core.VisualInspection;
    using TelroZa.Core.ViewModels.Interfaces;
    using FieldType = TelroZa.Core.FieldType;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    public class VIFieldViewModel : ViewModelBaseCommunication, IVIFieldViewModel
    {
        private ITAppControl appControl;
        private IDataService dataService;
        private IToolbarService toolBarService;
        /// <summary>
        /// The live field, edited in place; every change made through the properties goes straight
        /// into it.
        /// </summary>
        private VisualInspectionField viField = null;
        /// <summary>
        /// Clone taken at load and read only by restoreField on cancel.
        /// </summary>
        private VisualInspectionField orgField = null;
        /// <summary>
        /// Original Data with trailing whitespace removed, read through OrgValueIsZero.
        /// </summary>
        private string OrgValue = "";
        /// <summary>
        /// Kilometres per mile.
        /// </summary>
        private const double MilesToKm = 1.609344;

        public VIFieldViewModel(IDataService dataService,
                              ITAppControl appcontrol,
                              ISettingsMenuHandler settingsMenuHandler,
                              IToolbarService toolBarService)
                              : base(settingsMenuHandler)
        {
            this.dataService = dataService;
            this.toolBarService = toolBarService;
            this.SaveAndExitCommand = new RelayCommand(this.ExecuteSaveAndExitCommand, this.CanExecuteSaveAndExitCommand);
            this.CancelCommand = new RelayCommand(this.ExecuteCancelCommand, this.CanExecuteCancelCommand);
            
            // InitializeViewModelAsync contains no await, so it runs to completion before the
            // constructor returns and the field is loaded by then.
            InitializeViewModelAsync(appcontrol);
        }
        public bool BoolData
        {
            get
            {
                try
                {
                    // Only "T", in either case, reads as true; null Data or any exception reads as
                    // false.
                    return (this.viField.Data?.ToString().ToUpper() == "T") ? true : false;
                }
                catch
                {
                    return false;
                }
            }

            set
            {
                // The checkbox state is stored as "T" or "F".
                string data = value ? "T" : "F";
                if (!this.viField.Data.Equals(data))
                {
                    this.viField.Data = data;
                    this.OnPropertyChanged("BoolData");
                }
            }
        }

        public ICommand CancelCommand { get; internal set; }

        public string CancelText
        {
            get
            {
                return Translate("_Cancel");
            }
        }

        public string Comments
        {
            get
            {
                return viField?.Comments;
            }
            set
            {
                if (this.viField != null && this.viField.Comments != value)
                {
                    this.viField.Comments = value;
                    this.OnPropertyChanged("Comments");
                }
            }
        }

        public string CommentsLabel
        {
            get
            {
                return Translate("_Comments");
            }
        }

        public string Data
        {
            get
            {
                return viField?.Data;
            }
            set
            {
                if (this.viField != null && this.viField.Data != value)
                {
                    this.viField.Data = value;
                    this.OnPropertyChanged("Data");
                    // In an editable dropdown, text that no longer equals the selected item's
                    // DESCRIPTION clears the selection to -1, so the field then holds free text.
                    if (this.viField.FieldType == (int)FieldType.DropDownEdit && 
                        this.viField.SelectedDropDownItemIndex >= 0 &&
                        viField.DropDownItems.ElementAt(viField.SelectedDropDownItemIndex).DESCRIPTION != this.viField.Data)
                    {
                        this.SelectedDropDownIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Called on each text edit with the new text; returns true only when
        /// StringLib.FirstCharToUpper changed the text, and value then carries the new text back
        /// for the caller to show. If the text departs from the selected item of an editable
        /// dropdown, the selection is cleared and nothing else happens. Otherwise non-empty text is
        /// matched case-insensitively against each item's ToString: a match selects that item and
        /// no match clears the index. Empty text changes nothing and returns false.
        /// </summary>
        public bool OnDataTextChange(ref string value)
        {
            bool result = false;
            if (this.viField.FieldType == (int)FieldType.DropDownEdit &&
                        this.viField.SelectedDropDownItemIndex >= 0 &&
                        viField.DropDownItems.ElementAt(viField.SelectedDropDownItemIndex).DESCRIPTION != value)
            {
                this.SelectedDropDownIndex = -1;
            }
            else if (value != "")
            {
                string Newvalue;
                Newvalue = StringLib.FirstCharToUpper(value);
                result = (Newvalue != value);
                value = Newvalue;
                var item = (from f in viField.DropDownItems
                            where f.ToString().ToUpper() == Newvalue.ToUpper()
                            select f).FirstOrDefault();
                if (item != null)
                {
                    this.SelectedItem = item;
                }
                else
                {
                    this.SelectedDropDownIndex = -1;
                }
            }
            return result;
        }

        public DateTimeOffset ADateTimeOffset
        {
            get
            {
                long ticks;
                var data = DateTime.Now;
                // Data holds DateTime ticks as text; text that does not parse as a long leaves the
                // current time.
                if (long.TryParse(viField.Data, out ticks))
                {
                    // Values at or below MyVar.DelphiTime, or outside DateTime's range, give 1
                    // January of the current year.
                    if (ticks <= MyVar.DelphiTime || ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks) //Do not read 0001/01/01 date
                        data = new DateTime(DateTime.Today.Year, 1, 1);
                    else
                    {
                        try
                        {
                            data = new DateTime(ticks);
                        }
                        catch
                        {
                        }
                    }
                }

                // The DateTime built from ticks has an unspecified kind, so the local offset is
                // used.
                return new DateTimeOffset(data);

            }
            set
            {
                string data;
                // Only the date part is kept, so the stored ticks always fall on midnight.
                data = value.Date.Ticks.ToString();
                if (!this.viField.Data.Equals(data))
                {
                    this.viField.Data = data;
                    this.OnPropertyChanged("ADateTimeOffset");
                }
            }
        }

        public DateTime ADate
        {
            get
            {
                long ticks;
                var data = DateTime.Now;
                if (long.TryParse(viField.Data, out ticks))
                {
                    if (ticks <= MyVar.DelphiTime || ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks) //Do not read 0001/01/01 date
                        data = new DateTime(DateTime.Today.Year, 1, 1);
                    else
                    {
                        try
                        {
                            data = new DateTime(ticks);
                        }
                        catch
                        {
                        }
                    }
                }

                return data;

            }
            set
            {
                // Writes happen only for date fields, so another editor bound here cannot
                // overwrite text or checkbox data; unlike ADateTimeOffset, the time of day is
                // kept.
                if (IsDatePickerVisible)
                {
                    string data;
                    data = value.Ticks.ToString();
                    if (!this.viField.Data.Equals(data))
                    {
                        this.viField.Data = data;
                        this.OnPropertyChanged("ADate");
                    }
                }
            }
        }

        public IList<string> UnitChoices
        {
            get
            {
                // Index 0 is km and 1 is miles, and SelectedUnitIndex relies on this order.
                return new List<string>() { "km", "miles" };
            }
        }

        public bool IsUnitChoiceVisible
        {
            get
            {
                // Unit switching is offered only for the predefined field with this ID.
                return this.viField?.PredefinedFieldId == 3065;
            }
        }

        int _selectedUnitIndex;
        bool inMiles;
        public int SelectedUnitIndex
        {
            get => _selectedUnitIndex;
            set
            {
                if (SetProperty(ref _selectedUnitIndex, value))
                {
                    _selectedUnitIndex = value;
                    inMiles = _selectedUnitIndex > 0;
                    int intvalue = 0;
                    // && binds before ||, so conversion runs when Data is an integer and the
                    // original value was non-zero, or whenever ValidateData has run. Rounding
                    // makes round trips drift: 100 km becomes 62 miles and back 100 km, but 1 km
                    // becomes 1 mile and back 2 km.
                    if (int.TryParse(viField.Data, out intvalue) && !OrgValueIsZero || validating)
                    {
                        if (inMiles)
                        {
                            // Data is assigned through its property, so the change is announced
                            // and the dropdown check there applies.
                            Data = ((int)Math.Round(intvalue / MilesToKm)).ToString();
                        }
                        else
                        {
                            Data = ((int)Math.Round(intvalue * MilesToKm)).ToString();
                        }
                    }
                }
            }
        }

        public IEnumerable<FieldTypeItems> DropDownItems
        {
            get
            {
                return viField?.DropDownItems;
            }
        }

        public bool HasChanges
        {
            get
            {
                // Reads viField directly, so a loaded field is needed.
                return this.viField.IsChanged;
            }
        }

        public bool IsCheckBoxVisible
        {
            get
            {
                // The stored int is cast to FieldType; the three properties below do the same.
                FieldType fieldType = (FieldType)viField.FieldType;
                return (fieldType == FieldType.Checkbox);
            }
        }

        public bool IsDatePickerVisible
        {
            get
            {
                FieldType fieldType = (FieldType)viField.FieldType;
                return (fieldType == FieldType.DateTime);
            }
        }

        public bool IsDropDownItemVisible
        {
            get
            {
                FieldType fieldType = (FieldType)viField.FieldType;
                return (fieldType == FieldType.DropDownItem || fieldType == FieldType.DropDownEdit);
            }
        }

        public bool IsTextValueVisible
        {
            get
            {
                FieldType fieldType = (FieldType)viField.FieldType;
                return (fieldType == FieldType.NumText || fieldType == FieldType.DecimalText
                            || fieldType == FieldType.AlfaText || fieldType == FieldType.DropDownEdit || fieldType == FieldType.MemoText);
            }
        }

        public string Name
        {
            get
            {
                return viField?.Name;
            }
        }

        public string Title
        {
            get => Name;
            set { }
        }

        public ObservableCollection<VisualInspectionElement> NavigationStack
        {
            get
            {
                if (this.appControl == null)
                {
                    return null;
                }
                else
                {
                    return new ObservableCollection<VisualInspectionElement>(appControl.VisualInspection.viStack.Reverse());
                }
            }
        }

        public ICommand SaveAndExitCommand { get; internal set; }

        public string SaveText
        {
            get
            {
                return Translate("_Save");
            }
        }

        int selectedDropDownIndex;
        /// <summary>
        /// The index is mirrored into viField. For an editable dropdown, a real selection re-raises
        /// Data so its bound text is read again, while clearing to -1 leaves the typed text alone.
        /// </summary>
        public int SelectedDropDownIndex
        {
            get => selectedDropDownIndex;
            set
            {
                if (this.selectedDropDownIndex != value)
                {
                    this.selectedDropDownIndex = value;
                    viField.SelectedDropDownItemIndex = value;
                    if (this.viField.FieldType == (int)FieldType.DropDownEdit && value != -1)
                        this.OnPropertyChanged("Data");
                    this.OnPropertyChanged("SelectedDropDownIndex");
                }
            }
        }

        FieldTypeItems selectedItem;
        public FieldTypeItems SelectedItem
        {
            get => selectedItem;
            set
            {
                if (this.selectedItem != value)
                {
                    this.selectedItem = value;
                    // The chosen item is written to the field as well.
                    this.viField.SelectedDropDownItem = value;
                    this.OnPropertyChanged("SelectedItem");                    
                }
            }
        }

        public string VisualInspectionText
        {
            get
            {
                return Translate("_VisualTest");
            }
        }

        /// <summary>
        /// Same flow as cancel but without restoreField: answering Yes closes with the edits still
        /// in viField.
        /// </summary>
        public async void ExitFieldWithWarning()
        {
            if (this.HasChanges)
            {
                Dictionary<string, Action> msgButtons = new Dictionary<string, Action>();

                msgButtons.Add("_Yes", () => { CloseAction(); });
                msgButtons.Add("_No", () => { return; });

                await LocatorService.DialogMessage.ShowAsync("_Exit _Field", "_ExitWithoutSaving", msgButtons);
            }
            else
            {
                CloseAction();
            }
        }

        public async Task InitializeViewModelAsync(ITAppControl appControl)
        {
            this.appControl = appControl;
            // The current element must be a VisualInspectionItem whose DataField has non-null
            // Data, since both are dereferenced.
            VisualInspectionItem item = this.appControl.VisualInspection.CurrentElement as VisualInspectionItem;
            validating = false;
            this.viField = item.DataField;
            OrgValue = viField.Data.TrimEnd();
            // Backing fields are set directly, bypassing the setters, so loading raises no
            // notifications and writes nothing back to viField.
            selectedDropDownIndex = this.viField.SelectedDropDownItemIndex;
            selectedItem = this.viField.SelectedDropDownItem;
            // The clone is taken before any edit, so Cancel gets the loaded values.
            backupField();
            this.SetFieldsVisibility();
            this.AcceptChanges();
            SetPageCaption("_VisualInspection Field", AppControl.Device != Core.AppControl.DeviceType.Phone);
        }

        private bool OrgValueIsZero
        {
            // An empty or non-numeric original counts as zero, so "" or "abc" give true. Unit
            // switching then leaves Data alone until validation has run.
            get
            {
                int data = 0;
                int.TryParse(OrgValue, out data);
                return data == 0;
            }
        }
        private bool CanExecuteCancelCommand()
        {
            return true;
        }

        private bool CanExecuteSaveAndExitCommand()
        {
            return true;
        }

        private void ExecuteCancelCommand()
        {
            // The clone's index, data and comments are written back.
            restoreField();
            CloseAction();
        }

        private async void ExecuteSaveAndExitCommand()
        {
            ValidateData();
            // Saved through the global CoreControl app control, not through the appControl field.
            await TelroZa.Core.AppControl.CoreControl.appControl.VisualInspection.SaveField(viField);
            CloseAction();
        }

        private void SetFieldsVisibility()
        {
            this.OnPropertyChanged("IsCheckBoxVisible");
            this.OnPropertyChanged("IsDatePickerVisible");
            this.OnPropertyChanged("IsDropDownItemVisible");
            this.OnPropertyChanged("IsTextValueVisible");
        }

        bool validating;
        private void ValidateData()
        {
            // validating is only reset by InitializeViewModelAsync, so after a save attempt any
            // later unit switch converts regardless of the original value.
            validating = true;
            // A plain dropdown with no selection gets its first item, and the method returns
            // before the unit check.
            if (viField.FieldType == (int)FieldType.DropDownItem
                && SelectedDropDownIndex == -1 && DropDownItems.Count() > 0)
            {
                SelectedDropDownIndex = 0;
                return;
            }
            // A value entered in miles is switched back to km before saving; because validating is
            // set, the conversion runs, so 62 miles is stored as 100 km.
            if (viField.PredefinedFieldId == 3065 && inMiles)
            {
                int data = 0;
                if (int.TryParse(Data, out data))
                    SelectedUnitIndex = 0;
            }
        }

        private void backupField()
        {
            orgField = this.viField.Clone();
        }

        private void restoreField()
        {
            if (orgField != null)
            {
                // The setters are used so bindings update; the unit choice is not restored.
                SelectedDropDownIndex = orgField.SelectedDropDownItemIndex;
                Data = orgField.Data;
                Comments = orgField.Comments;
            }            
        }
    }
}
