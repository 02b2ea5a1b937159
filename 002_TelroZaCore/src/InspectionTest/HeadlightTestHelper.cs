/*
 * Creates the headlight test and its communication. PrepareHeadlightTest builds a helper, stores
 * it in the current test slot, hooks its connection status event to the app control and then asks
 * for the status. The constructor always calls SetCommunication(null). That call takes the view
 * model for the current test's GUID and chooses a UDP host link when no Bluetooth tester is set,
 * otherwise a tester-specific Bluetooth link.
 */
namespace TelroZa.Core.InspectionTest
{
    using System;
    using AppControl;
    using Communication;
    using Communication.Interfaces;
    using Enums;
    using Services;
    using ViewModels.Interfaces;

    /// <summary>
    /// Headlight Test
    /// </summary>
    public class HeadlightTestHelper : TestBase
    {
        public  IHeadlightViewModel Model;

        private Guid equipmentId = Guid.Empty;

        public static void PrepareHeadlightTest(ICommunicationHost communicationHost)
        {
            CoreControl.appControl.CurrentTestSlot.Test = new HeadlightTestHelper(communicationHost);
            if (CoreControl.appControl.CurrentTestSlot.Test.Communication != null)
            {
                // Subscribing before the request lets the status answer reach
                // OnConnectionStatusChanged.
                CoreControl.appControl.CurrentTestSlot.Test.Communication.OnCommunicationStatusChangedEvent += new OnCommunicationStatusChangedEventHandler(
                                                                    CoreControl.appControl.OnConnectionStatusChanged);
                CoreControl.appControl.CurrentTestSlot.Test.Communication.RequestConnectionStatus();
            }
        }

        public HeadlightTestHelper(
            ICommunicationHost communicationHost): base(null, communicationHost)
        {
            this.TypeID = TestType.Headlight;

            SetCommunication(null);
        }

        protected override void SetCommunication(CommunicationBase communication)
        {
            var locator = new LocatorService();

            if (communication == null)
            {
                this.Model = locator.HeadlightViewModel(CoreControl.appControl.CurrentTest.GUID);

                string code = SelectedTester == null ? string.Empty : SelectedTester.Code;
                // Only an exactly empty Bluetooth name selects the UDP host; a null name falls
                // through to the code switch.
                if (SelectedTester == null || SelectedTester.BluetoothName == string.Empty)
                {
                    Communication = new CommHeadlightHost(CoreControl.appControl.UDP, Model);
                }
                else
                {
                    switch (code)
                    {
                        // CA26 and CA29 share one class, and PLA25 maps to CommPLA1050.
                        case "CA26": Communication = new CommCA2600(SelectedBluetoothTesterConnection, Model); break;
                        case "CA29": Communication = new CommCA2600(SelectedBluetoothTesterConnection, Model); break;
                        case "CA25": Communication = new CommCA2500(SelectedBluetoothTesterConnection, Model); break;
                        case "PLA20": Communication = new CommPLA20(SelectedBluetoothTesterConnection, Model); break;
                        case "PLA25": Communication = new CommPLA1050(SelectedBluetoothTesterConnection, Model); break;
                        case "LIT3": Communication = new CommMahaLite3(SelectedBluetoothTesterConnection, Model); break;
                        // Unknown codes fall back to CommCA2600 instead of throwing, unlike the
                        // gas helper.
                        default: Communication = new CommCA2600(SelectedBluetoothTesterConnection, Model); break;
                    }
                }
            }
        }
    }
}
