/*
 * Brake tester communication variant that only passes its brake system and connection to the base
 * class.
 */
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.ViewModels;

namespace TelroZa.Core.Communication
{
    public class CommBrakeDemo : CommunicationBrakeTester
    {
        public CommBrakeDemo(BrakeSystemIdentifier brakesystem, ConnectionBase connection)
            : base(brakesystem, connection)
        {
        }
    }
}
