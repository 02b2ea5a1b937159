/*
 * Runs a tint (opacity) test screen for the vehicle at the head of the queue: it starts the test's
 * communication, collects the readings it receives and sends them as a result message. On
 * appearing it subscribes ReceiveData and the connection-status handler to the current test slot's
 * communication, and on disappearing it stops the test and removes both handlers, so the two calls
 * must stay paired. Incoming readings go through UpdateList into OpacityMeasurements, which keeps
 * the latest eight. Saving encodes those readings with test and operator data in PrepareForSending
 * and hands the string to UDP before closing.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Enums;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Text;

namespace TelroZa.Core.ViewModels
{    
    public class TintViewModel : TestViewModel
    {
        /// <summary>
        /// Bound list of readings shown on screen; UpdateList trims it to the eight most recent
        /// values.
        /// </summary>
        public ObservableCollection<Int32> OpacityMeasurements { get; } = new ObservableCollection<Int32>();
        private List<Int32> tempOpacityMeasurements = new List<Int32>();
        private String TestedVehicleReg = "";
        /// <summary>
        /// Holds the last batch passed to UpdateList; it is emptied on appearing and disappearing,
        /// so a non-empty list means data arrived during the current visit.
        /// </summary>
        private IList<Int32> oldOpacityMeasurements = new List<Int32>();
        /// <summary>
        /// Time of the last received batch, refreshed by both ReceiveData overloads.
        /// </summary>
        private DateTime dtDataReceived = DateTime.Now;

        private const Boolean ListIsClearedOnRead = true;

        private TintTest test;

        public TintViewModel(IDataService dataService, ISettingsMenuHandler settingsMenuHandler, ICommunicationHost communicationHost, TintTest test) : base(settingsMenuHandler)
        {
            // The button can only run while no start request is in progress.
            ButtonCommand = new RelayCommand<Object>(ExecuteButtonCommand, () => NotRequestingData);
            SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand);
            AppControl.CurrentTestSlot.Test = test;
            this.test = test;
        }

        /// <summary>
        /// Shows "Read data" once the link is up or a batch has arrived since the screen appeared;
        /// otherwise it shows the start text.
        /// </summary>
        public String ButtonText => test.Communication.Connection.Connected || oldOpacityMeasurements.Count > 0 ? Translate("_ReadData", "Read data") : Translate("_Start");

        public ICommand ButtonCommand { get; }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Earlier readings are kept when the same registration is opened again. They are
            // discarded only for a new vehicle or in anonymous mode, which also resets the
            // connected flag.
            if (TestedVehicleReg != AppControl.Queue.CurrentQueueObject.RegNo || AppControl.AnonymousMode)
            { 
                OpacityMeasurements.Clear();
                TestedVehicleReg = AppControl.Queue.CurrentQueueObject.RegNo;
                Connected = false;
            }
            oldOpacityMeasurements.Clear();
            CoreControl.appControl.CurrentTestSlot.Test.Communication.OnDataList += ReceiveData;
            CoreControl.appControl.CurrentTestSlot.Test.Communication.OnCommunicationStatusChangedEvent += CoreControl.appControl.OnConnectionStatusChanged;            
            base.OnAppearing();
            // Passing true starts the whole test rather than only the communication link.
            RequestData(true);
        }

        public override void OnDisappearing()
        {
            oldOpacityMeasurements.Clear();
            test.Stop();
            CoreControl.appControl.CurrentTestSlot.Test.Communication.OnDataList -= ReceiveData;
            CoreControl.appControl.CurrentTestSlot.Test.Communication.OnCommunicationStatusChangedEvent -= CoreControl.appControl.OnConnectionStatusChanged;
            base.OnDisappearing();
        }

        private Boolean canExecuteSaveAndExitCommand()
        {
            return (OpacityMeasurements.Count > 0);
        }

        private void ExecuteButtonCommand(Object p)
        {
            RequestData(false);
        }

        private Boolean connected = false;
        public Boolean NotConnected => !Connected && !RequestingData;
        /// <summary>
        /// Setting this also raises NotConnected, because that value is derived from it.
        /// </summary>
        public Boolean Connected
        {
            get
            {
                return connected;
            }
            set
            {
                connected = value;
                OnPropertyChanged("Connected");
                OnPropertyChanged("NotConnected");
            }
        }

        private Boolean requestingData = false;
        public Boolean NotRequestingData => !RequestingData;
        /// <summary>
        /// Setting this raises NotConnected as well as NotRequestingData, since both depend on it.
        /// </summary>
        public Boolean RequestingData
        {
            get
            {
                return requestingData;
            }
            set
            {
                requestingData = value;
                OnPropertyChanged("RequestingData");
                OnPropertyChanged("NotRequestingData");
                OnPropertyChanged("NotConnected");
            }
        }

        /// <summary>
        /// The RequestingData flag drops a second call while one is running. The start runs on a
        /// worker task: the first request starts the test, and later button presses restart the
        /// communication with argument 0. Any exception counts as not connected. Afterwards the
        /// flag is cleared and ButtonText is refreshed.
        /// </summary>
        private async void RequestData(Boolean viaTestStart)
        {
            if (RequestingData) return;
            RequestingData = true;
            Task.Run(async () =>
            {
                try
                {
                    if (viaTestStart)
                    {
                        Connected = await test.Start();
                    }
                    else
                    {
                        Connected = await test.Communication.Start(0);
                    }
                }
                catch
                {
                    Connected = false;
                }
                RequestingData = false;        
                OnPropertyChanged(nameof(ButtonText));
            }); 
         }

        private void RequestDatatimer_Tick(Object state)
        {
            if (dtDataReceived.AddSeconds(2) < DateTime.Now)
            {
                RequestData(false);
            }
        }

        private Int32 SearchSubList(IList<Int32> list, IList<Int32> sublist, Boolean forward = true)
        {
            int i, j;
            var match = true;
            if (sublist.Count <= list.Count)
            {
                for (i = 0; i < list.Count - sublist.Count + 1; i++)
                {
                    if (!forward) i = list.Count - sublist.Count - i;
                    match = true;
                    for (j = 0; j < sublist.Count; j++)
                    {
                        if (list[i + j] != sublist[j])
                        {
                            match = false;
                            break;
                        }
                    }
                    if (match)
                    {
                        break;
                    }
                }

                if (match)
                {
                    return forward ? i : list.Count - i - sublist.Count;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Every value in newlist is appended, and then the oldest entries are removed from the
        /// front. For example, 6 existing plus 4 new readings gives 10, and removing the first 2
        /// leaves the latest 8.
        /// </summary>
        private void UpdateList(IList<Int32> newlist)
        {
            Int32 i, len;

            len = newlist.Count;
            if (len > 0)
            {
                for (i = (newlist.Count - len); i < newlist.Count; i++)
                {
                    OpacityMeasurements.Add(newlist[i]);
                }

                while (OpacityMeasurements.Count > 8)
                {
                    OpacityMeasurements.RemoveAt(0);
                }

                // Storing the batch makes ButtonText switch to the read-data label.
                oldOpacityMeasurements = newlist;

                OnPropertyChanged("ButtonText");
            }
        }

        public ICommand SaveAndExitCommand { get; internal set; }

        /// <summary>
        /// Each byte becomes one reading, so values from this overload lie between 0 and 255.
        /// </summary>
        public async void ReceiveData(Byte[] data)
        {
            IList<Int32> ldata = new List<Int32>();
            foreach (var b in data)
            {
                ldata.Add(b);
            }
            UpdateList(ldata);
            this.dtDataReceived = DateTime.Now;
        }

        public async void ReceiveData(IList<Int32> data)
        {
            UpdateList(data);
            this.dtDataReceived = DateTime.Now;
        }

        private async void ExecuteSaveAndExitCommand()
        {
            String outgoing = PrepareForSending();
            // The result is sent first and the screen closes afterwards, whatever the send does.
            CoreControl.appControl.UDP.Send(1, CommSend.TintTestResult, outgoing, true);
            CloseAction?.Invoke();
        }

        /// <summary>
        /// The result is built as one string: a leading char 1, the test GUID and user GUID, the
        /// device name padded to GUID length, and then start, end and elapsed times. A flag char
        /// follows (0 if editable, 1 if not), then the reading count and each reading, one char
        /// apiece. With readings 12 and 40 the tail is the chars 2, 12, 40.
        /// </summary>
        public String PrepareForSending()
        {
            StringBuilder outgoing = new StringBuilder();
            DateTime dtStart = CoreControl.appControl.CurrentTestSlot.Test.StartTime;
            outgoing.Append((Char)1);
            outgoing.Append(CoreControl.appControl.CurrentTest.GUID);//Guid van test
            outgoing.Append(MyVar.UserGuid);
            outgoing.Append(MyVar.CurrentBTname.PadRight(MyVar.EmptyGuid.Length));
            outgoing.Append(StringLib.ConvertToDelphiTime(dtStart));
            outgoing.Append(StringLib.ConvertToDelphiTime(DateTime.Now));
            outgoing.Append(StringLib.ConvertToDelphiTime(DateTime.Now.Subtract(dtStart)));
            outgoing.Append((Char)(IsEditable ? 0 : 1));
            outgoing.Append((Char)OpacityMeasurements.Count);
            foreach (var m in OpacityMeasurements)
            {
                outgoing.Append((Char)m);
            }
           
            return outgoing.ToString();
        }
    }
}
