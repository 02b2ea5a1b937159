using TelroZa.Core.AppControl.Interfaces;
using System;
using System.Threading.Tasks;
namespace TelroZa.Core.Communication.Interfaces
{
   /// <summary>
   /// IDisposable: whoever creates a connection must dispose of it when done.
   /// </summary>
   public interface IConnectionBase : IDisposable
    {
        /// <summary>
        /// Event raised when data is received
        /// </summary>
        event OnReceiveEventHandler OnReceive;

        /// <summary>
        /// Event raised when data is received in an array
        /// </summary>
        event OnReceiveListEventHandler OnReceiveList;

        /// <summary>
        /// Raised when the incoming data stream pauses, apart from the received-data events.
        /// </summary>
        event OnDataPauseEventHandler OnDataPause;

        /// <summary>
        /// Checks if we're connected to a device
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Check if it's been long enough since we last connected.. if not, don't to any writes yet as the connection is probably not yet usable BugCode:2712515
        /// </summary>
        /// <returns>If it's been longer than 200ms since we connected, return true.</returns>
        bool Ready(double timeSinceConnect);

        /// <summary>
        /// Telroza disconnect intentionally / are we trying to connect to appropriate TelroZa?
        /// </summary>
        bool Disposable { get; }

        /// <summary>
        /// If we are connected to TelroZa it's set to true
        /// </summary>
        bool FCConnected { get; set; }

        /// <summary>
        /// Sits beside the FCConnected setter as a second way to set the same flag. Pick between
        /// them deliberately.
        /// </summary>
        void SetFCConnectedSilently(bool connected);

        /// <summary>
        /// Settable delegate, not an event. Assigning it replaces the previous handler.
        /// </summary>
        OnConnectionStatusChangedEventHandler OnConnectionStatusChanged { get; set; }

        /// <summary>
        /// Tells callers which protocol this connection speaks, so they can choose how to frame
        /// packets.
        /// </summary>
        ConnectionProtocol Protocol { get; }

        /// <summary>
        /// Connects to the device
        /// </summary>
        /// <returns>A task</returns>
        Task<bool> Connect();

        /// <summary>
        /// So that we don't brake while disposing
        /// </summary>
        void PrepareDisconnect();

        /// <summary>
        /// Will disconnect from remote device.
        /// </summary>        
        void Disconnect();

        /// <summary>
        /// irNum is a ushort (0..65535) and defaults to 0 when left out.
        /// </summary>
        Task SendCommand(byte brakesystem, byte Command, ushort irNum = 0);

        /// <summary>
        /// One request byte. Use the SendRequest overloads on IConnectionUDP for requests with a
        /// payload.
        /// </summary>
        void SendRequest(byte request);
        /// <summary>
        /// By default sendlength is true, which asks for the length to be sent as well. Pass false
        /// when the receiver does not expect it.
        /// </summary>
        void Send(string message, bool sendlength = true);

        /// <summary>
        /// Returns whether the send succeeded. messageType defaults to 0 and is also what Log
        /// records.
        /// </summary>
        Task<bool> Send(byte[] data, int messageType = 0, bool descrite = false);

        /// <summary>
        /// Forwards log to communication. 
        /// </summary>
        /// <param name="direction">Recieved or sent</param>
        /// <param name="data">Data logged</param>
        /// <param name="messageType">Method of sending</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>Log task</returns>
        Task Log(CommunicationDirection direction, byte[] data, int messageType = 0, string errorMessage = "");

        /// <summary>
        /// For WIN32
        /// </summary>
        int blkcrc(int len, byte[] buf);

        /// <summary>
        /// Settable, so the timer can be swapped, for example for a test double.
        /// </summary>
        IThreadPoolTimerWrapper DataRequestTimer { get; set; }

        /// <summary>
        /// Settable delegate, not an event. It is presumably run on DataRequestTimer ticks;
        /// assigning it replaces any earlier handler.
        /// </summary>
        OnTimerTickEventHandler OnTimerTick { get; set; }

        /// <summary>
        /// Regarding connection with X200
        /// </summary>
        ConnectionBase.ConnectIntention Intention { get; }

        /// <summary>
        /// The connections attempt to receive data on a timer at this interval - during PrepareTest
        /// </summary>
        void StartPermanentDataRequestTimer();

        /// <summary>
        /// The connection attempt to receive data on a timer at this interval - during no data is received
        /// </summary>
        int DataReceiveTimeOut { get; set; }

        /// <summary>
        /// If set, the connection will close after the PeriodicDataRequest has been triggered a certain number of times
        /// </summary>
        bool CloseConnectionOnDataTimeout { get; set; }

        /// <summary>
        /// Loads Setting to see if Communication is prohibited or not. 
        /// </summary>
        /// <returns>If communication is enabled.</returns>
        bool CheckForResourceEnabled();
    }
}
