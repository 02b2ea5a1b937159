using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroZa.Core.Communication.Interfaces
{
    /// <summary>
    /// Members shared by every Bluetooth device wrapper, whichever transport the platform uses.
    /// </summary>
    public interface IBaseBluetoothDevice
    {
        /// <summary>
        /// Event raised when data is received
        /// </summary>
        event OnReceiveEventHandler OnReceive;
        string Name { get; }

        /// <summary>
        /// Address is read-only and sits beside Name; Name alone may not tell two devices apart.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Unique identifiers associated with this device
        /// i.e. Service, Characteristics
        /// </summary>
        List<Guid> UniqueIdentifiers { get; }

        /// <summary>
        /// Gets the initial timestamp which the device connected at
        /// </summary>
        DateTime ConnectTimeStamp { get; }

        /// <summary>
        /// Gets the current connection attempt
        /// </summary>
        int ConnectionAttempt { get; }

        /// <summary>
        /// Gets or sets whether this device connected / control disconnect of device
        /// </summary>
        bool IsConnected { get; set; }

        /// <summary>
        /// Disconnect this device
        /// </summary>
        /// <returns>A task</returns>
        Task Disconnect();

        /// <summary>
        /// This is a settable delegate, not an event. Assigning it replaces any earlier handler
        /// instead of adding another, and it may be null.
        /// </summary>
        OnConnectionStatusChangedEventHandler OnConnectionStatusChanged { get; set; }
    }
}
