/*
 * Sets up a gas test on top of TestBase. When no communication object is passed in, it resolves
 * the gas view model from the service locator and picks a Bluetooth communication class from the
 * selected tester's code.
 */
namespace TelroZa.Core.InspectionTest
{
    using System;
    using AppControl;
    using CommonServiceLocator;
    using Communication;
    using Communication.Interfaces;
    using SQLite;
    using Newtonsoft.Json;
    using Services;
    using Models;
    using Enums;
    using ViewModels.Interfaces;

    /// <summary>
    /// Old GasTest, by now using TestBase
    /// </summary>
    
    public class GasTestHelper : TestBase
    {
        public IGasViewModel Model;

        public GasTestHelper(
            CommunicationBase communication,
            ICommunicationHost communicationHost): base(communication, communicationHost)
        {
            this.TypeID = TestType.Gas;
            // A non-null communication leaves Model unset here.
            if (communication == null)
            {
                this.Model = ServiceLocator.Current.GetInstance<IGasViewModel>();

                // With no tester selected, Model is set but Communication is not assigned here.
                if (SelectedTester != null)
                {
                    switch (SelectedTester.Code)
                    {
                        case "CA32":
                            Communication = new CommCAP3200Gas(SelectedBluetoothTesterConnection, Model); break;
                        case "OPUS":
                            Communication = new CommOpus4050Gas(SelectedBluetoothTesterConnection, Model); break;
                        case "EG82":
                            Communication = new CommEurogas8020(SelectedBluetoothTesterConnection, Model); break;
                        case "MGA1":
                            Communication = new CommSunMGA1500(SelectedBluetoothTesterConnection, Model); break;
                        case "BEA3":
                            Communication = new CommBoschBEA3Gas(SelectedBluetoothTesterConnection, Model); break;
                        case "BE35":
                        // These three codes share one communication class.
                        case "BE15":
                        case "BE25":
                            Communication = new CommBoschBEAx50Gas(SelectedBluetoothTesterConnection, Model); break;
                        default:
                            // An unrecognized code throws from the constructor, so no helper is
                            // created for it.
                            throw new NotSupportedException();
                    }
                }
            }
       }
    }
}
