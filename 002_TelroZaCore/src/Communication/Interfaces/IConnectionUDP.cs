using System;
using System.Threading.Tasks;

namespace TelroZa.Core.Communication.Interfaces
{
    /// <summary>
    /// Communication over LAN only...
    /// </summary>
    public interface IConnectionUDP : IConnectionBase
    {
        /// <summary>
        /// Sends an acknowledgement.
        /// </summary>
        void Acknowledge();

        /// <summary>
        /// Redeclares the parameterless Connect of IConnectionBase. Implementations satisfy both
        /// with one method unless they implement the two explicitly.
        /// </summary>
        Task<bool> Connect();

        /// <summary>
        /// Tells whether there is data waiting to be sent.
        /// </summary>
        bool DataToSend();

        /// <summary>
        /// Is there a NEW udp message?
        /// </summary>
        bool NewUDPData(out byte[] buffer);

        /// <summary>
        /// Its signature matches EventHandler, so it can be subscribed directly to a
        /// message-received event.
        /// </summary>
        void OnMessageReceived(object sender, EventArgs e);

        /// <summary>
        /// The short form carries no payload. The overloads below add string or byte payloads and
        /// an optional ACK wait.
        /// </summary>
        Task SendRequest(byte SystemType, CommRequest TypeOfPack);

        /// <summary>
        /// waitForAck defaults to false, so by default the call does not wait for the peer's
        /// acknowledgement.
        /// </summary>
        Task SendRequest(byte systemType, CommRequest typeOfPack, string outdata, bool waitForAck = false);
        Task SendRequest(byte systemType, CommRequest typeOfPack, byte[] outdata, bool waitForAck = false);

        /// <summary>
        /// Send pairs with CommSend codes and SendRequest with CommRequest codes. Do not mix the
        /// two code sets.
        /// </summary>
        Task Send(byte systemType, CommSend typeOfPack, string outdata, bool waitForAck = false);
        Task Send(byte systemType, CommSend typeOfPack, byte[] outdata, bool waitForAck = false);

        /// <summary>
        /// Send data items from the _dbackup objects in one message
        /// </summary>
        void SendBufferData();

        /// <summary>
        /// fcVersion is unsigned and type and status are single bytes, so values must fit those
        /// ranges.
        /// </summary>
        void SetStatus(uint fcVersion, string guidTest, byte type, byte status);

        /// <summary>
        /// Takes raw bytes into the UDP buffer.
        /// </summary>
        void UDPBUFFER(byte[] data);

        /// <summary>
        /// Overriden by connection background task
        /// </summary>
        /// <returns>Always true</returns>
        Task<bool> ReConnect();

        /// <summary>
        /// Read-only here, so only the implementation can change it.
        /// </summary>
        uint RunNum { get; }

        /// <summary>
        /// Triggers when Reconnection has succeded
        /// </summary>
        OnConnectionLostEventHandler OnConnectionLost { get; set; }

        /// <summary>
        /// Increments a value representing FC's connection sequence number. 
        /// Also registers FC as disconnected.
        /// </summary>
        /// <returns></returns>
        int IncrFCDisconnectedCounter();

        /// <summary>
        /// The sequence number used by the implementation moves forward only through this call.
        /// </summary>
        void IncrSequenceNumber();
    }
}
