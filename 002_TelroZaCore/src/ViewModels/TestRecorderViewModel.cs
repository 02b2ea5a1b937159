/*
 * Exposes a TestRecorder to the UI as commands, a session list and enable flags. Transport
 * commands call the recorder and then RefreshEnabled, which re-raises change notifications for the
 * Is...Enabled properties, since those simply read the recorder's current flags. The recorder's
 * OnStatusChanged event triggers the same refresh, and OnRecordedData updates PlayProgress.
 * Sessions are loaded from the data service asynchronously after construction. Save, load, delete
 * and rename act on both the list and the store.
 */
using TelroZa.Core.Graphics;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using static TelroZa.Core.Models.TestRecorder;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.ViewModels
{
    public class TestRecorderViewModel : ViewModelBase
    {
        #region " Commands "

        public ICommand RecordCommand { get; internal set; }
        public ICommand PlayCommand { get; internal set; }
        public ICommand StopCommand { get; internal set; }
        public ICommand PauseCommand { get; internal set; }
        public ICommand RewindCommand { get; internal set; }
        public ICommand SaveCommand { get; internal set; }
        public ICommand LoadCommand { get; internal set; }
        public ICommand DeleteCommand { get; internal set; }
        public ICommand RenameCommand { get; internal set; }

        #endregion

        public ObservableCollection<RecordSession> Sessions { get; } = new ObservableCollection<RecordSession>();

        public TestRecorder Recorder { get; }


        private BrakeTest braketest;
        private IDataService dataservice;
        public TestRecorderViewModel(BrakeTest braketest, TestRecorder recorder, IDataService dataservice)
        {
            // The recorder is stopped before anything is wired up, so the page starts from a
            // stopped recorder.
            recorder.Stop();
            Recorder = recorder;

            RecordCommand = new RelayCommand(ExecuteRecordCommand);
            PlayCommand = new RelayCommand(ExecutePlayCommand);
            StopCommand = new RelayCommand(ExecuteStopCommand);
            PauseCommand = new RelayCommand(ExecutePauseCommand);
            RewindCommand = new RelayCommand(ExecuteRewindCommand);
            SaveCommand = new RelayCommand(ExecuteSaveCommand);
            LoadCommand = new RelayCommand(ExecuteLoadCommand);
            DeleteCommand = new RelayCommand(ExecuteDeleteCommand);
            RenameCommand = new RelayCommand(ExecuteRenameCommand);

            this.braketest = braketest;
            this.dataservice = dataservice;

            // LoadSessions is async void and is not awaited, so Sessions fills after the
            // constructor returns; bindings see the items arrive through the collection's change
            // events.
            LoadSessions();

            Recorder.OnStatusChanged += RefreshEnabled;
            Recorder.OnRecordedData += OnRecordedData;
        }

        private async void LoadSessions()
        {
            var all = await dataservice.GetAllRecordSessions();

            foreach(var item in all)
            {
                Sessions.Add(item);
            }
        }

        /// <summary>
        /// Ends edit mode on the previously selected session before selecting the new one, then
        /// refreshes the enable flags that depend on the selection.
        /// </summary>
        public RecordSession CurrentSession { 
            get { return Recorder.CurrentSession; }
            set
            {
                if (CurrentSession != null)
                    CurrentSession.EditMode = false;

                Recorder.CurrentSession = value;
                RefreshEnabled();
            }
        }

        #region " Handlers "
        private void ExecuteRewindCommand() => Recorder.Rewind();

        private void ExecutePauseCommand()
        {
            Recorder.Pause();
            RefreshEnabled();
        }
        private void ExecuteStopCommand()
        {
            Recorder.Stop();
            RefreshEnabled();
        }
        private void ExecutePlayCommand() 
        {
            Recorder.Play();
            RefreshEnabled();
        }
        private void ExecuteRecordCommand() 
        {
            Recorder.Record();
            RefreshEnabled();
        }
        private async void ExecuteSaveCommand()
        {
            if (Recorder.SaveEnabled)
            {
                // The insert is awaited, so the session appears in the list only after it is
                // stored.
                var session = Recorder.CurrentSession;
                try
                {
                    await dataservice.InsertAsync(session);
                }
                catch (Exception e)
                {
                    // On failure the exception is passed to DoOnException and the session is not
                    // added to the list.
                    DoOnException(e);
                    return;
                }
                Sessions.Add(session);
            }
        }
        private async void ExecuteLoadCommand()
        {
            if (Recorder.LoadEnabled)
            {
                // Children are fetched only for a selected session that has no data yet, so a
                // session that is already loaded is not read again; the recorder is rewound only
                // after a fetch.
                if(Recorder.CurrentSession != null)
                {
                    if(Recorder.CurrentSession.Data.Count == 0)
                    {
                        await dataservice.GetRecordSessionChildren(Recorder.CurrentSession);
                        Recorder.Rewind();
                        RefreshEnabled();
                    }
                }
            }
        }

        private void ExecuteDeleteCommand()
        {
            if (Recorder.DeleteEnabled)
            {
                // The session is removed from the list first, and the store delete is started
                // without being awaited, so a failing delete is not reported here.
                Sessions.Remove(Recorder.CurrentSession);
                dataservice.DeleteAsync(Recorder.CurrentSession);
                RefreshEnabled();
            }
        }


        /// <summary>
        /// Acts as a toggle: the first call puts the selected session into edit mode, and the next
        /// call writes it through SaveSession and leaves edit mode. Rename availability follows
        /// Recorder.DeleteEnabled.
        /// </summary>
        private void ExecuteRenameCommand()
        {
            if (IsRenameEnabled)
            {
                if (CurrentSession.EditMode)
                {
                    SaveSession();
                }
                else
                {
                    CurrentSession.EditMode = true;
                    OnPropertyChanged("EditMode");
                }
            }
        }
        #endregion
        private void SaveSession()
        {
            // UpdateAsync is not awaited, so edit mode ends before the store update finishes.
            dataservice.UpdateAsync(CurrentSession);
            CurrentSession.EditMode = false;
            OnPropertyChanged("EditMode");
        }
        #region " Refresh Control Enabled "

        private void RefreshEnabled()
        {
            OnPropertyChanged("IsSaveEnabled");
            OnPropertyChanged("IsLoadEnabled");
            OnPropertyChanged("IsDeleteEnabled");
            OnPropertyChanged("IsStopEnabled");
            OnPropertyChanged("IsSelectionEnabled");
            OnPropertyChanged("IsPlayEnabled");
            OnPropertyChanged("IsStopEnabled");
            OnPropertyChanged("IsRecordEnabled");
            OnPropertyChanged("IsPauseEnabled");
            OnPropertyChanged("IsRenameEnabled");
        }

        public bool IsSaveEnabled { get => Recorder.SaveEnabled; }
        public bool IsLoadEnabled { get => Recorder.LoadEnabled; }
        public bool IsDeleteEnabled { get => Recorder.DeleteEnabled; }
        public bool IsStopEnabled { get => Recorder.StopEnabled; }
        public bool IsPlayEnabled { get => Recorder.PlayEnabled; }
        public bool IsRecordEnabled { get => Recorder.RecordEnabled; }
        public bool IsPauseEnabled { get => Recorder.PauseEnabled; }
        public bool IsRenameEnabled { get => Recorder.DeleteEnabled; }
        /// <summary>
        /// Session selection is allowed only while the recorder is idle.
        /// </summary>
        public bool IsSelectionEnabled { get => Recorder.Activity == RecorderActivity.idle ? true : false; }
        #endregion


        #region " EventHandlers "
        public void OnRecordedData(RecordedData data)
        {
            OnPropertyChanged("PlayProgress");
        }
        #endregion

        #region " Properties "

        /// <summary>
        /// Fraction of the session played, computed as (SequenceNo + 1) / data count; for example,
        /// SequenceNo 49 of 100 items gives 0.5. The ?? applies to the whole quotient, so a missing
        /// current data item or session yields 0.
        /// </summary>
        public double PlayProgress
            => ((double?)Recorder.CurrentData?.SequenceNo + 1) / ((double?)Recorder.CurrentSession?.Data.Count) ?? 0; 
        #endregion
    }
}
