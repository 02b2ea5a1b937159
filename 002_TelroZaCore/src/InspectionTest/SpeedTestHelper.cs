/*
 * Builds the communication object for a speed test from the selected tester's protocol, with no
 * communication host. The constructor only stores the Autofac context; Initialize must be called
 * to set Communication.
 */
using Autofac;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using System;

namespace TelroZa.Core.InspectionTest
{
    public class SpeedTestHelper : TestBase
    {
        private IComponentContext componentContext;

        public Braketest.BrakeSystemIdentifier BrakeSystem;

        /// <summary>
        /// Hides the base SelectedTester and reads the tester from AppControl's current test slot.
        /// </summary>
        public InspectionTester SelectedTester
        {
            get { return AppControl.CurrentTestSlot?.Tester; }
        }

        public SpeedTestHelper (IComponentContext componentContext) : base(null, null)
        {
            this.componentContext = componentContext;
        }
        
        public void Initialize()
        {
            setCommunication();                        
        }       

        private void setCommunication()
        {            
            ConnectionProtocol protocol;
            AppControl.CoreControl coreControl = AppControl;

            // Without a selected tester, the brake system is forced to X010 over Bluetooth; with
            // one, BrakeSystem keeps whatever value was assigned to the field.
            if (SelectedTester != null)
                protocol = SelectedTester.Protocol;

            else
            {
                BrakeSystem = Braketest.BrakeSystemIdentifier.X010;
                protocol = ConnectionProtocol.Bluetooth;                
            }

            switch (protocol)
            {                
                case TelroZa.Core.Communication.ConnectionProtocol.Bluetooth:
                    this.Communication = new CommSpeedometerX05(SelectedBluetoothTesterConnection);
                    break;

                case TelroZa.Core.Communication.ConnectionProtocol.MoxaTCP:

                    // Resolves the TCP connection from Autofac with named parameters: the brake
                    // system's enum name as deviceName and the matching Moxa IP from settings.
                    // X200 uses the X200 address and any other system the X010 one. Any other
                    // protocol leaves Communication unchanged.
                    if (BrakeSystem == Braketest.BrakeSystemIdentifier.X200)
                        this.Communication = new CommX200Bluetooth(BrakeSystem, componentContext.Resolve<IConnectionMoxaTCP>(
                            new NamedParameter("deviceName", Enum.GetName(typeof(Braketest.BrakeSystemIdentifier), BrakeSystem)),
                            new NamedParameter("ipAddress", coreControl.Settings.MoxaX200IP)));

                    else
                        this.Communication = new CommX010Bluetooth(BrakeSystem, componentContext.Resolve<IConnectionMoxaTCP>(
                            new NamedParameter("deviceName", Enum.GetName(typeof(Braketest.BrakeSystemIdentifier), BrakeSystem)),
                            new NamedParameter("ipAddress", coreControl.Settings.MoxaX010IP)));

                    break;
            }
        }


    }
}
