/*
 * Sets up a smoke test by choosing a device communication object from the selected tester's code.
 * Every constructor ends in Initialize, which marks the test as Smoke and calls SetCommunication
 * with null. That call always fetches the smoke view model. When a tester is selected, it also
 * builds a communication object from the tester's Bluetooth connection and that view model.
 * Because Initialize passes null, a tester-based object replaces any communication given to the
 * first constructor whenever a tester is selected.
 */
using Autofac;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Services;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.InspectionTest
{
    public class SmokeTestHelper : TestBase
    {
        public ISmokeViewModel Model;
        private IComponentContext builder;
                
        public SmokeTestHelper(CommunicationBase communication, ICommunicationHost communicationHost) : base(communication, communicationHost)
        {
            Initialize();
        }
        public SmokeTestHelper (InspectionTester tester, ICommunicationHost communicationHost): base(null, communicationHost)
        {
            Initialize();            
        }

        public SmokeTestHelper(InspectionTester tester, ICommunicationHost communicationHost, IComponentContext builder) : base(null, communicationHost)
        {
            Initialize();
            this.builder = builder;
        }
        /// <summary>
        /// Kept across calls so that repeated SetCommunication runs for an MDO2 tester reuse one
        /// object. The TestBase Communication setter only acts on a changed value, so reassigning
        /// the same object does not subscribe the status handler again.
        /// </summary>
        private MDO2Bluetooth MDOComm;
        protected override void SetCommunication(CommunicationBase communication = null)
        {
            if (communication == null)
            {
                // Fetched before the tester check, so Model is set even when no tester is selected
                // and no communication is built.
                Model = LocatorService.SmokeViewModel("");
                if (SelectedTester == null)
                    return;

                switch (SelectedTester.Code)
                {                    
                    case "CA30":
                        this.Communication = new CommCap3030(SelectedBluetoothTesterConnection, Model);                        
                        break;
                    case "BE35":
                    case "BE15":
                    case "BE25":
                        this.Communication = new CommBoschBEAx50Smoke(SelectedBluetoothTesterConnection, Model);                        
                        break;
                    case "MDO2":
                        if (MDOComm == null)
                            MDOComm = new MDO2Bluetooth(SelectedBluetoothTesterConnection, Model);
                        this.Communication = MDOComm;
                        break;
                    case "OPUS":
                        this.Communication = new CommOpus4050Smoke(SelectedBluetoothTesterConnection, Model);
                        break;
                    case "BEA3":
                        this.Communication = new CommBoschBEA3Smoke(SelectedBluetoothTesterConnection, Model);
                        break;
                    // CA32 and any code not listed above fall through to the CAP3200 smoke
                    // communication.
                    case "CA32":
                    default:
                        this.Communication = new CommCAP3200Smoke(SelectedBluetoothTesterConnection, Model);
                        break;
                }                
            }
        }

        private void Initialize()
        {
            TypeID = TestType.Smoke;            
            SetCommunication(null);

        }
           
    }
}
