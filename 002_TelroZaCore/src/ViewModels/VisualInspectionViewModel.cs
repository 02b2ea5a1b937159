/*
 * Drives the visual inspection screen. It creates a TVisualInspection through the app control,
 * loads it, and shows the children of the element on top of its viStack in VisualInspectionMList.
 * Choosing an element through SelectedVIElement runs ActivateItem. That method pushes the element
 * on the stack and then navigates to the field or fault view model, or lists the element's
 * children. The back button runs ExitVIWithWarning, which pops the stack and refills the list
 * through RefreshVisualInspectionItemList. InitializeViewModelAsync has to run first, because many
 * members use visualInspection and appControl without a null check.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Interfaces;
using TelroZa.Core.VisualInspection;

namespace TelroZa.Core.ViewModels
{
    public class VisualInspectionViewModel : ViewModelBaseCommunication, IVisualInspectionViewModel
    {
        #region Private Fields

        private ITAppControl appControl;
        private IDataService dataService;
        /// <summary>
        /// Set once the first full initialization finishes. PageExit clears it only while the root
        /// element is current, so the next InitializeViewModelAsync call builds a new
        /// TVisualInspection.
        /// </summary>
        private bool isInitialized;
        private INavigationService inavigationService;
        private VisualInspectionElement selectedVIElement;
        /// <summary>
        /// Set to Normal at initialization. While it is Results, selections are ignored by
        /// SelectedVIElementChanged.
        /// </summary>
        private VisualTestViewMode viewMode;
        private TVisualInspection visualInspection;
        /// <summary>
        /// True when InitializeViewModelAsync is called on an instance that is already initialized.
        /// RefreshVisualInspectionItemList then also pops a current element that has exactly one
        /// child.
        /// </summary>
        private bool commingBack;
        #endregion Private Fields

        #region Public Constructors

        public VisualInspectionViewModel(IDataService dataService, ISettingsMenuHandler settingsMenuHandler) : base(settingsMenuHandler)
        {
            this.dataService = dataService;

            inavigationService = new LocatorService().NavigationService();
            AddCommand = new RelayCommand(ExecuteAddCommand, CanExecuteAddCommand);
            SwitchCommand = new RelayCommand(ExecuteSwitchCommand, CanExecuteSwitchCommand);
            ShowResultsCommand = new RelayCommand(ExecuteShowResultsCommand, CanExecuteShowResultsCommand);
            SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand, CanExecuteSaveAndExitCommand);
            // Every list rebuild clears and refills this same instance instead of replacing it, so
            // bound views keep the same collection reference.
            VisualInspectionMList = new ObservableCollectionItems<VisualInspectionElement>();
        }

        #endregion Public Constructors

        #region Private Methods
        /// <summary>
        /// Clears the stack first. It then opens the only child directly, but only when the current
        /// element is the root and has exactly one child.
        /// </summary>
        private void ActivateRoot()
        {
            if (visualInspection != null)
            {
                visualInspection.viStack.Clear();
                if (visualInspection.CurrentElement == visualInspection.rootElement &&
                    visualInspection.CurrentElement.Items.Count == 1)
                {
                    ActivateItem(visualInspection.CurrentElement.Items[0]);
                }
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing(); 
            // The static Active flag, set to true at initialization, stays true while the stack's
            // Peek returns an element.
            TVisualInspection.Active = visualInspection.viStack.Peek() != null;
        }

        /// <summary>
        /// Active is set and the selection cleared on every call. The inspection is created, loaded
        /// and subscribed only on the first call or after PageExit reset isInitialized. Later calls
        /// just set commingBack.
        /// </summary>
        public async Task InitializeViewModelAsync(ITAppControl appcontrol)
        {
            TVisualInspection.Active = true;
            SelectedVIElement = null;
            if (!isInitialized)
            {
                commingBack = false;
                appControl = appcontrol;
                OnPropertyChanged(nameof(TextHeader));
                appControl.VisualInspection = TVisualInspection.New(appControl);
                visualInspection = appControl.VisualInspection;
                visualInspection.FaultsReceived += visualInspection_FaultsReceived;
                viewMode = VisualTestViewMode.Normal;

                // Subscribed before Load, so pushes made while loading already refresh the
                // application bar and NavigationStack.
                visualInspection.viStack.CollectionChanged += viStack_CollectionChanged;
                await Load();
              
                // Runs after Load. Load has already pushed the root or opened its single child,
                // and ActivateRoot clears the stack and repeats the single-child shortcut when the
                // root is current.
                ActivateRoot();
                isInitialized = true;
                
            }
            else
            { 
                commingBack = true;
            }
        }
         
        #endregion Public Methods

        #region Add Command

        public ICommand AddCommand { get; internal set; }

        public string AddText
        {
            get
            {
                return Translate("_Add");
            }
        }

        /// <summary>
        /// Always true for an item, and for a test template that has guide entries. Any other
        /// element depends on its Level. For example, a template with an empty Guide at Level 2
        /// gives false, and at Level 1 gives true.
        /// </summary>
        public bool AreCommandsDisplayed
        {
            get
            {
                if (visualInspection == null || visualInspection.CurrentElement == null)
                    return false;

                if (!(visualInspection.CurrentElement is VisualInspectionItem) &&
                    !(visualInspection.CurrentElement is VisualInspectionTestTemplate &&
                     ((visualInspection.CurrentElement as VisualInspectionTestTemplate).Guide.Count > 0)))
                    return visualInspection.CurrentElement.Level <= 1;
                return true;
            }
        }

        /// <summary>
        /// False on an empty stack. Otherwise true when the current element is changed or the
        /// inspection reports pending changes.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (visualInspection.viStack.Count > 0)
                   if (visualInspection.CurrentElement.IsChanged || visualInspection.PendingChanges)
                    return true;

                return false;
            }
        }

        public ObservableCollection<VisualInspectionElement> NavigationStack
        {
            // Builds a new collection from viStack in reversed enumeration order on every read.
            // viStack_CollectionChanged raises its change so the view reads it again.
            get { return new ObservableCollection<VisualInspectionElement>(visualInspection.viStack.Reverse());}
        }

        public string ResultText
        {
            get
            {
                return Translate("_Result");
            }
        }

        public ICommand SaveAndExitCommand { get; internal set; }

        public string SaveAndExitText
        {
            get
            {
                return Translate("_SaveAndExit");
            }
        }

        public VisualInspectionElement SelectedVIElement
        {
            get { return selectedVIElement; }
            // A real change passes the element to ActivateItem through SelectedVIElementChanged,
            // which then sets the property back to null so the same element can be picked again.
            set
            {
                if (selectedVIElement != value)
                {
                    selectedVIElement = value;
                    OnPropertyChanged(nameof(SelectedVIElement));
                    SelectedVIElementChanged();
                }
            }
        }

        public ICommand ShowResultsCommand { get; internal set; }

        public ICommand SwitchCommand { get; internal set; }

        /// <summary>
        /// The label always offers the other mode. In Guide view the button reads Overview, and in
        /// Normal view it reads Guide.
        /// </summary>
        public void SetViewModeDependencies(VisualInspectionTestTemplate.TestTemplateView viewMode)
        {
            switch (viewMode)
            {
                case VisualInspectionTestTemplate.TestTemplateView.Guide:
                    SwitchViewModeText = Translate("_Overview");
                    GuideViewMode = true;
                    break;

                case VisualInspectionTestTemplate.TestTemplateView.Normal:
                    SwitchViewModeText = Translate("_Guide");
                    GuideViewMode = false;
                    break;
            }
        }

        /// <summary>
        /// Starts as Guide with guideViewMode true, until a test template sets the mode.
        /// </summary>
        private string switchViewModeText = Translate("_Guide");

        public string SwitchViewModeText
        {
            get
            {
                return switchViewModeText;
            }
            set
            {
                switchViewModeText = value;
                OnPropertyChanged(nameof(SwitchViewModeText));
            }
        }

        private bool guideViewMode = true;

        public bool GuideViewMode
        {
            get
            {
                return guideViewMode;
            }
            set
            {
                guideViewMode = value;
                OnPropertyChanged(nameof(GuideViewMode));
            }
        }

        /// <summary>
        /// Gives the same mode-to-label mapping as SetViewModeDependencies, read from the current
        /// test template. It is empty when no template is current or appControl is not yet set.
        /// </summary>
        public string SwitchViewText0
        {
            get
            {
                var visualInspectionTestTemplate = visualInspection.CurrentElement as VisualInspectionTestTemplate;
                if (appControl == null || visualInspectionTestTemplate == null)
                {
                    return string.Empty;
                }

                var result = string.Empty;

                switch (visualInspectionTestTemplate.ViewMode)
                {
                    case VisualInspectionTestTemplate.TestTemplateView.Guide:
                        result = Translate("_Overview");
                        break;

                    case VisualInspectionTestTemplate.TestTemplateView.Normal:
                        result = Translate("_Guide");
                        break;
                }

                return result;
            }
        }

        public string TextHeader
        {
            get
            {
                return Translate("_VisualTest");
            }
        }

        public bool VisualInspectionItemDisplayed
        {
            get
            {
                return VILoaded && (visualInspection.CurrentElement is VisualInspectionItem);
            }
        }

        public ObservableCollectionItems<VisualInspectionElement> VisualInspectionMList { get; set; }

        public bool VisualInspectionTemplateDisplayed
        {
            get
            {
                return (visualInspection?.CurrentElement is VisualInspectionTestTemplate);
            }
        }

        public string VisualInspectionText
        {
            get
            {
                return Translate("_VisualTest");
            }
        }

        private void DebugWriteLine(string message, params object[] args)
        {
        }

        /// <summary>
        /// Opens one element. A test template first stores its template ID on the current test,
        /// requests the vehicle, and switches to Guide view if it has guide entries. Every element
        /// except a fault is pushed. Text-type leaf items and every non-fault item then navigate to
        /// the field view and return. Fault leaves go to the fault view. Elements with children are
        /// listed, and for a template a Started status goes out over UDP.
        /// </summary>
        public void ActivateItem(VisualInspectionElement viSelectedItem)
        {
            if (viSelectedItem != null)
            {
                DebugWriteLine("Intance No: {0} viSelectedItem ID: {1}  items.count: {2}",
                    visualInspection.InstanceNo, viSelectedItem.ID, viSelectedItem.Items.Count);

                if (viSelectedItem is VisualInspectionTestTemplate)
                {
                    VisualInspectionTestTemplate visualInspectionViewItem = (VisualInspectionTestTemplate)viSelectedItem;
                    appControl.CurrentTest.TESTSKABELONID = visualInspectionViewItem.ItemBehind.TESTSKABELONID;

                    appControl.CommHost.RequestVehicle(appControl.CurrentTest.LASTIDX, 100, 100, appControl.CurrentTest.GUID);

                    // A template with guide entries is always opened in Guide view, whatever view
                    // it was left in.
                    if (visualInspectionViewItem.Guide.Count > 0 &&
                        visualInspectionViewItem.ViewMode != VisualInspectionTestTemplate.TestTemplateView.Guide)
                    {
                        visualInspectionViewItem.SwitchView();
                        SetViewModeDependencies(visualInspectionViewItem.ViewMode);
                    }
                }
                //Dont push faults on the stack
                if (!(viSelectedItem is VisualInspectionFault))
                {
                    visualInspection.viStack.Push(viSelectedItem);
                    SetAppButtonSwitchState();
                }
                // Only childless elements reach the navigation below. A text-type item is one
                // whose ItemType lies between TextItem and RegextTextItem in enum order.
                if (viSelectedItem.Items.Count == 0)
                {
                    if (viSelectedItem is VisualInspectionItem)
                    {
                        var iType = ((VisualInspectionItem)viSelectedItem).ItemType;
                        if (ItemType.TextItem <= iType && iType <= ItemType.RegextTextItem)
                        {
                            inavigationService.Navigate<IVIFieldViewModel>(null);
                            return;
                        }
                        else if (iType == ItemType.FaultItem)
                        {
                            if (((viSelectedItem as VisualInspectionItem)).Items.Count == 0)
                            {
                                // The fault view gets true here and false from ExecuteAddCommand.
                                inavigationService.Navigate<IVIFaultViewModel>(true);
                            }
                        }
                    }
                    if (viSelectedItem is VisualInspectionFault)
                    {
                        inavigationService.Navigate<IVIFaultViewModel>(((VisualInspectionFault)viSelectedItem).ID);
                    }
                }
                // Any item that is not a FaultItem opens the field view here, even when it has
                // children, so only fault items and non-items go on to the listing step.
                if(viSelectedItem is VisualInspectionItem)
                {
                    if(((viSelectedItem as VisualInspectionItem).ItemType != ItemType.FaultItem))
                    {
                        inavigationService.Navigate<IVIFieldViewModel>(null);
                        return;
                    }
                   
                }
                if (viSelectedItem.Items.Count > 0)
                {
                    OnPropertyChanged(nameof(VisualInspectionItemDisplayed));
                    VisualInspectionMList.Clear();
                    foreach (VisualInspectionElement item in viSelectedItem.Items)
                    {
                        VisualInspectionMList.Add(item);

                    }

                    //If the item is in a testtemplate, set the status to started
                    if (viSelectedItem is VisualInspectionTestTemplate)
                    {
                        // The test ID and status are each narrowed to a byte for the UDP message.
                        appControl.UDP.SetStatus(appControl.Settings.FCVersion, appControl.CurrentTest.GUID, (byte)visualInspection.GetTestIDForVITestTemplate(viSelectedItem as VisualInspectionTestTemplate), (byte)ItemStatusTypes.Started);
                    }
                }
            }
        }

        /// <summary>
        /// Pops one level and refills the list, then returns true. At a stack depth of one or less
        /// it first starts the saves and handles the current template before deciding. The method
        /// returns false only when the stack is empty or there is at most one test template. For
        /// example, depth 1 with three templates still pops and returns true.
        /// </summary>
        public bool ExitVIWithWarning()
        {
            VisualInspectionField field = null;
            if (appControl.VisualInspection.viStack.Count <= 1)
            {

                if (HasChanges)
                {
                    // The saves are started without waiting, so they can still be running while the
                    // status updates below are sent.
                    _ = SaveAll();
                }


                if (visualInspection.CurrentElement is VisualInspectionTestTemplate)
                {
                        // The current template's status is checked against Verified. If it is not
                        // yet Verified and any field under the template is verified, that first
                        // verified field is saved.
                        if (appControl.CurrentTest.GetVIStatus(visualInspection.GetTestIDForVITestTemplate(visualInspection.CurrentElement as VisualInspectionTestTemplate)) != (int)ItemStatusTypes.Verified &&
                            IsAnyFieldVerified(visualInspection.CurrentElement, out field))
                        {
                            CoreControl.appControl.VisualInspection.SaveField(field);
                        }
                        if (VILoaded)
                        {
                            // Sent only while an element is loaded, marking the current template's
                            // test as Canceled.
                            appControl.CommHost.SetStatus(visualInspection.GetTestIDForVITestTemplate(visualInspection.CurrentElement as VisualInspectionTestTemplate), TestStatusChange.Canceled);
                        }
                }


                if (appControl.VisualInspection.viStack.Count < 1 ||
                            (appControl.VisualInspection.TestTemplates.Count() <= 1))
                {
                    return false;
                }
            }
            appControl.VisualInspection.viStack.Pop();

            RefreshVisualInspectionItemList();
            return true;
        }

        public override bool OnBackButtonPressed()
        {

            return ExitVIWithWarning();
        }

        /// <summary>
        /// Does nothing before initialization. A current element with no children is popped, and so
        /// is one with a single child when the page is being returned to. The list is then rebuilt
        /// from the element that is current after that.
        /// </summary>
        public void RefreshVisualInspectionItemList()
        {
            if (appControl == null)
                return;
            if (visualInspection.CurrentElement.Items.Count == 0 ||
                (visualInspection.CurrentElement.Items.Count == 1 && commingBack))
                appControl.VisualInspection.viStack.Pop();

            appControl.VisualInspection.viStack.Refresh();
            VisualInspectionMList.Clear();
            foreach (VisualInspectionElement item in visualInspection.CurrentElement.Items)
            {
                VisualInspectionMList.Add(item);
            }
        }

        

        /// <summary>
        /// Does nothing unless the current element is a test template with guide entries. Otherwise
        /// it toggles the template's view, updates the label, relists the template's Items for the
        /// new view and raises the button notifications.
        /// </summary>
        public void SwitchView()
        {
            var visualInspectionViewItem = visualInspection.CurrentElement as VisualInspectionTestTemplate;
            if (visualInspectionViewItem != null && visualInspectionViewItem.Guide.Count > 0)
            { 
                visualInspectionViewItem.SwitchView();
                SetViewModeDependencies(visualInspectionViewItem.ViewMode);
                VisualInspectionMList.Clear();
                foreach (VisualInspectionElement item in visualInspectionViewItem.Items)
                {
                    VisualInspectionMList.Add(item);
                }
                SetAppButtonSwitchState(visualInspectionViewItem.ViewMode);
            }
        }


        public bool VILoaded { get { return visualInspection?.CurrentElement != null; } }
        public bool AddIsVisible { get { return VILoaded && (visualInspection.CurrentElement is VisualInspectionItem); } }

        /// <summary>
        /// Each CanExecute method here returns true, so these commands are never disabled.
        /// </summary>
        public bool CanExecuteAddCommand()
        {
            return true;
        }

        private bool CanExecuteSaveAndExitCommand()
        {
            return true;
        }

        private bool CanExecuteShowResultsCommand()
        {
            return true;
        }

        private bool CanExecuteSwitchCommand()
        {
            return true;
        }

        /// <summary>
        /// Opens the fault view with false, unlike the true that ActivateItem passes for fault
        /// items.
        /// </summary>
        private void ExecuteAddCommand()
        {
            inavigationService.Navigate<IVIFaultViewModel>(false);
        }

        private void ExecuteSwitchCommand()
        {
            SwitchView();
        }
        /// <summary>
        /// Saves every changed field, then pops back to the root and fills the list with the root's
        /// items.
        /// </summary>
        private async void ExecuteSaveAndExitCommand()
        {
            if (visualInspection.viStack.Count > 0)
            {
                await SaveAll();
                visualInspection.viStack.PopToLevel(visualInspection.rootElement);
                VisualInspectionMList.Clear();
                foreach (VisualInspectionElement item in visualInspection.CurrentElement.Items)
                {
                    VisualInspectionMList.Add(item);
                }
            }
        }

        /// <summary>
        /// Saves only fields whose IsChanged is set, one after another, awaiting each save before
        /// the next.
        /// </summary>
        private async Task SaveAll()
        {
            foreach(var vifield in CoreControl.appControl.VisualInspection.Fields)
            {
                if (vifield.IsChanged)
                    await CoreControl.appControl.VisualInspection.SaveField(vifield);
            }
        }

        /// <summary>
        /// Walks the children in order. The first verified VisualInspectionItem with a DataField is
        /// returned through anyField. At the first test template child, the result of searching
        /// that template is returned directly, so children after it are not examined.
        /// </summary>
        private bool IsAnyFieldVerified(VisualInspectionElement root, out VisualInspectionField anyField)
        {
            foreach (VisualInspectionElement item in root.Items)
            {
                if (item.IsVerified && item is VisualInspectionItem)
                {
                    var viItem = (VisualInspectionItem)item;
                    if (viItem.DataField != null)
                    {
                        anyField = viItem.DataField;
                        return true;
                    }
                }

                if (item is VisualInspectionTestTemplate)
                {
                    return IsAnyFieldVerified(item, out anyField);
                }
            }
            anyField = null;
            return false;
        }

        private void ExecuteShowResultsCommand()
        {
        }

        /// <summary>
        /// Resetting isInitialized only at the root means that leaving from a deeper level keeps
        /// the stack, and the next initialization counts as coming back.
        /// </summary>
        public void PageExit()
        {
            if (visualInspection.CurrentElement == visualInspection.rootElement)
                isInitialized = false;
        }

        /// <summary>
        /// After loading, the list is filled from the current element. At the root, a single child
        /// is opened straight away. Otherwise the root itself is pushed so the stack holds one
        /// entry. The application bar flags are refreshed last.
        /// </summary>
        private async Task Load()
        {

            await appControl.VisualInspection.Load();
            RefreshVisualInspectionItemList();
            if (visualInspection.CurrentElement == visualInspection.rootElement)
            {
                //only one element, then fire immediately
                if (visualInspection.CurrentElement.Items.Count == 1)
                    ActivateItem(visualInspection.CurrentElement.Items[0]);
                else
                    visualInspection.viStack.Push(visualInspection.CurrentElement);
            }
            RefreshApplicationBar();
        }

        private bool switchViewModeButtonVisible;

        public bool SwitchViewModeButtonVisible
        {
            get { return switchViewModeButtonVisible; }
            set { switchViewModeButtonVisible = value; OnPropertyChanged(nameof(SwitchViewModeButtonVisible)); }
        }

        /// <summary>
        /// The switch button is shown only for a test template with guide entries. The other
        /// notifications make bound visibility flags read the current element again.
        /// </summary>
        private void RefreshApplicationBar()
        {
            SwitchViewModeButtonVisible = visualInspection.CurrentElement is VisualInspectionTestTemplate && ((visualInspection.CurrentElement as VisualInspectionTestTemplate).Guide.Count > 0);
            OnPropertyChanged(nameof(VILoaded));
            OnPropertyChanged(nameof(AddIsVisible));
            OnPropertyChanged(nameof(AreCommandsDisplayed));
        }

        /// <summary>
        /// Setting the property back to null calls this method again with null, which then does
        /// nothing.
        /// </summary>
        private void SelectedVIElementChanged()
        {
            if (viewMode == VisualTestViewMode.Results)
                return;

            if (SelectedVIElement != null)
            {
                ActivateItem(SelectedVIElement);
                SelectedVIElement = null;
            }
        }

        /// <summary>
        /// Both overloads raise the same two notifications.
        /// </summary>
        private void SetAppButtonSwitchState(VisualInspectionTestTemplate.TestTemplateView testTemplateView)
        {
            
            OnPropertyChanged(nameof(SwitchViewModeText));
            OnPropertyChanged(nameof(VisualInspectionTemplateDisplayed));
        }

        private void SetAppButtonSwitchState()
        {
            OnPropertyChanged(nameof(SwitchViewModeText));
            OnPropertyChanged(nameof(VisualInspectionTemplateDisplayed));
        }

        /// <summary>
        /// Any change to the stack refreshes the bar flags and the breadcrumb collection
        /// NavigationStack.
        /// </summary>
        private void viStack_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshApplicationBar();
            OnPropertyChanged(nameof(NavigationStack));
        }

        /// <summary>
        /// Ignores the current element. Any other element makes the stack pop down to it, and its
        /// children are listed.
        /// </summary>
        public void viStack_OnElementLevelChanged(VisualInspectionElement viElement)
        {
            if (viElement != visualInspection.CurrentElement)
            {
                visualInspection.viStack.PopToLevel(viElement);
                VisualInspectionMList.Clear();
                foreach (VisualInspectionElement item in viElement.Items)
                {
                    VisualInspectionMList.Add(item);
                }
            }
        }

        /// <summary>
        /// Relists the current element's children after faults arrive.
        /// </summary>
        private void visualInspection_FaultsReceived(object sender, EventArgs e)
        {
            VisualInspectionMList.Clear();
            foreach (VisualInspectionElement item in visualInspection.CurrentElement.Items)
            { 
                VisualInspectionMList.Add(item);
            }
        }
        #endregion Private Methods
    }
}
