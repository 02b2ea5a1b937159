using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroZa.Core.Communication.Interfaces
{
    /// <summary>
    /// A Bluetooth connection on top of the common connection contract. IConnectionTCPLAN derives
    /// from this, so LAN connections pass through the same code paths.
    /// </summary>
    public interface IBluetooth : IConnectionBase
    {
        /// <summary>
        /// Initializes the Bluetooth class
        /// </summary>
        /// <returns></returns>
        IBluetooth Initialize(string devicename);

        /// <summary>
        /// Gets whether the set Bluetooth device is active or not
        /// </summary>
        bool Active { get; }

        /// <summary>
        /// Connect and ConnectSPP take a name as well, so this value may differ from the name
        /// passed to them.
        /// </summary>
        string DeviceName { get; set; }

        /// <summary>
        /// Retrieves all available device names that matches the filter
        /// </summary>
        /// <param name="useBmFilter"></param>
        /// <returns></returns>
        Task<IEnumerable<string>> RetrieveAvailableDeviceNames(bool useBmFilter);

        /// <summary>
        /// This overload sends an int, beside the string and byte[] Send methods inherited from
        /// IConnectionBase.
        /// </summary>
        void Send(int message);

        /// <summary>
        /// Connects to the bluetooth device with the specified name
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        Task<bool> Connect(string name);

        /// <summary>
        /// The name parameter is optional here, unlike Connect(string), which requires it.
        /// </summary>
        Task<bool> ConnectSPP(string name = "");

        /// <summary>
        /// The results are filtered by the given test type, so the same radio scan can return
        /// different testers per test.
        /// </summary>
        Task<List<InspectionTester>> RetrieveAvailableDevices(TelroZa.Core.InspectionTest.TestType testType);

        /// <summary>
        /// The connections attempt to receive data on a timer at this interval - during no data is received
        /// </summary>
        int DataReceiveTimeOut { get; set; }

        /// <summary>
        /// If set, the connection will close after the PeriodicDataRequest has been triggered a certain number of times
        /// </summary>
        bool CloseConnectionOnDataTimeout { get; set; }
    }
}
