/*
 * Backs the inspection-result page: the user picks a result and a condition for the visual
 * inspection, then saves, cancels or finalizes the test. The constructor blocks until the shared
 * item list, the inspection data and both pick lists are loaded. It then subscribes to result
 * warnings from CommHost and asks for one, so the warning text, severity and finalize permission
 * arrive asynchronously through ReceiveResultWarning. Finalizing asks for confirmation and may go
 * through a login page first; the login's dialog callbacks then resume it through the shared
 * _finalizeInProgress flag.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.VisualInspection;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels
{
    public class InspectionResultViewModel : ViewModelBase, IInspectionResultViewModel, INotifyOnDialogEvents
    {
        /// <summary>
        /// Fallback field IDs, used when the predefined field lookup in GetConditionIndex or
        /// GetResultIndex returns zero or less.
        /// </summary>
        private const int conditionsID = 524;
        private const int inspecResultID = 488;
        private readonly IDataService dataService;
        private readonly INavigationService navigationService;

        private string inspectionWarning;
        /// <summary>
        /// Both are read through CoreControl.appControl on each access, so they follow whatever
        /// object is currently assigned there.
        /// </summary>
        private TSettings Settings => CoreControl.appControl.Settings;
        private TVisualInspection VisualInspection => CoreControl.appControl.VisualInspection;

        private byte[] _signatureBytes;
        private ITAppControl appControl;
        private string resultText;
        private int severity;
        private bool _finalizeInProgress;

        public byte[] SignatureBytes
        {
            get => _signatureBytes;
            set
            {
                // Stores a copy, so later changes to the caller's array do not reach the stored
                // signature; a null value is not accepted here.
                _signatureBytes = new byte[value.Length];
                Array.Copy(value, _signatureBytes, value.Length);
            }
        }

        /// <summary>
        /// Finalizing is allowed until a received warning says otherwise.
        /// </summary>
        public bool allowFinalize = true;

        public InspectionResultViewModel(INavigationService navigationService, IDataService dataService, ITAppControl appcontrol)
        {
            this.navigationService = navigationService;
            this.dataService = dataService;
            this.appControl = appcontrol;

            ResultListIndex = 0;
            TermsOfUseListIndex = 0;

            ResultsList = new ObservableCollection<FieldTypeItems>();
            // Index 0 of each list is a placeholder with FAULTITEMID -1, which is why the Visible
            // properties test for a count above 1 and SaveResult requires ResultListIndex > 0.
            ResultsList.Add(new FieldTypeItems { DESCRIPTION = Translate("_SystemResult"), FAULTITEMID = -1 });

            TermsOfUseList = new ObservableCollection<FieldTypeItems>();
            TermsOfUseList.Add(new FieldTypeItems { DESCRIPTION = " - ", FAULTITEMID = -1 });

            this.SaveAndExitCommand = new RelayCommand(ExecutSaveAndExitCommand);
            this.CancelCommand = new RelayCommand(ExecutCancelCommand);
            this.ShowOverviewCommand = new RelayCommand(ExecuteShowOverviewCommand);
            // The command's CanExecute follows AllowFinalize, which ReceiveResultWarning updates.
            this.FinalizeCommand = new RelayCommand(ExecuteFinalizeCommand, () => { return this.AllowFinalize; });

            // A fresh visual inspection is assigned before the VisualInspection property is read
            // below.
            CoreControl.appControl.VisualInspection = TVisualInspection.New(appControl);

            // LoadList looks items up in MyVar.ItemList, so that list must be filled before the
            // lists are built; it is loaded only once per process.
            if (MyVar.ItemList.Count == 0)
            {
                Task.Run(async () =>
                {
                    await LoadItemList();
                }).Wait();
            }

            if (this.VisualInspection != null)
            {
                var t1 = Task.Run(async () => { await appControl.VisualInspection.Load(); });

                var t2 = Task.Run(async () =>
                {
                    var inspecresultFieldidIndex = await GetResultIndex();
                    foreach (var item in await LoadList(inspecresultFieldidIndex))
                    {
                        ResultsList.Add(item);
                    }
                });

                var t3 = Task.Run(async () =>
                {
                    var conditionIndex = await GetConditionIndex();
                    foreach (var item in await LoadList(conditionIndex))
                    {
                        TermsOfUseList.Add(item);
                    }
                });

                // The constructor returns only after the inspection data and both pick lists are
                // loaded.
                Task.WaitAll(t1, t2, t3);
            }

            // The reply to the request below arrives through this event.
            CoreControl.appControl.CommHost.OnResultWarningReceived += ReceiveResultWarning;
            RequestInspectionWarning();
        }

        public void RequestInspectionWarning()
        {
            // Clears the old text so the page shows no stale warning while the new one is awaited.
            InspectionWarning = "";
            CoreControl.appControl.CommHost.RequestInspectionWarning();
        }

        public bool VisibleResult => ResultsList.Count > 1;
        public bool VisibleCondition => TermsOfUseList.Count > 1;
        public bool VisibleSignature => Settings.Signature;

        public ICommand CancelCommand { get; }
        public ICoreDispatcher CoreDispatcher { get; set; }
        public ICommand FinalizeCommand { get; }

        public string InspectionWarning
        {
            get { return inspectionWarning; }
            set
            {
                if (inspectionWarning != value)
                {
                    inspectionWarning = value;
                    OnPropertyChanged(nameof(InspectionWarning));
                }
            }
        }

        public string ResultText
        {
            get => resultText;
            set
            {
                if (resultText != value)
                {
                    resultText = value;
                    OnPropertyChanged(nameof(ResultText));
                }
            }
        }

        public int Severity
        {
            get => severity;
            set
            {
                if (severity != value)
                {
                    severity = value;
                    OnPropertyChanged(nameof(Severity));
                }
            }
        }

        public bool AllowFinalize
        {
            get => allowFinalize;
            set
            {
                if (allowFinalize != value)
                {
                    allowFinalize = value;
                    OnPropertyChanged(nameof(AllowFinalize));
                }
            }
        }

        protected override string GetPageTitle() => "_InspectionResult";

        /// <summary>
        /// The warnings are taken while the page shows; a closed page no longer reacts to them.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps a single subscription, since the constructor has
            // already subscribed once.
            CoreControl.appControl.CommHost.OnResultWarningReceived -= ReceiveResultWarning;
            CoreControl.appControl.CommHost.OnResultWarningReceived += ReceiveResultWarning;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            CoreControl.appControl.CommHost.OnResultWarningReceived -= ReceiveResultWarning;
        }
        public int ResultListIndex { get; set; }
        public ObservableCollection<FieldTypeItems> ResultsList { get; set; }
        public ICommand SaveAndExitCommand { get; internal set; }
        public ICommand ShowOverviewCommand { get; internal set; }
        public ObservableCollection<FieldTypeItems> TermsOfUseList { get; set; }
        public int TermsOfUseListIndex { get; set; }

        public override async void ExitWithWarning()
        {
            // With unsaved changes the user must confirm; "_No" leaves the page open.
            if (IsChanged)
            {
                var buttons = new Dictionary<string, Action>();
                buttons.Add("_Yes", () => CloseAction());
                buttons.Add("_No", () => { });

                await LocatorService.DialogMessage.ShowAsync($"_Exit {PageTitle}", "_ExitWithoutSaving", buttons);
            }
            else
            {
                CloseAction();
            }
        }

        public void FinalizeTest()
        {
            ForcePrint();
            SendVehicleLogOnTime();
        }

        public async Task SaveSignature()
        {
            // check if you need signature in reportgenerator to append your signature
            if (Settings.Signature)
            {
                // Sent only when signatures are enabled in the settings; SignatureBytes must have
                // been set before this is called.
                await CoreControl.appControl.UDP.Send(MyVar.BrakeSystem, Communication.CommSend.Signature, SignatureBytes);
            }
        }

        public async Task<bool> SaveResult()
        {
            try
            {
                // Gem tekst for "Yderl./rop./skader" og "Generel vur./anm."
                if (ResultListIndex > 0)
                {
                    // The field IDs are looked up again at save time, using the same fallbacks as
                    // at load.
                    var faultitemidIndex = await GetResultIndex();
                    await VisualInspection.SetFieldValue(faultitemidIndex, ResultsList[ResultListIndex].FAULTITEMID);
                    var termsIndex = await GetConditionIndex();
                    // The condition can still be the placeholder at index 0, in which case -1 is
                    // written for it.
                    await VisualInspection.SetFieldValue(termsIndex, TermsOfUseList[TermsOfUseListIndex].FAULTITEMID);
                    await VisualInspection.SendFaultLog();
                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                // Errors are passed to DoOnException and reported as false rather than thrown to
                // the caller.
                DoOnException(e);
                return false;
            }
        }

        private void ExecutCancelCommand()
        {
            ExitWithWarning();
        }

        private async void ExecuteFinalizeCommand()
        {
            // Checked again here as well as in the command's CanExecute.
            if (AllowFinalize)
            {
                var buttons = new Dictionary<string, Action>();
                buttons.Add("_Yes", async () =>
                {
                    // With a password required, finalizing is deferred: the flag marks it as
                    // pending and OnDialogOK finishes it after the login page reports success.
                    if (CoreControl.appControl.Settings.UsesPasswordOnfinalize)
                    {
                        _finalizeInProgress = true;
                        navigationService.Navigate<LoginViewModel>(this);
                    }
                    else
                    {
                        Finalize();
                    }
                });
                buttons.Add("_No", () => { });

                await LocatorService.DialogMessage.ShowAsync("_Finalize", "_AreYouSureYouWantToFinalize", buttons);
            }
        }

        private async void Finalize()
        {
            // Saves the chosen values, then sends the print request and log-on time, then returns
            // to the root page.
            await SaveResult();
            FinalizeTest();
            if (_finalizeInProgress)
            {
                // Only on the path through the login page, the return to root waits 500 ms before
                // the pending flag is cleared.
                await Task.Delay(500);
                _finalizeInProgress = false;
            }
            LocatorService.Navigation.PopToRootAsync();
        }

        public void OnDialogOK()
        {
            // Resumes a finalize that was deferred to the login page, and only when that dialog's
            // result was true.
            if (_finalizeInProgress && lastDialogResult == true)
            {
                Finalize();
            }
        }

        public void OnDialogClose()
        {
            // Closing the login dialog cancels a pending finalize, so a later OnDialogOK does
            // nothing.
            _finalizeInProgress = false;
        }

        private void ExecuteShowOverviewCommand()
        {
            new LocatorService().NavigationService().Navigate<IOverviewResultsViewModel>(null);
        }

        private async void ExecutSaveAndExitCommand()
        {
            await SaveResult();
            CloseAction();
        }

        private async Task ForcePrint()
        {
            // The request string joins the test GUID, the operator Guid and the current time in
            // Delphi format.
            var guid = CoreControl.appControl.CurrentTest.GUID;
            guid += CoreControl.appControl.CurrentOperator.Guid;
            guid += StringLib.ConvertToDelphiTime(DateTime.Now);

            await CoreControl.appControl.UDP.SendRequest(MyVar.BrakeSystem, Communication.CommRequest.RequestPrintSelectedReport, guid, false);
        }

        private async Task<int> GetConditionIndex()
        {
            // Predefined field 80 is asked for first; a result of 0 or below falls back to
            // conditionsID, 524.
            var result = await VisualInspection.ActualPredefinedFieldID(80);
            if (result <= 0)
                result = conditionsID;
            return result;

        }

        private async Task<int> GetResultIndex()
        {
            // Same pattern with predefined field 79, falling back to inspecResultID, 488.
            var result = await VisualInspection.ActualPredefinedFieldID(79);
            if (result <= 0)
                result = inspecResultID;
            return result;
        }

        private async Task LoadItemList()
        {
            // Each test item is copied field by field into a TTestRecord keyed by its item ID.
            var items = await dataService.GetTestItemsAsync();
            foreach (var item in items)
            {
                TTestRecord itemRecord = new TTestRecord();
                itemRecord.ID = item.ITEMID;
                itemRecord.Description = item.DESCRIPTION;
                itemRecord.Code = item.CODE;
                itemRecord.ExistsInGroup = item.EXISTSINGROUP;
                itemRecord.Place = item.PLACE;
                itemRecord.ClassGroup = item.CLASSGROUP;
                itemRecord.WhereOnVehicle = item.WHEREONVEHICLE;
                itemRecord.Reason = item.REASON;
                itemRecord.Choice = item.CHOICE;
                itemRecord.Faults = item.FAULTS;
                itemRecord.FieldTypes = item.FIELDTYPES;
                itemRecord.Itemtype = item.ITEMTYPE;
                itemRecord.Predefinedfieldid = item.PREDEFINEDFIELDID;
                itemRecord.TestMeasurement = item.TESTMEASUREMENT;

                // For duplicate IDs the first record is kept and later ones are skipped.
                if (!MyVar.ItemList.ContainsKey(itemRecord.ID))
                {
                    MyVar.ItemList.Add(itemRecord.ID, itemRecord);
                }
            }
        }

        private async Task<IEnumerable<FieldTypeItems>> LoadList(int id)
        {
            // Returns an empty list when the ID is not in MyVar.ItemList, which leaves only the
            // placeholder in the pick list.
            IEnumerable<FieldTypeItems> result = new List<FieldTypeItems>();
            if (MyVar.ItemList.ContainsKey(id))
            {
                if (MyVar.ItemList.TryGetValue(id, out var item))
                {
                    // The item's FieldTypes value is converted and searched with StringLib, and
                    // the index found selects which field type items are fetched.
                    var idx = StringLib.StringSearch(StringLib.StringConvert(item.FieldTypes), 1);
                    result = await dataService.GetFieldTypeItemsAsync(idx);
                }
            }

            return result;
        }

        private void ReceiveResultWarning(string warning, string result, int severity, bool allowfinalize)
        {
            // Updates are moved onto the UI dispatcher; with no dispatcher set, the warning is
            // dropped.
            if (this.AppControl.CoreDispatcher != null)
            {
                this.AppControl.CoreDispatcher.BeginInvoke(() =>
                {
                    InspectionWarning = warning;
                    ResultText = result;
                    Severity = severity;
                    AllowFinalize = allowfinalize;
                    // AcceptChanges is called after all four properties are set from the received
                    // warning.
                    AcceptChanges();
                });
            }
        }

        private async Task SendVehicleLogOnTime()
        {
            var guid = CoreControl.appControl.CurrentTest.GUID;
            guid += CoreControl.appControl.CurrentOperator.Guid;
            // The string joins the test GUID, the operator Guid, the test start time and the
            // current time, both times in Delphi format.
            guid += StringLib.ConvertToDelphiTime(MyVar.StartTime);
            guid += StringLib.ConvertToDelphiTime(DateTime.Now);
            await CoreControl.appControl.UDP.Send(MyVar.BrakeSystem, Communication.CommSend.VehicleLogOnTime, guid);
        }
    }
}
