/*
 * Runs an OBD test over a communication object supplied by the caller, binding it to the selected
 * Bluetooth tester connection each time Start is called.
 */
namespace TelroZa.Core.InspectionTest
{
    using System.Threading.Tasks;
    using TelroZa.Core.Communication;
    using TelroZa.Core.Communication.Interfaces;
    using TelroZa.Core.Communication.OBD;

    public class OBDTest : TestBase
    {
        private CommCAP4350OBD obdCommunication;

        public OBDTest(ICommunicationHost communicationHost, CommCAP4350OBD communication) : base(null, communicationHost)
        {
            this.TypeID = TelroZa.Core.InspectionTest.TestType.OBD;

            SetCommunication(communication);
            obdCommunication = communication;
        }

        protected override void SetCommunication(CommunicationBase communication)
        {
            Communication = communication;
        }

        public override async Task<bool> Start()
        {
            bool retVal = false;

            // Unwrap makes the await wait for the whole inner async body. Without it, the outer
            // await would end at the lambda's first await and return false before base.Start
            // finishes.
            await Task.Factory.StartNew(async () =>
            {

                // Stop runs before the new connection is set.
                await Stop();
                Communication.SetNewConnection(SelectedBluetoothTesterConnection);
                retVal = await base.Start();
            }).Unwrap();

            return retVal;
        }
    }
}
