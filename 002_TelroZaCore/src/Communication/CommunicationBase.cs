/*
 * Base class for device protocols. It owns one IConnectionBase, wires that connection's receive,
 * status and timer events into virtual methods, and reports connection status to listeners.
 * Subclasses override OnReceive to parse bytes, using the shared CheckSum, DoneCount,
 * RecordLength, WorkCount, State and Public_RXBuffer fields. They then raise OnData, OnDataList or
 * OnTestEnd through the DoOn methods. A five-second reconnect timer is started after failed
 * connects or unexpected drops, and Disconnect or a successful connection stops it. Start and Stop
 * switch StayOffLine, which blocks Connect while it is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    public abstract class CommunicationBase : IDisposable
    {
        protected const byte ACK = 6;

        protected const byte BM_DLE = 10;

        protected const byte CR = 13;

        protected const byte DC2 = 18;

        protected const byte DLE = 16;

        protected const byte ENQ = 5;

        protected const byte EOT = 4;

        protected const byte ETB = 23;

        protected const byte ETX = 3;

        protected const byte HeaderLength = 6;

        protected const byte HT = 9;

        protected const int MAXLength = 4096;

        protected const byte NACK = 21;

        protected const byte STX = 2;

        /// <summary>
        /// These parser fields are shared by subclasses and persist between receive calls, so a
        /// subclass can resume a frame split across calls.
        /// </summary>
        protected byte CheckSum;

        private IConnectionBase connection;

        protected int DoneCount;

        private bool fcConnected;

        protected int RecordLength;

        public bool StayOffLine;

        protected int WorkCount;

        protected List<string> Data = new List<string>();

        /// <summary>
        /// This buffer holds MAXLength (4096) bytes. Subclass parsers check their index against
        /// that limit before writing.
        /// </summary>
        protected byte[] Public_RXBuffer = new byte[4096];

        protected byte[] Public_TXBuffer = new byte[32];

        protected string State = "IDLE";

        /// <summary>
        /// Created in the constructor with a five-second interval. It is started by Connect and
        /// ConnectionStatusChanged and stopped by StopReconnectTimer.
        /// </summary>
        protected IThreadPoolTimerWrapper reconnectTimer;

        public CommunicationProtocol Protocol { get; set; }

        public IConnectionBase Connection => connection;

        /// <summary>
        /// The status event fires only when the value actually changes, so repeated true
        /// assignments from DoOnData raise it once.
        /// </summary>
        public bool FCConnected
        {
            get
            {
                return fcConnected;
            }
            set
            {
                if (fcConnected != value)
                {
                    fcConnected = value;
                    DoOnCommunicationStatusChanged(fcConnected);
                }
            }
        }

        public IViewModelBase Model { get; set; }

        public TSettings Settings => CoreControl.appControl.Settings;

        public event OnCommunicationStatusChangedEventHandler OnCommunicationStatusChangedEvent;

        public event OnDataEventHandler OnData;

        public event OnDataListEventHandler OnDataList;

        public event OnSignalEventHandler OnTestEnd;

        /// <summary>
        /// A null connection is allowed, and SetNewConnection can supply one later. The reconnect
        /// timer is always created but not started here.
        /// </summary>
        public CommunicationBase(IConnectionBase _connection, IViewModelBase model)
        {
            Model = model;
            if (_connection != null)
            {
                SetNewConnection(_connection);
            }
            reconnectTimer = new ThreadPoolTimerWrapper(ReconnectTimer_Tick, new TimeSpan(0, 0, 5));
        }

        /// <summary>
        /// The finalizer only unhooks handlers from the connection. It does not stop the timer or
        /// dispose the connection.
        /// </summary>
        ~CommunicationBase()
        {
            DisconnectEventHandlers();
        }

        public virtual void DemoTest()
        {
        }

        public virtual void ButtonPressed(string buttonTag)
        {
        }

        /// <summary>
        /// Returns false without trying when StayOffLine is set or no connection exists.
        /// </summary>
        public virtual async Task<bool> Connect()
        {
            if (StayOffLine || connection == null)
            {
                return false;
            }
            // Removing the handler before adding it keeps OnReceive attached once even when
            // Connect is called repeatedly.
            connection.OnReceive -= OnReceive;
            connection.OnReceive += OnReceive;
            bool flag = await Connection.Connect();
            // A failed attempt schedules retries unless the connection is meant to stay
            // disconnected.
            if (!flag && Connection.Intention != ConnectionBase.ConnectIntention.Disconnect)
            {
                reconnectTimer.Start();
            }
            return flag;
        }

        /// <summary>
        /// Host-protocol instances skip timer management entirely. For other protocols, a drop
        /// restarts the timer only when the connection's intention is Reconnect.
        /// </summary>
        public virtual void ConnectionStatusChanged(bool connected)
        {
            FCConnected = connected;
            if (Protocol != CommunicationProtocol.Host)
            {
                if (connected)
                {
                    StopReconnectTimer();
                }
                else if (Connection.Intention == ConnectionBase.ConnectIntention.Reconnect)
                {
                    reconnectTimer.Start();
                }
            }
            // Listeners are notified here even when FCConnected did not change, and they may
            // receive a second notification from the FCConnected setter.
            DoOnCommunicationStatusChanged(connected);
        }

        /// <summary>
        /// Unhooks only OnReceive. Status and timer handlers stay attached.
        /// </summary>
        public virtual void Disconnect(bool stayoffline = false)
        {
            if (Connection != null)
            {
                Connection.OnReceive -= OnReceive;
                // UDP connections are only unsubscribed, never closed.
                if (Connection.Protocol != ConnectionProtocol.UDP)
                {
                    Connection.Disconnect();
                }
            }
            StopReconnectTimer();
        }

        protected virtual void DoOnCommunicationStatusChanged(bool? connected)
        {
            this.OnCommunicationStatusChangedEvent?.Invoke(this, connected);
        }

        /// <summary>
        /// Runs every five seconds while started. Disconnect stops the timer, so the failure branch
        /// in Connect is what re-arms it for the next try. Connect is not awaited.
        /// </summary>
        protected void ReconnectTimer_Tick(object state)
        {
            if (Connection.Connected)
            {
                StopReconnectTimer();
            }
            else if (Connection.Intention == ConnectionBase.ConnectIntention.Reconnect)
            {
                Disconnect();
                Connect();
            }
        }

        protected void StopReconnectTimer()
        {
            reconnectTimer.Stop();
        }

        /// <summary>
        /// Does nothing for empty data or when no listener is attached. Otherwise, incoming data
        /// marks the device as connected.
        /// </summary>
        protected virtual void DoOnData(byte[] data)
        {
            if (this.OnData != null && data.Length != 0)
            {
                FCConnected = true;
                this.OnData(data);
            }
        }

        protected virtual void DoOnDataList(IList<int> data)
        {
            if (this.OnDataList != null && data.Count > 0)
            {
                FCConnected = true;
                this.OnDataList(data);
            }
        }

        protected virtual void DoOnTestEnd()
        {
            this.OnTestEnd?.Invoke();
        }

        protected virtual void OnReceive(object sender, CommEventArg e, byte[] data)
        {
        }

        protected virtual void OnReceiveList(object sender, CommEventArg e, IList<int> data)
        {
        }

        public virtual async Task<bool> Reconnect()
        {
            Disconnect();
            return await Connect();
        }

        public virtual async Task<bool> Start(int option = 0)
        {
            StayOffLine = false;
            bool result = await Connect();
            RequestConnectionStatus();
            return result;
        }

        public virtual async Task Stop()
        {
            StayOffLine = true;
            Disconnect();
            RequestConnectionStatus();
        }

        /// <summary>
        /// Reads count bytes as text, removes spaces, and turns both '.' and ',' into the current
        /// culture's decimal separator before parsing. For example, " 12,5" becomes 12.5 in any
        /// culture. A range past the end, a parse failure or any exception yields 0.
        /// </summary>
        protected double ArrayToDouble(byte[] data, int start, int count)
        {
            double result = 0.0;
            try
            {
                if (start + count > data.Length)
                {
                    return 0.0;
                }
                double.TryParse(StringLib.ByteArrayToString(data, start, count).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out result);
            }
            catch
            {
                return 0.0;
            }
            return result;
        }

        /// <summary>
        /// Same as ArrayToDouble except that only '.' is replaced, so text with a decimal part such
        /// as "12.0" fails to parse and yields 0.
        /// </summary>
        protected int ArrayToInt(byte[] data, int start, int count)
        {
            int result = 0;
            try
            {
                if (start + count > data.Length)
                {
                    return 0;
                }
                int.TryParse(StringLib.ByteArrayToString(data, start, count).Replace(" ", "").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out result);
            }
            catch
            {
                return 0;
            }
            return result;
        }

        public void EndTest()
        {
            DoOnTestEnd();
        }

        protected async Task Log(CommunicationDirection direction, byte[] data, int messageType = 0, string errorMessage = "")
        {
            await Connection.Log(direction, data, messageType, errorMessage);
        }

        /// <summary>
        /// Reports three states: true when the connection reports FCConnected, false when the link
        /// is connected without FCConnected, and null when there is no connection or no link.
        /// </summary>
        public void RequestConnectionStatus()
        {
            bool? connected = null;
            if (connection != null)
            {
                if (Connection.FCConnected)
                {
                    connected = true;
                }
                else if (Connection.Connected)
                {
                    connected = false;
                }
            }
            DoOnCommunicationStatusChanged(connected);
        }

        /// <summary>
        /// All three overloads compare ordinally and ignore case. The substring overloads throw if
        /// startIndex or length fall outside a.
        /// </summary>
        protected bool SameText(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        protected bool SameText(string a, int startIndex, string b)
        {
            return SameText(a.Substring(startIndex), b);
        }

        protected bool SameText(string a, int startIndex, int length, string b)
        {
            return SameText(a.Substring(startIndex, length), b);
        }

        /// <summary>
        /// Receive and list handlers use events. Status and timer handlers are delegate fields
        /// combined with Delegate.Combine.
        /// </summary>
        private void ConnectEventHandlers()
        {
            if (Connection != null)
            {
                IConnectionBase obj = connection;
                obj.OnReceive += OnReceive;
                IConnectionBase obj2 = connection;
                obj2.OnReceiveList += OnReceiveList;
                IConnectionBase obj3 = connection;
                obj3.OnConnectionStatusChanged = (OnConnectionStatusChangedEventHandler)Delegate.Combine(obj3.OnConnectionStatusChanged, new OnConnectionStatusChangedEventHandler(ConnectionStatusChanged));
                IConnectionBase obj4 = connection;
                obj4.OnTimerTick = (OnTimerTickEventHandler)Delegate.Combine(obj4.OnTimerTick, new OnTimerTickEventHandler(RequestData));
            }
        }

        private void DisconnectEventHandlers()
        {
            if (Connection != null)
            {
                IConnectionBase obj = connection;
                obj.OnReceive -= OnReceive;
                IConnectionBase obj2 = connection;
                obj2.OnReceiveList -= OnReceiveList;
                IConnectionBase obj3 = connection;
                obj3.OnConnectionStatusChanged = (OnConnectionStatusChangedEventHandler)Delegate.Remove(obj3.OnConnectionStatusChanged, new OnConnectionStatusChangedEventHandler(ConnectionStatusChanged));
                IConnectionBase obj4 = connection;
                obj4.OnTimerTick = (OnTimerTickEventHandler)Delegate.Remove(obj4.OnTimerTick, new OnTimerTickEventHandler(RequestData));
            }
        }

        protected virtual void SetConnectionSettings()
        {
        }

        /// <summary>
        /// The handlers are detached from the old connection before the swap. Settings are applied
        /// before new handlers are attached, and the new connection's FCConnected state is reported
        /// straight away. The argument must not be null.
        /// </summary>
        public void SetNewConnection(IConnectionBase _connection)
        {
            DisconnectEventHandlers();
            connection = _connection;
            DisconnectEventHandlers();
            SetConnectionSettings();
            ConnectEventHandlers();
            DoOnCommunicationStatusChanged(connection.FCConnected);
        }

        /// <summary>
        /// Bound to the connection's OnTimerTick. It starts a connect when the link is down but its
        /// intention is Connect, without awaiting the result.
        /// </summary>
        protected virtual async Task RequestData()
        {
            if (!Connection.Connected && Connection.Intention == ConnectionBase.ConnectIntention.Connect)
            {
                Connect();
            }
        }

        protected string Translate(string value)
        {
            return LanguageManager.Translate(value);
        }

        /// <summary>
        /// The connection is disposed and cleared only when it reports Disposable. Otherwise,
        /// listeners get a null status and the connection stays assigned.
        /// </summary>
        public virtual void Dispose()
        {
            StopReconnectTimer();
            DisconnectEventHandlers();
            if (Connection != null && Connection.Disposable)
            {
                Connection.Dispose();
                connection = null;
            }
            else
            {
                DoOnCommunicationStatusChanged(null);
            }
        }
    }
}
