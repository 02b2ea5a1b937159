/*
 * Shared base for inspection tests: holds the device communication object, the host that receives
 * test status, the test type and the start time. Assigning Communication subscribes to its status
 * event and immediately passes the current connection state to the virtual ConnectionStatusChanged
 * hook. Start and Stop report Started or Canceled to the host under the TestID mapped from TypeID,
 * then start or stop the communication. SelectedTester and SelectedBluetoothTesterConnection are
 * read afresh on each access from the application's current test slot.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Services;
using TelroZa.Core.ViewModels;
using System;
using System.Threading.Tasks;

namespace TelroZa.Core.InspectionTest
{
    public class TestBase : ViewModelBase, IDisposable
    {
        private CommunicationBase communication;
        public ICommunicationHost CommunicationHost;
        public string GUID;

        public TestType TypeID;

        public CommunicationBase Communication
        {
            get
            {
                return communication;
            }
            set
            {
                // Only a different, non-null value subscribes. Because the base constructor
                // assigns this property, a derived override of ConnectionStatusChanged runs before
                // the derived constructor body.
                if (value != communication)
                {
                    communication = value;
                    if (value == null)
                        return;
                    this.Communication.OnCommunicationStatusChangedEvent += OnConnectionStatusChanged;
                    OnConnectionStatusChanged(this.Communication, this.Communication.FCConnected);
                }
            }
        }

        public InspectionTester SelectedTester
        {
            get { return CoreControl.appControl.CurrentTestSlot?.Tester; }
        }

        //Could be used to override and fetch bluetooth slightly different
        protected virtual IBluetooth getSelectedTesterConnection(string btName)
        {            
            return LocatorService.BluetoothService(btName);
        }

        //Selected tester bluetooth.
        public IBluetooth SelectedBluetoothTesterConnection
        {
            get
            {
                // With no tester selected, the lookup is made with an empty device name.
                string deviceName = SelectedTester == null ? String.Empty : SelectedTester.BluetoothName;
                return getSelectedTesterConnection(deviceName);
            }            
        }

        /// <summary>
        /// Set when the object is created; Start does not reset it.
        /// </summary>
        public DateTime StartTime = DateTime.Now;
        

        #region Methods

        public TestBase(CommunicationBase communication, ICommunicationHost communicationHost = null)
        {
            this.Communication = communication;
            this.CommunicationHost = communicationHost;
        }

        protected virtual void ConnectionStatusChanged(CommunicationBase sender, bool? connected)
        { }

        protected virtual void SetCommunication(CommunicationBase communication = null)
        { }

        public virtual async Task<bool> Start()
        {
            // With a null host, the null-conditional call skips its arguments, so TestTypeToTestID
            // is not evaluated and cannot throw.
            CommunicationHost?.SetStatus(TestTypeToTestID(TypeID), TestStatusChange.Started);
             
            // Returns false without starting anything when no communication is set.
            return Communication != null && await Communication.Start(0);            
        }

        public virtual async Task Stop()
        {
            // Reports Canceled on every Stop, including the Stop that derived Start overrides run
            // first.
            CommunicationHost?.SetStatus(TestTypeToTestID(TypeID), TestStatusChange.Canceled);

            if (Communication != null)
                await Communication.Stop();
        }

        public void OnConnectionStatusChanged(CommunicationBase sender, bool? connected)
        {
            ConnectionStatusChanged(sender, connected);
        }

        private TestID TestTypeToTestID(TestType testType)
        {
            switch (testType)
            {
                case TestType.Brake: return TestID.BT;
                case TestType.Gas: return TestID.Gas;
                case TestType.Headlight: return TestID.HeadLight;
                case TestType.Noise: return TestID.Noise;
                case TestType.OBD: return TestID.OBD;
                case TestType.Smoke: return TestID.Smoke;
                case TestType.Sideslip: return TestID.Sideslip;
                case TestType.Suspension: return TestID.Suspension;
                case TestType.Speed: return TestID.Speed;
                case TestType.TyreWear: return TestID.TreadWear;
                case TestType.TyrePressure: return TestID.TyrePressures;
                case TestType.TyreLoadIndex: return TestID.TyreLoadIndex;
                case TestType.Tint: return TestID.Tint;
                case TestType.Tacho: return TestID.Tachograph;
                case TestType.Visual: return TestID.Visual1;
                // Any type without a mapping, such as Emission, throws here, which makes Start and
                // Stop throw whenever a host is set.
                default: throw new Exception("Test type " + testType.ToString() + " has no coresponding TestID");
            }

        }
        #endregion Methods


        public virtual void Dispose()
        {
            Communication?.Dispose();
        }
    }
}
