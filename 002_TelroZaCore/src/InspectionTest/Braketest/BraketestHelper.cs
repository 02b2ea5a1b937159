/*
 * Decides which brake tester type is in use and builds the matching communication object.
 * Initialize runs setBrakeSystem first, deriving the system from the connection flags in settings,
 * and then setCommunication, which chooses a communication class from the selected tester's
 * protocol. The order matters because setCommunication reads BrakeSystem for the class choice, the
 * device name and the IP or serial number.
 */
using System.Linq;
using Autofac;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Services;
using TelroZa.Core.Settings;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class BrakeTestHelper : TestBase
    {
        public BrakeSystemIdentifier BrakeSystem;

        private CommunicationBrakeTester communication;
        
        private IComponentContext componentContext;

        private const int VKlasseBilM1 = 21;
        private const int VKlasseCar = 30;
        private const int VKlasseClassIV = 30;

        /// <summary>
        /// The setter stores the object both here and in the base, so the getter returns the typed
        /// field without a cast.
        /// </summary>
        public new CommunicationBrakeTester Communication
        {
            get => communication;
            set
            {
                communication = value;
                base.Communication = value;
            }
        }
        /// <summary>
        /// Built without communication or host, because Communication is assigned later by
        /// setCommunication.
        /// </summary>
        public BrakeTestHelper(IComponentContext componentContext) : base(null, null)
        {
            this.componentContext = componentContext;
        }

        public void Initialize()
        {
            setBrakeSystem();
            setCommunication();
        }

        public void setBrakeSystem()
        {
            TSettings settings = CoreControl.appControl.Settings;

            BrakeSystem = BrakeSystemIdentifier.NA;

            bool hasX010 = (settings.UseX010Bluetooth || settings.UseX010Cable || settings.UseX010MoxaTCP || settings.UseX010LAN);
            bool hasX200 = (settings.UseX200Bluetooth || settings.UseX200Cable || settings.UseX200MoxaTCP || settings.UseX200LAN);

            // X010 wins when only the flags decide.
            if (hasX010)
            {
                BrakeSystem = BrakeSystemIdentifier.X010;
            }
            else if (hasX200)
            {
                BrakeSystem = BrakeSystemIdentifier.X200;
            }
 
            // When both tester types are enabled, the name stored for the Brake tester decides: a
            // name starting with "BM X010" selects X010, anything else X200. First throws
            // InvalidOperationException if no Brake entry exists.
            if (hasX200 && hasX010)
            {
                // (X010 | X200) cable connection is not possible; instead determine system from earlier connection.
                BrakeSystem = (CoreControl.appControl.Settings.TesterName
                    .First(n => n.Key == TestType.Brake).Value.StartsWith("BM X010"))
                    ? BrakeSystemIdentifier.X010 : BrakeSystemIdentifier.X200;
            }

            // X010 becomes X210 only when the cable is enabled, the selected tester uses UDP, and
            // the customer setting allows X210.
            if (BrakeSystem == BrakeSystemIdentifier.X010)
            {
                if(settings.UseX010Cable)
                {
                    if(SelectedTester?.Protocol == ConnectionProtocol.UDP &&
                        CoreControl.appControl.Settings.CustomerUseX210())
                    {
                        BrakeSystem = BrakeSystemIdentifier.X210;
                    }
                }
            }
        }
        void setCommunication()
        {
            IConnectionBase connBase;
            var settings = CoreControl.appControl.Settings;
            ConnectionProtocol protocol;
            if (SelectedTester != null)
            {
                protocol = SelectedTester.Protocol;
            }
            else
            {
                // With no selected tester, the system falls back to X010 over Bluetooth,
                // overriding whatever setBrakeSystem chose.
                BrakeSystem = BrakeSystemIdentifier.X010;
                protocol = ConnectionProtocol.Bluetooth;
            }

            switch (protocol)
            {
                // Moxa TCP reuses the Bluetooth communication classes, giving them a Moxa TCP
                // connection resolved from the container with the device name and the IP for the
                // chosen system. Any non-X200 system, X210 included, gets the X010 class and IP.
                case ConnectionProtocol.MoxaTCP:
                    if (BrakeSystem == BrakeSystemIdentifier.X200)
                    {
                        Communication = new CommX200Bluetooth(
                            BrakeSystem,
                            componentContext.Resolve<IConnectionMoxaTCP>
                            (new NamedParameter("deviceName", BrakeSystem.ToString()),
                                new NamedParameter("ipAddress", settings.MoxaX200IP)));
                    }
                    else
                    {
                        Communication = new CommX010Bluetooth(BrakeSystem,
                            componentContext.Resolve<IConnectionMoxaTCP>
                            (new NamedParameter("deviceName", BrakeSystem.ToString()),
                                new NamedParameter("ipAddress", settings.MoxaX010IP)));
                    }
                    break;
                case ConnectionProtocol.UDP:
                    // UDP ignores the per-system settings and uses the connection from the locator
                    // service.
                    connBase = new LocatorService().UDPService();
                    Communication = new CommunicationBrakeTesterHost(BrakeSystem, connBase);
                    break;

                case ConnectionProtocol.Bluetooth:
                    if (BrakeSystem == BrakeSystemIdentifier.X200)
                    {
                        Communication = new CommX200Bluetooth(BrakeSystem,
                            SelectedBluetoothTesterConnection);
                    }
                    else
                    {
                        Communication = new CommX010Bluetooth(BrakeSystem,
                            SelectedBluetoothTesterConnection);
                    }
                    break;

                case ConnectionProtocol.LAN:
                    connBase = componentContext.Resolve<IConnectionUDPLAN>();
                    var nameParameter = new NamedParameter("deviceName", BrakeSystem.ToString());
                    // X200 uses its own serial number, and every other system uses the X010 one.
                    var srno = (BrakeSystem ==
                               BrakeSystemIdentifier.X200)
                               ? settings.SRNoX200
                               : settings.SRNoX010;
                    var srNoParameter = new NamedParameter("srNo", srno);
                    var networkDevice = componentContext.Resolve<INetworkTCP>(nameParameter, srNoParameter);

                    Communication = new CommBrakeTesterLAN(BrakeSystem, connBase, networkDevice, settings);

                    // A protocol without a case leaves Communication unchanged.
                    break;
            }
        }
    }
}
