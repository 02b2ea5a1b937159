/*
 * Holds a fixed catalogue of tester models and finds the model that a Bluetooth device name
 * belongs to. Only one instance exists, and it is reached through Instance. GetBluetoothTester
 * walks the list in declaration order and tests each model's Bluetooth name against the device
 * name, so the order of the list decides which model is found. Enumerating the class yields the
 * same entries in that same order.
 */
using System.Collections;
using System.Collections.Generic;
using TelroZa.Core.Communication;
using TelroZa.Core.InspectionTest;

namespace TelroZa.Core
{
    /// <summary>
    /// The tester models the app can talk to over Bluetooth. A device is recognised by the
    /// model's Bluetooth name inside its device name (e.g. "BMSTCA32-03" is a CAP 3200 on lane 3);
    /// the first matching model wins.
    /// </summary>
    public class KnownBluetoothTesters : IEnumerable<InspectionTester>
    {
        /// <summary>
        /// AT*AMRS parameters: 9600 baud, 8 data bits, 1 stop bit, no parity, no flow control,
        /// stored in the module.
        /// </summary>
        private const string SerialConfig = "5,1,1,1,2,1";

        /// <summary>
        /// The test types after the protocol argument are the tests each model is listed for. Each
        /// Bluetooth name ends in '-', so a model code only matches when the dash follows it
        /// directly. For example, "BM X05-" is not found in a device named "BM X050-1". A new entry
        /// whose name also occurs in the device names of another model must go before that model,
        /// because the first match is returned.
        /// </summary>
        private readonly List<InspectionTester> testers = new List<InspectionTester>
        {
            // Brake and speed testers
            new InspectionTester("X010", "BM X010 brake tester", "BM X010-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Brake, TestType.Suspension, TestType.Sideslip),
            new InspectionTester("X200", "BM X200 brake tester", "BM X200-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Brake, TestType.Suspension, TestType.Sideslip),
            new InspectionTester("X05", "BM X05 speedometer tester", "BM X05-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Speed),

            // Emission testers
            new InspectionTester("CA32", "Capelec CAP 3200 gas and smoke analyser", "BMSTCA32-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Gas, TestType.Smoke),
            new InspectionTester("CA30", "Capelec CAP 3030 opacimeter", "BMSTCA30-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Smoke),
            new InspectionTester("MDO2", "MAHA MDO 2 opacimeter", "BMSTMDO2-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Smoke),
            new InspectionTester("OPUS", "Opus 40/50 gas and smoke analyser", "BMSTOPUS-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Gas, TestType.Smoke),
            new InspectionTester("BEA3", "Bosch BEA 3 emission analyser", "BMSTBEA3-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Gas, TestType.Smoke),
            new InspectionTester("BE15", "Bosch BEA 150 emission analyser", "BMSTBE15-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Gas, TestType.Smoke),
            new InspectionTester("BE25", "Bosch BEA 250 emission analyser", "BMSTBE25-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Gas, TestType.Smoke),
            new InspectionTester("BE35", "Bosch BEA 350 emission analyser", "BMSTBE35-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Gas, TestType.Smoke),
            new InspectionTester("EG82", "Eurogas 8020 gas analyser", "BMSTEG82-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Gas),
            new InspectionTester("MGA1", "Sun MGA 1500 gas analyser", "BMSTMGA1-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Emission, TestType.Gas),

            // Headlight testers
            new InspectionTester("CA25", "Capelec CAP 2500 headlight tester", "BMSTCA25-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Headlight),
            new InspectionTester("CA26", "Capelec CAP 2600 headlight tester", "BMSTCA26-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Headlight),
            new InspectionTester("CA29", "Capelec CAP 2900 headlight tester", "BMSTCA29-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Headlight),
            new InspectionTester("PLA20", "PLA 20 headlight tester", "BMSTPLA20-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Headlight),
            new InspectionTester("PLA25", "PLA 25 headlight tester", "BMSTPLA25-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Headlight),
            new InspectionTester("LIT3", "MAHA LITE 3 headlight tester", "BMSTLIT3-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.Headlight),

            // OBD adapter (CommCAP4350OBD)
            new InspectionTester("4350", "Capelec CAP 4350 OBD adapter", "BMST4350-", SerialConfig, ConnectionProtocol.Bluetooth,
                TestType.OBD)
        };

        /// <summary>
        /// The instance is created when the type is first initialised and is then shared by every
        /// caller, so the list is built only once.
        /// </summary>
        public static KnownBluetoothTesters Instance { get; } = new KnownBluetoothTesters();

        /// <summary>
        /// The constructor is private, so no other code can create a second catalogue.
        /// </summary>
        private KnownBluetoothTesters()
        {
        }

        /// <summary>
        /// The known model whose Bluetooth name is part of the device name, or null.
        /// </summary>
        public InspectionTester GetBluetoothTester(string displayName)
        {
            // This check returns before Contains is called, so a null name gives null instead of
            // throwing.
            if (string.IsNullOrEmpty(displayName))
            {
                return null;
            }
            foreach (InspectionTester tester in testers)
            {
                // Contains is an ordinal, case-sensitive substring test. For example,
                // "BMSTCA32-03" contains "BMSTCA32-", so the CA32 entry is returned, and any lane
                // suffix after the dash is ignored.
                if (displayName.Contains(tester.BluetoothName))
                {
                    return tester;
                }
            }
            // No model's name occurs in the device name, so the device is not a known tester.
            return null;
        }

        /// <summary>
        /// The entries come straight from the private list, in the same order that the lookup
        /// searches.
        /// </summary>
        public IEnumerator<InspectionTester> GetEnumerator()
        {
            return testers.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator hands on to the generic one, so both give the same sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
