/*
 * Sets up an OBD link over Bluetooth and relays the bytes it receives. Construction installs a
 * fresh OBDTest in the current test slot, names the connection after that test's selected tester,
 * and hooks RequestData to the timer tick, starting the timer at once if the connection is already
 * open. OnReceive passes the data to DoOnData and copies it into the event args.
 */
using System;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication.OBD
{
    public class CommCAP4350OBD : CommOBD
    {
        protected AsyncLock CriticalLock { get; } = new AsyncLock();

        private static int instanceCount = 0;
        private bool ready = true;
        private int stackcount = 0;
        private int instance;


        public CommCAP4350OBD(IBluetooth connection, IViewModelBase model)
            : base(connection, model)
        {

            // Each construction replaces the current slot's test with a new OBDTest; the Bluetooth
            // device name comes from that test's SelectedTester and is empty when there is none.
            var testSlot1 = new OBDTest(CoreControl.appControl.CommHost, null);
            CoreControl.appControl.CurrentTestSlot.Test = testSlot1;
            var tester = CoreControl.appControl.CurrentTestSlot.Test.SelectedTester;
            string deviceName = tester is null ? "" : tester.BluetoothName;
            connection.DeviceName = deviceName;


            connection.OnTimerTick += RequestData;// this will get the data we need from the CAP4350
            if (connection.Connected)
            {
                connection.DataRequestTimer.Start();
            }

            instance = ++instanceCount;
        }
        private void OnACK_Write()
        {
            try
            {
                var connection = Connection;
                if (connection != null)
                {
                    connection.Send(new byte[] { 0x06 }, 0);
                }
            }
            catch { }
        }

        private void OnNACK_Write()
        {
            try
            {
                var connection = Connection;
                if (connection != null)
                {
                    connection.Send(new byte[] { 0x15 }, 0);
                }
            }
            catch { }
        }

        protected async override void OnReceive(object sender, CommEventArg e, byte[] data)
        {
                DoOnData(data);
                // Array.Resize allocates MessageData when it is null, and then the whole payload
                // is copied; only payloads longer than two bytes set MessageCode, taken from the
                // second byte.
                Array.Resize(ref e.MessageData, data.Length);
                Array.Copy(data, e.MessageData, data.Length);
                if (data.Length > 2)
                    e.MessageCode = data[1];
                e.MessageUnderstood = true;           

        }

        public void OnOBDReceive(byte[] data)
        {
        }
    }
}
