/*
 * Drives the tachograph test page. The test is stored in the current test slot, started when the
 * page appears and stopped when the page leaves. Two properties read and write the completion flag
 * and the next approval date directly on the current test. The save command serializes these
 * values, together with the test's GUIDs and times, into one string, sends it over UDP and then
 * closes the page.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Text;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class TachoViewModel : TestViewModel
    {
        private const bool ListIsClearedOnRead = true;
        private TachographTest test;
        private ICommunicationHost communicationHost;

        public TachoViewModel(IDataService dataService, ISettingsMenuHandler settingsMenuHandler, ICommunicationHost communicationHost, TachographTest test) : base(settingsMenuHandler)
        {
            this.communicationHost = communicationHost;
            SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand);
            // Storing the test in the slot is what lets PrepareForSending read its StartTime
            // later.
            AppControl.CurrentTestSlot.Test = test;
            this.test = test;
        }

        public DateTime NextApprovalDate
        {
            get => AppControl.CurrentTest.TachographNextApprovalDate;
            set => AppControl.CurrentTest.TachographNextApprovalDate = value;
        }
        public bool InspectionCompleted
        {
            get => AppControl.CurrentTest.TachographInspectionCompleted;
            set => AppControl.CurrentTest.TachographInspectionCompleted = value;
        }


        public override void OnAppearing()
        {
            base.OnAppearing();

            test.Start();
        }

        public override void OnDisappearing()
        {
            test.Stop();
            base.OnDisappearing();
        }
     

        #region " Commands "
        public ICommand SaveAndExitCommand { get; internal set; }
        /// <summary>
        /// CloseAction runs only after the send has completed without throwing, so the page stays
        /// open if sending fails.
        /// </summary>
        private async void ExecuteSaveAndExitCommand()
        {
            string s = PrepareForSending();

            await AppControl.UDP.Send((byte)1,
                CommSend.TachografResult, s, true);


            CloseAction();
        }
        #endregion
        /// <summary>
        /// Fields are concatenated without separators in a fixed order: test GUID, user GUID, an
        /// empty unit GUID, start time, end time, elapsed time, a NUL character, the completion
        /// flag as char 1 or 0, and the next approval date. Times go through
        /// StringLib.ConvertToDelphiTime.
        /// </summary>
        public string PrepareForSending()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(CoreControl.appControl.CurrentTest.GUID);  // Fordonets GUID
            sb.Append(MyVar.UserGuid);                           // User GUID
            sb.Append(MyVar.EmptyGuid);                          // Unit GUID

            DateTime dt = CoreControl.appControl.CurrentTestSlot.Test.StartTime;


            sb.Append(StringLib.ConvertToDelphiTime(dt));  // StartTime
            sb.Append(StringLib.ConvertToDelphiTime(DateTime.Now)); // EndTime
            sb.Append(StringLib.ConvertToDelphiTime(DateTime.Now.Subtract(dt)));           // TestTime         

            sb.Append('\0');

            sb.Append((InspectionCompleted ? (char)(1) : (char)0));
            sb.Append(StringLib.ConvertToDelphiTime(NextApprovalDate));  // NextDateTime

            return sb.ToString();
        }

    }
}
