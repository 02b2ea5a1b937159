using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Common part of every link (station UDP, Bluetooth, TCP): the receive events, the connection
    /// flags, the periodic data request timer, the communication log and the frame check (blkcrc).
    /// The transport itself is in the subclasses.
    /// </summary>
    public abstract class ConnectionBase : IConnectionBase
    {
        /// <summary>
        /// What the owner wants of the link. Connect, Reconnect and Disconnect are set by the core;
        /// the Bluetooth transport also reports HoldConnection (link lost, no automatic retry),
        /// KeepConnection (reconnect on the next send), KeepClosed and Connected.
        /// </summary>
        public enum ConnectIntention
        {
            Connect = 0,
            Reconnect = 1,
            Disconnect = 2,
            HoldConnection = 3,
            KeepConnection = 4,
            KeepClosed = 5,
            Connected = 6
        }

        // CRC-16/CCITT-FALSE: polynomial 0x1021, start value 0xFFFF, no reflection, no final XOR.
        private const int CrcPolynomial = 0x1021;
        private const int CrcStart = 0xFFFF;

        private bool connected;
        private bool fcConnected;
        private bool dataPaused;
        private bool permanentDataRequest;
        private int fcDisconnectedCounter;
        private DateTime lastDataTime = DateTime.Now;

        /// <summary>
        /// When the link came up; Ready measures from here. Stays MinValue for links that do not
        /// set it, so they are ready as soon as they are connected.
        /// </summary>
        protected DateTime ConnectTime = DateTime.MinValue;

        public event OnReceiveEventHandler OnReceive;

        public event OnReceiveListEventHandler OnReceiveList;

        public event OnDataPauseEventHandler OnDataPause;

        public OnConnectionStatusChangedEventHandler OnConnectionStatusChanged { get; set; }

        public OnTimerTickEventHandler OnTimerTick { get; set; }

        /// <summary>
        /// Runs OnTimerTick once a second by default. It is created stopped; device classes and
        /// the Bluetooth link start it.
        /// </summary>
        public IThreadPoolTimerWrapper DataRequestTimer { get; set; }

        public bool Connected
        {
            get => GetConnected();
            protected set => connected = value;
        }

        /// <summary>
        /// Links that know their state from the transport (UDP) override this.
        /// </summary>
        protected virtual bool GetConnected() => connected;

        public bool Disposable { get; protected set; } = true;

        public ConnectionProtocol Protocol { get; protected set; }

        public ConnectIntention Intention { get; protected set; } = ConnectIntention.Connect;

        /// <summary>
        /// Seconds without received data after which the data is reported paused (OnDataPause) on
        /// a timer tick. 0 turns the check off.
        /// </summary>
        public int DataReceiveTimeOut { get; set; } = 5;

        /// <summary>
        /// When set, a data timeout also closes the link, unless the permanent data request timer
        /// runs.
        /// </summary>
        public bool CloseConnectionOnDataTimeout { get; set; } = false;

        /// <summary>
        /// True while the device or station answers. A change raises OnConnectionStatusChanged.
        /// </summary>
        public bool FCConnected
        {
            get => fcConnected;
            set
            {
                if (fcConnected != value)
                {
                    fcConnected = value;
                    OnConnectionStatusChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Sets the same flag as FCConnected without raising OnConnectionStatusChanged.
        /// </summary>
        public void SetFCConnectedSilently(bool connected)
        {
            fcConnected = connected;
        }

        protected ConnectionBase()
        {
            DataRequestTimer = new ThreadPoolTimerWrapper(DataRequestTimer_Tick, TimeSpan.FromSeconds(1));
        }

        #region Frame check

        /// <summary>
        /// The frame check of the station frames (and of the other DLE-framed links): CRC-16/CCITT-FALSE
        /// over the first len bytes of buf. The result is 0..65535 and goes on the wire high byte
        /// first. Static, so both ends of a link (and the station stand-in) use this one method.
        /// </summary>
        public static int BlockCrc(int len, byte[] buf)
        {
            int crc = CrcStart;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ CrcPolynomial) : (crc << 1);
                    crc &= 0xFFFF;
                }
            }
            return crc;
        }

        public int blkcrc(int len, byte[] buf)
        {
            return BlockCrc(len, buf);
        }

        #endregion

        #region Connection

        /// <summary>
        /// Ready once connected for at least timeSinceConnect milliseconds.
        /// </summary>
        public bool Ready(double timeSinceConnect)
        {
            return Connected && (DateTime.Now - ConnectTime).TotalMilliseconds >= timeSinceConnect;
        }

        /// <summary>
        /// Records the wish to be connected. The transports override this and open the link.
        /// </summary>
        public virtual Task<bool> Connect()
        {
            Intention = ConnectIntention.Connect;
            return Task.FromResult(Connected);
        }

        /// <summary>
        /// Stops the periodic requests and marks the link as going down, so nothing new is sent
        /// to the device while it is being disposed.
        /// </summary>
        public virtual void PrepareDisconnect()
        {
            Intention = ConnectIntention.Disconnect;
            permanentDataRequest = false;
            DataRequestTimer?.Stop();
        }

        public virtual void Disconnect()
        {
            permanentDataRequest = false;
            DataRequestTimer?.Stop();
            Connected = false;
            FCConnected = false;
        }

        /// <summary>
        /// Closes the transport; the base only clears the connected flag.
        /// </summary>
        protected virtual void CloseConnection(bool doLock = true)
        {
            Connected = false;
        }

        public virtual bool CheckForResourceEnabled()
        {
            return true;
        }

        public virtual int IncrFCDisconnectedCounter()
        {
            FCConnected = false;
            return ++fcDisconnectedCounter;
        }

        public virtual void Dispose()
        {
            Disconnect();
        }

        #endregion

        #region Send

        /// <summary>
        /// A plain link has no command frame of its own: the device classes frame their commands
        /// and send them with Send. The station link overrides this.
        /// </summary>
        public virtual Task SendCommand(byte brakesystem, byte Command, ushort irNum = 0)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// As SendCommand: only the station link has a request frame.
        /// </summary>
        public virtual void SendRequest(byte request)
        {
        }

        /// <summary>
        /// Only the station link buffers packets; a plain link has nothing to resend.
        /// </summary>
        public virtual void SendBufferData()
        {
        }

        /// <summary>
        /// The text goes out as ASCII, after its length as a 4-byte int when sendlength is set.
        /// </summary>
        public virtual void Send(string message, bool sendlength = true)
        {
            byte[] text = Encoding.ASCII.GetBytes(message);
            if (sendlength)
            {
                byte[] length = BitConverter.GetBytes(message.Length);
                byte[] data = new byte[length.Length + text.Length];
                Array.Copy(length, data, length.Length);
                Array.Copy(text, 0, data, length.Length, text.Length);
                text = data;
            }
            Send(text, 0, false);
        }

        /// <summary>
        /// Writes the bytes to the device. The base has no transport, so nothing is sent and the
        /// result is false.
        /// </summary>
        public virtual Task<bool> Send(byte[] data, int messageType = 0, bool descrite = false)
        {
            return Task.FromResult(false);
        }

        #endregion

        #region Receive

        /// <summary>
        /// Hands one received message to the OnReceive handlers, then logs it with the code and
        /// error the handlers set.
        /// </summary>
        protected virtual void Receive(byte[] data)
        {
            DataArrived();
            CommEventArg e = new CommEventArg();
            OnReceive?.Invoke(this, e, data);
            Log(CommunicationDirection.In, data, e.MessageCode, e.ErrorMessage ?? "");
        }

        /// <summary>
        /// Hands a list of readings (e.g. the AutoLight opacity values) to the OnReceiveList
        /// handlers.
        /// </summary>
        protected void Receive(IList<int> data)
        {
            DataArrived();
            OnReceiveList?.Invoke(this, new CommEventArg(), data);
        }

        /// <summary>
        /// Restarts the data timeout and ends a reported pause.
        /// </summary>
        private void DataArrived()
        {
            lastDataTime = DateTime.Now;
            if (dataPaused)
            {
                dataPaused = false;
                OnDataPause?.Invoke(false);
            }
        }

        #endregion

        #region Data request timer

        /// <summary>
        /// Starts the data request timer for a test in preparation; a data timeout then never
        /// closes the link, until the next disconnect.
        /// </summary>
        public void StartPermanentDataRequestTimer()
        {
            permanentDataRequest = true;
            DataRequestTimer?.Start();
        }

        /// <summary>
        /// Each tick checks the data timeout and then runs every OnTimerTick handler in turn. A
        /// failing handler does not stop the others.
        /// </summary>
        private async void DataRequestTimer_Tick(object state)
        {
            CheckDataTimeout();

            OnTimerTickEventHandler handlers = OnTimerTick;
            if (handlers == null)
            {
                return;
            }
            foreach (OnTimerTickEventHandler handler in handlers.GetInvocationList())
            {
                try
                {
                    await handler();
                }
                catch (Exception ex)
                {
                    MyDebug.Write("OnTimerTick", ex.Message);
                }
            }
        }

        private void CheckDataTimeout()
        {
            if (!Connected || DataReceiveTimeOut <= 0)
            {
                return;
            }
            if ((DateTime.Now - lastDataTime).TotalSeconds < DataReceiveTimeOut)
            {
                return;
            }
            if (!dataPaused)
            {
                dataPaused = true;
                OnDataPause?.Invoke(true);
            }
            if (CloseConnectionOnDataTimeout && !permanentDataRequest)
            {
                lastDataTime = DateTime.Now;
                CloseConnection();
                FCConnected = false;
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// The system named in the communication log; the Bluetooth link names its device.
        /// </summary>
        protected virtual string LogSystemType => Protocol.ToString();

        /// <summary>
        /// Writes the packet to the communication log. Nothing is logged before the app control
        /// and its log exist.
        /// </summary>
        public virtual async Task Log(CommunicationDirection direction, byte[] data, int messageType = 0, string errorMessage = "")
        {
            CommunicationLog commLog = CoreControl.appControl?.CommLog;
            if (commLog == null)
            {
                return;
            }
            await commLog.Add(LogSystemType, messageType, Protocol, direction, data, errorMessage);
        }

        #endregion
    }
}
