/*
 * Edits one fault of a visual inspection. The constructor wires the commands and loads the fault
 * from the navigation parameter: a bool creates a new fault under the current item, and an int
 * finds an existing one by ID. Almost every property reads or writes the wrapped
 * VisualInspectionFault and raises its own change notification, while the label properties come
 * from Translate. Saving adds the fault to the inspection's Faults and to the current item's Items
 * when absent, persists it and sends the fault log. Deleting removes it from both lists and also
 * sends the log. Close pops the shared viStack for editors opened from a group, then refreshes it
 * and runs CloseAction, and photos from the camera or gallery reach the fault's Image1 through
 * ImageSource.
 */
namespace TelroZa.Core.ViewModels
{
    using TelroZa.Core.AppControl.Interfaces;
    using TelroZa.Core.Helpers;
    using TelroZa.Core.Interfaces;
    using TelroZa.Core.Models;
    using TelroZa.Core.Services;
    using TelroZa.Core.Services.Interfaces;
    using TelroZa.Core.VisualInspection;
    using TelroZa.Core.ViewModels.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Essentials;

    public class VIFaultViewModel : ViewModelBaseCommunication, IVIFaultViewModel
    {
        private ITAppControl appControl;
        private IDataService dataService;
        private IPermissionService permissionService;
        private ICameraGallery cameraService;
        private IToolbarService toolBarService;
        /// <summary>
        /// The fault being edited; it stays null until InitializeViewModel creates or finds one,
        /// and the members that dereference it directly need a loaded fault.
        /// </summary>
        private VisualInspectionFault fault = null;
        /// <summary>
        /// Set when the editor was opened with a bool parameter; Close uses it to decide whether to
        /// pop viStack.
        /// </summary>
        private bool isFromGroup = false;
        /// <summary>
        /// Becomes true once the camera permission check succeeds and is never reset here, so the
        /// permission is requested only until it is granted; the gallery command also depends on
        /// it.
        /// </summary>
        private bool useCamera;
        private string PhotoPath;

        public VIFaultViewModel(IDataService dataService,
                                ITAppControl appcontrol,
                                ISettingsMenuHandler settingsMenuHandler,
                                IToolbarService toolBarService,
                                ICameraGallery cameraService,
                                IPermissionService permissionService,
                                NavigationParameter param)
                                : base(settingsMenuHandler)
        {
            this.dataService = dataService;
            this.appControl = appcontrol;
            this.toolBarService = toolBarService;
            this.cameraService = cameraService;
            this.permissionService = permissionService;

            this.DeleteCommand = new RelayCommand(this.ExecuteDeleteCommand, this.CanExecuteDeleteCommand);
            this.SaveAndExitCommand = new RelayCommand(this.ExecuteSaveAndExitCommand, this.CanExecuteSaveAndExitCommand);
            this.CancelCommand = new RelayCommand(this.ExecuteCancelCommand, this.CanExecuteCancelCommand);
            this.CameraCommand = new RelayCommand(this.ExecuteCameraCommand);
            this.GalleryCommand = new RelayCommand(this.ExecuteGalleryCommand);

            // A bool means a new fault and an int the ID of a stored one; a parameter of any other
            // type leaves fault null until InitializeViewModel is called with a usable value.
            if (param.Param is bool)
            {
                // The assignment inside the call stores the flag and passes the same value, so
                // InitializeViewModel takes its bool branch.
                InitializeViewModel(isFromGroup = (bool)param.Param);
            }
            else if (param.Param is int)
            {
                //This is loaded param from database.
                InitializeViewModel((int)param.Param);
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

        public bool CanSave
        {
            get
            {
                // Becomes true once a fault type is chosen; the SelectedFault setter raises the
                // change for this property.
                return this.fault.SelectedFault != null;
            }
        }
        public string Comments
        {
            get
            {
                return this.fault?.Comments;
            }
            set
            {
                // Only a different value is written and announced, so re-binding the same text
                // raises no notification.
                if (this.fault.Comments != value)
                {
                    this.fault.Comments = value;
                    this.OnPropertyChanged("Comments");
                }
            }
        }

        public string CommentsTitle
        {
            get
            {
                return Translate("_Comments");
            }
        }

        public ICommand DeleteCommand { get; internal set; }

        public string DeleteText
        {
            get
            {
                return Translate("_Delete");
            }
        }

        public string FieldDescription
        {
            get
            {
                return this.fault?.TestMeasurement?.Description;
            }
        }

        public string FieldTitle
        {
            get
            {
                return Translate("_Field");
            }
        }

        public bool HasChanges
        {
            get
            {
                // InitializeViewModel calls AcceptChanges on the loaded fault, so this reports
                // only edits made since the editor opened, and false when no fault is loaded.
                return this.fault != null && this.fault.IsChanged;
            }
        }

        public bool IsCommentsSectionVisible
        {
            get
            {
                // Without an app control the section is shown; otherwise the VIShowComments
                // setting decides.
                return this.appControl == null ? true : this.appControl.Settings.VIShowComments;
            }
        }

        public bool IsFieldSectionVisible
        {
            get
            {
                // Shown by default while no fault is loaded; afterwards only when the fault has a
                // test measurement.
                return this.fault == null ? true : this.fault.HasTestMeasurement;
            }
        }

        public bool IsLocationSectionVisible
        {
            get
            {
                return this.fault == null ? true : this.fault.HasLocations;
            }
        }

        public bool IsSectionPossibleLocationGroupsVisible
        {
            get
            {
                // A null fault or group list makes the comparison null, which counts as false, so
                // the groups section is hidden.
                return this.fault?.PossibleLocationGroups?.Count > 0;
            }
        }

        public bool IsSectionPossibleLocationItemsVisible
        {
            get
            {
                // Exactly one of the two location sections is visible: the items section whenever
                // there are no groups.
                return !this.IsSectionPossibleLocationGroupsVisible;
            }
        }
        public string LocationTitle
        {
            get
            {
                return Translate("_Location");
            }
        }

        public string Measurement
        {
            get
            {
                return this.fault?.Measurement;
            }
            set
            {
                if (this.fault.Measurement != value)
                {
                    this.fault.Measurement = value;
                    this.OnPropertyChanged("Measurement");
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<VisualInspectionElement> NavigationStack
        {
            get
            {
                if (this.appControl == null)
                {
                    return null;
                }
                else
                {
                    // A fresh collection is built on each read, in the reverse of viStack's
                    // enumeration order, so bindings see the stack as it is at that moment.
                    return new System.Collections.ObjectModel.ObservableCollection<VisualInspectionElement>(appControl.VisualInspection.viStack.Reverse());
                }
            }
        }

        public List<FAULTS> PossibleFaults
        {
            get
            {
                // A missing list is replaced by a new empty list, so bindings always get something
                // to enumerate; the two properties below follow the same rule.
                if (this.fault != null && this.fault.PossibleFaults != null)
                {
                    return this.fault.PossibleFaults;
                }
                else
                {
                    return new List<FAULTS>();
                }
            }
        }

        public List<VisualInspectionLocationGroup> PossibleLocationGroups
        {
            get
            {
                if (this.fault == null || this.fault.PossibleLocationGroups == null)
                {
                    return new List<VisualInspectionLocationGroup>();
                }
                else
                {
                    return this.fault.PossibleLocationGroups;
                }
            }
        }

        public List<REASON> PossibleReasons
        {
            get
            {
                if (this.fault == null || this.fault.PossibleReasons == null)
                {
                    return new List<REASON>();
                }
                else
                {
                    return this.fault.PossibleReasons;
                }
            }
        }

        public bool PossibleReasonsVisible
        {
            get
            {
                // Unlike PossibleReasons, this reads the list directly and needs a loaded fault
                // with a reasons list.
                return this.fault.PossibleReasons.Count > 0;
            }
        }

        public string ReasonsTitle
        {
            get
            {
                return Translate("_Reasons");
            }
        }

        public ICommand SaveAndExitCommand { get; internal set; }

        public string SaveText
        {
            get
            {
                return "_Save";
            }
        }

        public FAULTS SelectedFault
        {
            get
            {
                return this.fault.SelectedFault;
            }
            set
            {
                if (this.fault.SelectedFault != value)
                {
                    this.fault.SelectedFault = value;
                    this.OnPropertyChanged("SelectedFault");
                    // CanSave depends on the selected fault, so its change is announced too.
                    this.OnPropertyChanged("CanSave");
                }
            }
        }

        public REASON SelectedReason
        {
            get
            {
                return this.fault.SelectedReason;
            }
            set
            {
                if (this.fault.SelectedReason != value)
                {
                    // Every possible reason is unflagged before the new one is flagged, so at most
                    // one reason has IsSelected set; value must be non-null.
                    foreach (REASON r in this.fault.PossibleReasons)
                    {
                        r.IsSelected = false;
                    }
                    value.IsSelected = true;
                    this.fault.SelectedReason = value;
                    this.OnPropertyChanged("SelectedReason");
                }
            }
        }

        public string Title
        {
            // The title always follows Name; assignments are ignored.
            get => Name;
            set { }
        }

        public string Name
        {
            get
            {
                return this.fault.Name;
            }
        }

        public string UnitName
        {
            get
            {
                return this.fault?.TestMeasurement?.UnitName;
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
        /// With unsaved changes a Yes/No dialog asks first: Yes closes and No leaves the editor
        /// open. Without changes it closes at once.
        /// </summary>
        public async void ExitFaultWithWarning()
        {
            if (this.HasChanges)
            {
                Dictionary<string, Action> msgButtons = new Dictionary<string, Action>();

                msgButtons.Add("_Yes", () => { this.Close(); });
                msgButtons.Add("_No", () => { return; });

                await LocatorService.DialogMessage.ShowAsync("_Exit _Fault", "_ExitWithoutSaving", msgButtons);
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Returns whether the caller may leave: true when there are no changes, otherwise the
        /// answer from the dialog.
        /// </summary>
        public async Task<bool> ExitAfterWarning()
        {
            if (this.HasChanges)
            {
                bool result = false;
                Dictionary<string, Action> msgButtons = new Dictionary<string, Action>();

                // The chosen button's action sets result, so the returned value reflects the
                // answer only if ShowAsync runs that action before its task completes.
                msgButtons.Add("_Yes", () => { result = true; });
                msgButtons.Add("_No", () => { result = false; });

                await LocatorService.DialogMessage.ShowAsync("_Exit_Fault", "_ExitWithoutSaving", msgButtons);
                return result;
            }
            return true;
        }

        /// <summary>
        /// Initialization method when there is a navigation parameter with a boolean value
        /// </summary>
        /// <param name="loadingParameter"></param>
        public void InitializeViewModel(object loadingParameter)
        {
            if (loadingParameter is bool) //Adding a new fault under VisualInspectionItem.
            {
                isFromGroup = (bool)loadingParameter;
                // A new fault is bound to the current item and given every reason, fault type and
                // location from the TVisualInspection catalogues. It is then stamped with the
                // current test's template and test GUIDs.
                this.fault = new VisualInspectionFault(this.appControl.VisualInspection.CurrentElement as VisualInspectionItem);
                this.fault.Item = this.appControl.VisualInspection.CurrentElement as VisualInspectionItem;
                this.fault.AttachReasons(TVisualInspection.AllReasons.ToList());
                this.fault.AttachFaults(TVisualInspection.AllFaults.ToList());
                this.fault.AttachLocations(TVisualInspection.AllLocations, TVisualInspection.AllLocationItems);
                this.fault.TemplateGuid = this.appControl.CurrentTest.TESTSKABELONID;
                this.fault.TestGuid = this.appControl.CurrentTest.GUID;
            }
            else if (loadingParameter is int) //This is loaded param from database. int
            {
                int id = (int)loadingParameter;
                // Cast throws if any item is not a VisualInspectionFault; SingleOrDefault yields
                // null when no ID matches and throws when more than one does.
                this.fault = this.appControl.VisualInspection.CurrentElement.Items.Cast<VisualInspectionFault>().SingleOrDefault(i => i.ID == id);
            }
            else if (loadingParameter is string) //This is loaded param from database. Guid
            {
                string faultGuid = loadingParameter.ToString();
                // Same lookup, matched on FaultGuid instead of ID.
                this.fault = this.appControl.VisualInspection.CurrentElement.Items.Cast<VisualInspectionFault>().SingleOrDefault(i => i.FaultGuid == faultGuid);
            }
            if (this.fault != null)
            {
                // Marking the loaded state as accepted makes HasChanges start false; ExistingFault
                // records whether the fault is already persistent.
                this.fault.AcceptChanges();
                this.ExistingFault = this.fault.Persistent;
            }

            // The second argument is true on every device type except phones.
            SetPageCaption("_VisualInspection _Fault", AppControl.Device != Core.AppControl.DeviceType.Phone);
        }

        public bool ExistingFault
        {
            get;
            set;
        }

        public bool IsPossibleLocationItemSelected(string possibleLocationItemID)
        {
            // IDs are compared as strings, so the caller passes the ID in its ToString form; an
            // unknown ID counts as not selected.
            VisualInspectionLocationItem possibleLocationItem = this.fault.PossibleLocationItems.FirstOrDefault(l => l.ID.ToString() == possibleLocationItemID);
            return (possibleLocationItem == null) ? false : possibleLocationItem.IsSelected;
        }

        public bool IsPossibleLocationItemVisible(string possibleLocationItemID)
        {
            VisualInspectionLocationItem possibleLocationItem = this.fault.PossibleLocationItems.FirstOrDefault(l => l.ID.ToString() == possibleLocationItemID);
            return possibleLocationItem != null;
        }

        public async Task SaveFault()
        {
            // Nothing is stored unless a fault type was chosen, but the fault log below is sent
            // either way.
            if (this.fault.SelectedFault != null)
            {
                // Both membership checks stop a second save of the same fault from adding it
                // twice; the current element is cast to VisualInspectionItem for the second list.
                if (!this.appControl.VisualInspection.Faults.Contains(this.fault))
                {
                    this.appControl.VisualInspection.Faults.Add(this.fault);
                }

                if (!(this.appControl.VisualInspection.CurrentElement as VisualInspectionItem).Items.Contains(this.fault))
                {
                    (this.appControl.VisualInspection.CurrentElement as VisualInspectionItem).Items.Add(this.fault);
                }
                // The fault is written through the data service after it is in the in-memory
                // lists, and only a fault with a photo goes to the photo list.
                await this.dataService.AddVisualInspectionFaultAsync(this.fault);
                if (fault.Image1 != null)
                    this.appControl.VisualInspection.AddFaultPhotoToList(fault);
            }
            await this.appControl.VisualInspection.SendFaultLog();
        }

        public void SetPossibleLocationItem(string possibleLocationItemID, bool value)
        {
            // An ID that matches no location item is ignored.
            VisualInspectionLocationItem possibleLocationItem = this.fault.PossibleLocationItems.FirstOrDefault(l => l.ID.ToString() == possibleLocationItemID);
            if (possibleLocationItem != null)
            {
                possibleLocationItem.IsSelected = value;
            }
        }
        private bool CanExecuteCancelCommand()
        {
            return true;
        }

        private bool CanExecuteDeleteCommand()
        {
            return true;
        }

        private bool CanExecuteSaveAndExitCommand()
        {
            return true;
        }

        private void ExecuteCancelCommand()
        {
            ExitFaultWithWarning();
        }

        /// <summary>
        /// Only editors opened from a group pop the top of viStack; every close refreshes the stack
        /// and runs CloseAction, which must be set by then.
        /// </summary>
        void Close()
        {
            if (this.isFromGroup)
            {
                appControl.VisualInspection.viStack.Pop();
            }
            appControl.VisualInspection.viStack.Refresh();
            CloseAction.Invoke();
        }

        private async void ExecuteDeleteCommand()
        {
            Dictionary<string, Action> msgButtons = new Dictionary<string, Action>();


            // The Yes handler is an async lambda used as an Action, so it runs fire-and-forget. It
            // deletes the fault through VisualInspection, drops it from the element's items and
            // the fault list, sends the log and closes.
            msgButtons.Add("_Yes", async () =>
            {
                await this.appControl.VisualInspection.DeleteFault(fault);
                this.appControl.VisualInspection.CurrentElement.Items.Remove(this.fault);
                this.appControl.VisualInspection.Faults.Remove(this.fault);
                await appControl.VisualInspection.SendFaultLog();
                this.Close();
            });
            msgButtons.Add("_Cancel", () => { return; });

            await LocatorService.DialogMessage.ShowAsync("_FaultDeletion", "_DeleteFault", msgButtons);
        }

        /// <summary>
        /// Closes after SaveFault finishes, even when no fault type was chosen and nothing was
        /// stored.
        /// </summary>
        private async void ExecuteSaveAndExitCommand()
        {
            await SaveFault();
            Close();
        }

        public void viStack_OnElementLevelChanged(VisualInspectionElement viElement)
        {

        }
        public ICommand CameraCommand { get; }
        private async void ExecuteCameraCommand()
        {
            // The permission is only requested while it has not yet been granted; a refusal shows
            // the alert, and the request is made again next time.
            if (!useCamera)
            {
                useCamera = await permissionService.CheckAndRequestCameraPermissions();
            }
            if (useCamera)
            {
                await TakePhotoAsync();
            }
            else
            {
                permissionService.PermissionsAlert("Camera");
            }
        }
        public ICommand GalleryCommand { get; }
        private async void ExecuteGalleryCommand()
        {
            // The gallery opens only after the camera permission has been granted, and the picked
            // image comes back through Cameraimage.
            if (useCamera)
            {
                cameraService.GalleryMedia(Cameraimage);
            }
        }

        public byte[] ImageSource
        {
            get
            {
                return this.fault.Image1;
            }
            set
            {
                // Changes are detected by length only: a first image is always stored, but a new
                // image with the same byte count as the current one is ignored. value must be
                // non-null.
                if (this.fault.Image1 == null || this.fault.Image1.Length != value.Length)
                {
                    this.fault.Image1 = value;
                    OnPropertyChanged("ImageSource");
                    OnPropertyChanged("PhotoText");
                }
            }
        }
        public string PhotoText
        {
            get
            {
                // Integer division by 1024 rounds down, so 150000 bytes gives "146 Kb"; no image
                // gives "0 Kb".
                return (this.ImageSource?.Length / 1024 ?? 0) + " Kb";
            }
        }

        /// <summary>
        /// Shared by the gallery callback and the camera path; it assigns through ImageSource so
        /// the length check and notifications apply.
        /// </summary>
        public void Cameraimage(byte[] imagesource)
        {
            this.ImageSource = imagesource;
        }
        private async Task TakePhotoAsync()
        {
            // On a device without capture support the error is ignored silently, a permission
            // failure shows the camera alert, and any other error is only written to the console.
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();
                await LoadPhotoAsync(photo);
            }
            catch (FeatureNotSupportedException)
            {
                // Not supported on device
            }
            // Permissions Capture 
            catch (PermissionException)
            {
                permissionService.PermissionsAlert("Camera");
            }
            catch (Exception ex)
            {
                Console.WriteLine("CapturePhotoAsync THREW: " + ex.Message);
            }
        }
        async Task LoadPhotoAsync(FileResult photo)
        {
            // MediaPicker returns null when the user cancels the capture, which leaves the image
            // unchanged.
            if (photo == null)
            {
                PhotoPath = null;
                return;
            }
            // The stream is disposed after the service compresses and resizes it; the resulting
            // bytes then pass through ImageSource's length check.
            using (var stream = await photo.OpenReadAsync())
            {
                Cameraimage(cameraService.CompressResizeBitmap(stream));
            }
        }
    }
}
