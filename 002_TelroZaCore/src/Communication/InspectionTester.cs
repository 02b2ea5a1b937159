using System.Collections.Generic;
using TelroZa.Core.InspectionTest;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// One tester model: its code (which selects the protocol class), its description, the name
    /// its Bluetooth module carries (the lane number follows it), the serial settings written to
    /// the module when it is renamed, the link it uses and the tests it can do.
    /// </summary>
    public class InspectionTester
    {
        private readonly List<TestType> testTypes;

        public string Code { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The start of the device name, e.g. "BM CA32-"; a device is named this plus its lane
        /// number in two digits.
        /// </summary>
        public string BluetoothName { get; set; }

        /// <summary>
        /// Parameters of the AT*AMRS command (baud rate, data bits, stop bits, parity, flow
        /// control, store) sent when the module is renamed.
        /// </summary>
        public string BluetoothConfig { get; set; }

        public ConnectionProtocol Protocol { get; set; }

        public InspectionTester(string code, string description, string bluetoothName, string bluetoothConfig,
            ConnectionProtocol protocol, params TestType[] testTypes)
        {
            Code = code;
            Description = description;
            BluetoothName = bluetoothName;
            BluetoothConfig = bluetoothConfig;
            Protocol = protocol;
            this.testTypes = new List<TestType>(testTypes);
        }

        public bool CanTest(TestType testType)
        {
            return testTypes.Contains(testType);
        }

        /// <summary>
        /// A copy that can be given a device's own name without changing the known entry.
        /// </summary>
        public InspectionTester Clone()
        {
            return new InspectionTester(Code, Description, BluetoothName, BluetoothConfig, Protocol, testTypes.ToArray());
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
