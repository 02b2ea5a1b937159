using System.Threading.Tasks;

namespace TelroZa.Core.Communication
{
    public interface ICommSpeedTester
    {
        void SendCommand(X010_IR command);
    }

    /// <summary>
    /// Two Connect forms: one takes host and port, the other takes none.
    /// </summary>
    public interface INetworkTCP
    {
        void Reset(string host, int port);
        bool Connect(string host, int port);
        bool Connect();
        void Send(string text);
        /// <summary>
        /// The only Send that returns a bool.
        /// </summary>
        bool Send(ImageData image);
        void Send(byte[] data);
        void Disconnect();
        bool Connected { get; }
        event OnFaultPhotoReceivedEventHandler OnFaultPhotoReceived;
        event OnDataReceivedEventHandler OnDataReceived;
    }

    /// <summary>
    /// Connect and Send are asynchronous here, unlike INetworkTCP.
    /// </summary>
    public interface INetworkUDP
    {
        string RemoteIP { get; }
        Task<bool> Connect();
        Task<bool> ConnectAny(int localPort, int remotePort);
        void CloseConnection();
        bool IsConnected { get; set; }
        Task Send(byte[] data);
        event OnConnectionStatusChangedEventHandler OnConnectionStatusChanged;
    }

    /// <summary>
    /// The UDP link to a LAN brake tester; the same contract as the station's INetworkUDP, kept
    /// apart so the container hands the LAN link its own instance.
    /// </summary>
    public interface INetworkUDPLAN : INetworkUDP
    {
    }
}
